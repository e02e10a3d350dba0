/*
 * Exercises MysqlBLL's public entry methods for one tenant against a real database, seeding rows
 * with raw SQL and checking results both in the returned JSON and in the tables. A static
 * constructor seeds a supplier and three goods that several tests reuse. The OutTicket helper
 * writes today's delivery notes for the printing, route and delivery-confirm tests. Each test then
 * drives one business flow: login, batch order handling, picking, printing, routing, delivery
 * confirmation, requisitions, price changes, new goods approval, goods master edits, picture
 * ordering and supplier numbering.
 */
using System;
using System.Linq;
using BLL;
using MySqlDAL;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Db;

namespace Tests
{
    /// <summary>Operations, part G (MysqlBLL.DeliveryAndPrinting, .LoginAndGoodsImages, .ClientAbandonAndNewGoods, .GoodsAndAutoOrders, .AutoOrderHandling, .BatchOrdersAndPrices, .PurchaseRequestsAndPicking, BathOrderHandBLL) through MysqlBLL's entry methods, tenant TG, interface account userG.</summary>
    public class OperationsGTests
    {
        /// <summary>
        /// U and T both hold the tenant code "TG": U is passed as the interface account to every
        /// entry method, and T fills the CustomerCode column in seed SQL and lookups.
        /// </summary>
        const string U = "TG", P = "<interface-password>", T = "TG";

        /// <summary>
        /// Runs once before the first test in the class, so every test shares these rows. GS1's
        /// responsible person gBuy and goods address G市场 come back in the batch-order assertions.
        /// GG3 has an empty supplier, and GG1's name G白菜 is reused by the duplicate-name checks.
        /// </summary>
        static OperationsGTests()
        {
            Sql("insert into Customer(CustomerCode) values(@p0)", T);
            Sql("insert into SupplierInfo(CustomerCode,SupplierNo,SupplierName,ResponsiblePersonNo,ResponsiblePersonName,GoodsAddress) values(@p0,'GS1','G菜农','gBuy','G采购','G市场')", T);
            Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,SaleNewPrice,ProportionValue,IsEnable,ParentCagegoryID,ParentCagegoryName,CagegoryID,CategoryName,DictCode,DictContent,MeasureUnit,SupplierNo,SupplierName)
values(@p0,'GG1','G白菜',5,1,'是','GP1','G蔬菜','GC1','G叶菜','1','斤','斤','GS1','G菜农'),(@p0,'GG2','G土豆',2,1,'是','GP1','G蔬菜','GC2','G根茎','1','斤','斤','GS1','G菜农'),
(@p0,'GG3','G苹果',10,1,'是','GP2','G水果','GC3','G果','1','斤','斤','','')", T);
        }

        /// <summary>A delivery note of today for a client in an area, with lines (goods code, quantity, price).</summary>
        static void OutTicket(string code, string client, string area, params (string goods, int qty, decimal price)[] lines)
        {
            // ClientName is filled from the client code (@p2 twice), and TotalMoney and
            // TotalDiscountAmount both take the same sum. For lines (GG2,3,2) and (GG3,1,10),
            // TotalQty is 4 and the money is 3*2+1*10 = 16. AddDate is DateTime.Now, so the note
            // counts as today's.
            Sql("insert into WarehouseOutTicket(TicketCode,CustomerCode,ClientNo,ClientName,ClientArea,Address,TotalQty,TotalMoney,TotalDiscountAmount,AddDate) values(@p0,@p1,@p2,@p2,@p3,'G路1号',@p4,@p5,@p5,@p6)",
                code, T, client, area, lines.Sum(l => l.qty), lines.Sum(l => l.qty * l.price), DateTime.Now);
            // Each detail line stores the goods code as its name, and its amount is qty*price.
            foreach (var l in lines)
                Sql("insert into WarehouseOutTicketDetail(TicketCode,GoodsCode,GoodsName,DictContent,Quantity,DiscountPrice,DiscountAmount) values(@p0,@p1,@p1,'斤',@p2,@p3,@p4)", code, l.goods, l.qty, l.price, l.qty * l.price);
        }

        [Fact]
        public void StaffLogin_AnswersTheUserAndRefusesWrongOrBoundAccounts()
        {
            // Both staff users share the password 'pw' and are unlocked, so a login can fail only
            // on a wrong password or on the binding set below.
            Sql("insert into SysUser(CustomerCode,UserName,TrueName,Password,IsLocked) values(@p0,'gStaff','G员工','pw',0),(@p0,'gBound','G绑定','pw',0)", T);
            // Giving gBound an Openid is the only thing that separates it from gStaff, and it is
            // enough for the login to be refused as bound.
            Sql("update SysUser set Openid='o1' where UserName='gBound' and CustomerCode=@p0", T);
            var bll = new MysqlBLL();
            var ok = Call(bll.LoginVisAll(U, P, "gStaff", "pw", ""));
            Assert.Equal("ok", (string)ok["isok"]);
            Assert.Equal("G员工", (string)Rows(ok).Single()["TrueName"]);
            Assert.Equal("请输入正确的账号和密码", (string)Call(bll.LoginVisAll(U, P, "gStaff", "bad", ""))["msg"]);
            Assert.Equal("当前账户已被绑定或锁定，请联系管理人员", (string)Call(bll.LoginVisAll(U, P, "gBound", "pw", ""))["msg"]);
        }

        [Fact]
        public void BatchOrders_TurnPayableOrdersIntoDeliveryPurchaseAndStockOutTickets()
        {
            // The tenant parameter is set to '是' before handling. The purchase-ticket assertions
            // further down run with it on.
            Sql("insert into sys_Parameter(CustomerCode,KeyType,KeyValue) values(@p0,'手动处理时生成采购单','是')", T);
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,TelNo) values(@p0,'GB1','G批量店','G批区','139')", T);
            // GO1's totals match its detail lines: 10+4 = 14 units and 50+8 = 58 money. GO2
            // differs in PayIsFinish ('待支付'), and the test expects it to stay 未处理.
            Sql(@"insert into WareHouseOrderTicket(TicketCode,CustomerCode,ClientNo,ClientName,ClientArea,State,PayIsFinish,PayState,TicketType,TotalQty,TotalSaleAmount,TotalDiscountAmount,TotalMoney,AddDate,AddName)
values('GO1',@p0,'GB1','G批量店','G批区','未处理','','未支付','普通',14,58,58,58,@p1,'gSale'),('GO2',@p0,'GB1','G批量店','G批区','未处理','待支付','未支付','普通',1,5,5,5,@p1,'gSale')", T, DateTime.Now);
            Sql(@"insert into WareHouseOrderTicketDetail(TicketCode,GoodsCode,GoodsName,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,SpecificationID,DictContent,Quantity,SalePrice,DiscountPrice,SaleAmount,DiscountAmount)
values('GO1','GG1','G白菜','GC1','G叶菜','GP1','G蔬菜','1','斤',10,5,5,50,50),('GO1','GG2','G土豆','GC2','G根茎','GP1','G蔬菜','1','斤',4,2,2,8,8),('GO2','GG1','G白菜','GC1','G叶菜','GP1','G蔬菜','1','斤',1,5,5,5,5)");

            // Both order codes go in one comma-separated string, and the handler decides which of
            // them qualify.
            var r = Call(new MysqlBLL().Auto_HandleOrder_PC(U, P, "gBuy", "G采购", "GO1,GO2"));
            Assert.True((string)r["isok"] == "ok", (string)r["msg"]);
            Assert.StartsWith("自动处理订单【2】完成", (string)r["msg"]);
            // The generated delivery note is found through its OrderTicket column, which points
            // back to GO1.
            string ps = One("select TicketCode from WarehouseOutTicket where CustomerCode=@p0 and OrderTicket='GO1'", T);
            Assert.Equal("2", One("select COUNT(*) from WarehouseOutTicketDetail where TicketCode=@p0", ps));
            Assert.Equal("已处理", One("select State from WareHouseOrderTicket where TicketCode='GO1'"));
            Assert.Equal("未处理", One("select State from WareHouseOrderTicket where TicketCode='GO2'"));
            // The fee row's phone number 139 can only come from ClientInfo for client GB1, because
            // the order itself has no phone.
            Assert.Equal("139", One("select TelNo from DeliverTicketCodeTotalFee where TicketCode=@p0", ps));
            // The pack ticket code is the link used to find both the purchase ticket (OrderTicket)
            // and the stock-out ticket (ConvertTicketCode).
            string pack = One("select PackTicketCode from WarehouseOutTicket where TicketCode=@p0", ps);
            // Nothing in stock, so the whole order is bought: one purchase line per goods for its shortfall.
            Assert.Equal("14", One("select CONVERT(int,SUM(d.XqQuantity)) from WarehouseInTicketDetail as d inner join WarehouseInTicket as h on d.TicketCode=h.TicketCode where h.OrderTicket=@p0", pack));
            // The purchase line's goods address is expected to be GS1's GoodsAddress from the
            // static seed.
            Assert.Equal("G市场", One("select MAX(d.GoodsAdress) from WarehouseInTicketDetail as d inner join WarehouseInTicket as h on d.TicketCode=h.TicketCode where h.OrderTicket=@p0", pack));
            // One stock-out line is expected per goods in GO1 (GG1 and GG2).
            Assert.Equal("2", One("select COUNT(*) from WarehouseOutTrueTicketDetail as d inner join WarehouseOutTrueTicket as h on d.TicketCode=h.TicketCode where h.ConvertTicketCode=@p0", pack));
            Assert.Equal("已处理", One("select Auditor5Result from WarehouseOutTicket where TicketCode=@p0", ps));

            // A second run finds nothing left to handle among the chosen orders but the unpaid one.
            var again = Call(new MysqlBLL().Auto_HandleOrder_PC(U, P, "gBuy", "G采购", "GX404"));
            Assert.Equal("无可处理订单", (string)again["msg"]);
        }

        [Fact]
        public void Picking_ListsTodaysPackLinesThatStockCovers()
        {
            // The pack list is dated now and left 未完成, which fits the today's-list the test name
            // describes.
            Sql("insert into WareHousePackList(TicketCode,CustomerCode,AddDate,ProcessState) values('GPK1',@p0,@p1,'未完成')", T, DateTime.Now);
            // The lines differ in stock: GG1 has 4 of 10 in stock, GG2 has none, and GG3 has 5
            // with 2 assigned. The expected list keeps GG1 and GG3 and drops GG2.
            Sql("insert into PackListInfo(CustomerCode,PackTicketCode,GoodsCode,GoodsName,OrderQty,kcQty,kfch,cgl) values(@p0,'GPK1','GG1','G白菜',10,4,4,6),(@p0,'GPK1','GG2','G土豆',3,0,0,3),(@p0,'GPK1','GG3','G苹果',2,5,2,0)", T);
            Sql("insert into StoreHouseLocation(CustomerCode,LocationCode) values(@p0,'GA-01')", T);
            // GG9 shares the name G白菜 but has no location, so a second G白菜 row or a missing
            // location in the result would break the assertions below.
            Sql("insert into Goods(CustomerCode,GoodsCode,GoodsName,IsEnable) values(@p0,'GG9','G白菜','是')", T);
            // GG1 is linked to the tenant's highest location ID, which is GA-01 inserted just
            // above.
            Sql("insert into GoodsLocation(CustomerCode,GoodsID,StoreHouseLocationID) select @p0,(select GoodsID from Goods where CustomerCode=@p0 and GoodsCode='GG1'),MAX(ID) from StoreHouseLocation where CustomerCode=@p0", T);
            var rows = Rows(Call(new MysqlBLL().Get_PackOutConfirmList(U, P, "gKeep")));
            // Names are sorted ordinally before comparing, so the test does not depend on the
            // order the list comes back in.
            Assert.Equal(new[] { "G白菜", "G苹果" }, rows.Select(x => (string)x["GoodsName"]).OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal("GA-01", (string)rows.First(x => (string)x["GoodsName"] == "G白菜")["LocationCode"]);
        }

        [Fact]
        public void Printing_QueuesEachDeliveryNoteOnceAndListsWhatIsLeftToPrint()
        {
            // The printing worker gPrint is tied to the area G印区, and both notes below are placed
            // in that area.
            Sql("insert into WorkerAreaInf(CustomerCode,woId,Area) values(@p0,'gPrint','G印区')", T);
            OutTicket("GPS1", "GP1", "G印区", ("GG1", 2, 5m));
            OutTicket("GPS2", "GP2", "G印区", ("GG2", 3, 2m), ("GG3", 1, 10m));
            var bll = new MysqlBLL();
            var need = Rows(Call(bll.GetNeedPrintTicket(U, P, "gPrint")));
            // GPS2's total is 3*2 + 1*10 = 16.
            Assert.Equal(16m, (decimal)need.Single(x => (string)x["ClientNo"] == "GP2")["TotalMoney"]);

            // Queuing both notes in one call puts GPS1 in the queue, so the single-note call that
            // follows must refuse it as a duplicate.
            Assert.Equal("ok", (string)Call(bll.Post_PsPrintOrder_Insert(U, P, "gPrint", "GPS1,GPS2"))["isok"]);
            Assert.Equal("当前配送单打印任务已存在，请勿重复添加", (string)Call(bll.Post_PsPrintOrder_Insert_Single(U, P, "gPrint", "GPS1"))["msg"]);
            // A note code with no delivery note behind it gives the plain failure message.
            Assert.Equal("添加失败", (string)Call(bll.Post_PsPrintOrder_Insert_Single(U, P, "gPrint", "GPS404"))["msg"]);
            // Connecting a printer session to GPS1 is what removes it from the unprinted list,
            // leaving only GPS2.
            bll.UserConnectPrint_Insert(U, P, "gPrint", "s1", "打印机", "GP1", "GPS1");
            var left = JArray.Parse((string)Call(bll.Get_PrintOrder_List(U, P, "gPrint", "未打印"))["result"]);
            Assert.Equal("GPS2", (string)left.Single()["TicketCode"]);
            // GPS2's TotalQty is 3+1 = 4, read here as a float.
            Assert.Equal(4f, (float)left.Single()["TotalQty"]);
        }

        [Fact]
        public void Route_SortsTodaysClientsNearestFirst()
        {
            Sql("insert into WorkerAreaInf(CustomerCode,woId,Area) values(@p0,'gRoute','G线区')", T);
            // All three clients are in the worker's area. The expected order GR2, GR3, GR1 follows
            // their rising longitude (104.26, 104.30, 104.40) and latitude.
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,LongitudeAndLatitude) values(@p0,'GR1','G远店','G线区','104.40,30.90'),(@p0,'GR2','G近店','G线区','104.26,30.85'),(@p0,'GR3','G中店','G线区','104.30,30.86')", T);
            OutTicket("GRT1", "GR1", "G线区", ("GG1", 1, 5m));
            OutTicket("GRT2", "GR2", "G线区", ("GG1", 1, 5m));
            OutTicket("GRT3", "GR3", "G线区", ("GG1", 1, 5m));
            var rows = Rows(Call(new MysqlBLL().Get_CurrentDayClientName(U, P, "gRoute")));
            Assert.Equal(new[] { "GR2", "GR3", "GR1" }, rows.Select(x => (string)x["ClientNo"]));
        }

        [Fact]
        public void DeliveryConfirm_RecordsDeliveredAndReturnedQuantitiesOnce()
        {
            // Ten of GG1 at 5 and five of GG2 at 2 give the note a total of 15 units.
            OutTicket("GDC1", "GD1", "G送区", ("GG1", 10, 5m), ("GG2", 5, 2m));
            // Ordering by ID picks the two detail lines that the confirmation JSON addresses.
            string id1 = One("select MIN(ID) from WarehouseOutTicketDetail where TicketCode='GDC1'"), id2 = One("select MAX(ID) from WarehouseOutTicketDetail where TicketCode='GDC1'");
            // The first line is confirmed in full. The second keeps 3 of its 5 units and returns
            // 2. The single-quoted JSON is accepted by Json.NET.
            string json = "[{'ID':'" + id1 + "','Quantity':'10','DiscountPrice':'5','ReturnQuantity':'0'},{'ID':'" + id2 + "','Quantity':'3','DiscountPrice':'2','ReturnQuantity':'2'}]";
            var bll = new MysqlBLL();
            Assert.Equal("ok", (string)Call(bll.Post_PeiSongQueRen_upload(U, P, "GDC1", "G备注", json, "gDrv", "G司机", "0"))["isok"]);
            // The modified total is 10+3 = 13.
            Assert.Equal("13", One("select CONVERT(int,ModTotalQty) from WarehouseOutTicket where TicketCode='GDC1'"));
            // The return ticket is found through ConvrTicket and holds the 2 units given back on
            // the GG2 line.
            Assert.Equal("2", One("select CONVERT(int,d.ReturnQuantity) from WareHouseReturnTicketDetail as d inner join WareHouseReturnTicket as h on d.TicketCodeTic=h.TicketCodeTic where h.ConvrTicket='GDC1'"));

            // A fee detail row for the note is enough to block a second confirmation, whatever the
            // JSON contains.
            Sql("insert into DeliverTicketCodeDetailFee(CustomerCode,TicketCode,TrueMoney,IsEnable) values(@p0,'GDC1',36,'是')", T);
            Assert.Equal("当前配送单已有收费详情，不能多次提交", (string)Call(bll.Post_PeiSongQueRen_upload(U, P, "GDC1", "", json, "gDrv", "G司机", "0"))["msg"]);
        }

        [Fact]
        public void Requisition_SavesTheTicketWithItsLinesAndRefusesEditsOnceVoided()
        {
            // The second line has no supplier fields. Its amount is 2*1.5 = 3.
            string detail = "[{'GoodsCode':'GG1','GoodsName':'G白菜','Quantity':5,'DiscountPrice':3,'SupplierNo':'GS1','SupplierName':'G菜农'},{'GoodsCode':'GG2','GoodsName':'G土豆','Quantity':2,'DiscountPrice':1.5}]";
            var bll = new MysqlBLL();
            // A header without an ID is saved as a new requisition. It is found again by its
            // unique note G申请1.
            Assert.Equal("保存成功", (string)Call(bll.Post_PuchaseApplyInsertOrUpdate(U, P, "{'ApplyUserName':'gBuy','ApplyUserTrueName':'G采购','ApplyNote':'G申请1'}", detail))["msg"]);
            string id = One("select TicketID from WarehouseInTicket where CustomerCode=@p0 and Note='G申请1'", T), code = One("select TicketCode from WarehouseInTicket where TicketID=@p0", id);
            // TotalBuyAmount is 5*3 + 2*1.5 = 15 + 3 = 18.
            Assert.Equal("18", One("select CONVERT(int,TotalBuyAmount) from WarehouseInTicket where TicketID=@p0", id));
            Assert.Equal("2", One("select COUNT(*) from WarehouseInTicketDetail where TicketCode=@p0 and PrivateWarehouseFlag='备货采购'", code));

            // The requisition is voided directly in the table, and the update that follows must be
            // refused on that state.
            Sql("update WarehouseInTicket set ProcessState='已废弃' where TicketID=@p0", id);
            Assert.Equal("当前单据已废弃，不能进行修改", (string)Call(bll.Post_PuchaseApplyInsertOrUpdate(U, P, "{'ID':" + id + ",'TicketCode':'" + code + "'}", "[]"))["msg"]);
        }

        [Fact]
        public void Pricing_RaisesBasePricesAndRecomputesAreaPrices()
        {
            Sql("insert into Goods(CustomerCode,GoodsCode,GoodsName,SaleNewPrice,ParentCagegoryID,ParentCagegoryName) values(@p0,'GPR1','G价1',10,'GP1','G蔬菜'),(@p0,'GPR2','G价2',20,'GP1','G蔬菜')", T);
            // GPR1 has one area price in G东区: a fixed rise of 1 on a base of 10, giving 11.
            Sql("insert into GoodsChangePriceInf(CustomerCode,GoodsCode,Area,ChangeType,FixedOrPercent,Numerical,UnitPrice) values(@p0,'GPR1','G东区','上浮','固定值',1,11)", T);
            // A 10 percent rise on both goods gives GPR1 10 → 11 and GPR2 20 → 22.
            var r = Call(new MysqlBLL().Post_BathUpdateGoodsPrice(U, P, "{'GoodsS':'GPR1,GPR2','ChangeType':'上浮','FixedOrPercent':'百分比','Numerical':'0.1','UserName':'G经理'}"));
            Assert.Equal("ok", (string)r["isok"]);
            Assert.Equal(11m, decimal.Parse(One("select SaleNewPrice from Goods where CustomerCode=@p0 and GoodsCode='GPR1'", T)));
            Assert.Equal(22m, decimal.Parse(One("select SaleNewPrice from Goods where CustomerCode=@p0 and GoodsCode='GPR2'", T)));
            // The area price is recomputed from the new base: 11 + 1 = 12.
            Assert.Equal(12m, decimal.Parse(One("select UnitPrice from GoodsChangePriceInf where CustomerCode=@p0 and GoodsCode='GPR1'", T)));
            // A goods list naming only an unknown code is answered with the not-found message.
            Assert.Equal("未查询到货物信息", (string)Call(new MysqlBLL().Post_BathUpdateGoodsPrice(U, P, "{'GoodsS':'GPR404'}"))["msg"]);
        }

        [Fact]
        public void NewGoods_EntryWithPicturesIsListedAndOnApprovalBecomesGoods()
        {
            var bll = new MysqlBLL();
            // The JSON is left without its closing brace so each call can append its own fields,
            // such as the ID and the approval result.
            string entry = "{'CustomerCode':'TG','GoodsName':'G新菜','DictContent':'斤','CagegoryID':'GC1','CategoryName':'G叶菜','ParentCagegoryID':'GP1','ParentCagegoryName':'G蔬菜','SaleNewPrice':'8','ProportionValue':'1','SupplierCode':'GS1','SupplierName':'G菜农','AddUser':'gBuy','AddTime':'2026-01-01','Auditor1Result':'未审核'";
            // A submission without an ID creates a pending entry, and the new entry's ID comes
            // back in result.
            string id = (string)Call(bll.Post_NewGoodsAdd_Insert(U, P, entry + "}"))["result"];
            Assert.Equal("ok", (string)Call(bll.Post_NewGoodsAdd_Picture_Insert(U, P, "[{'CKID':'" + id + "','ImagUrl':'/a.jpg'},{'CKID':'" + id + "','ImagUrl':'/b.jpg'}]"))["isok"]);
            var pending = JArray.Parse((string)Call(bll.Get_NewGoodsApply_List(U, P, T, "gBoss", "1", "0"))["result"]).Single(x => (string)x["ID"] == id);
            // Pictures are listed under the entry in the order they were inserted.
            Assert.Equal(new[] { "/a.jpg", "/b.jpg" }, pending["picList"].Select(x => (string)x["ImagUrl"]));

            // Resending the entry with its ID and Auditor1Result '通过' approves it and creates a
            // Goods row.
            Assert.Equal("ok", (string)Call(bll.Post_NewGoodsAdd_Insert(U, P, entry + ",'ID':'" + id + "','Auditor1Result':'通过'}"))["isok"]);
            string code = One("select GoodsCode from Goods where CustomerCode=@p0 and GoodsName='G新菜'", T);
            // The new goods code is expected to begin with the tenant code.
            Assert.StartsWith("TG", code);
            // The first picture, /a.jpg, becomes the cover photo.
            Assert.Equal("是", One("select IsCoverPhoto from GoodsPictureInf where GoodsCode=@p0 and PictureUrl='/a.jpg'", code));
            // Once the goods is listed, a new entry with the same name is refused.
            Assert.Equal("当前货物名称在上架产品中已存在", (string)Call(bll.Post_NewGoodsAdd_Insert(U, P, entry + "}"))["msg"]);
        }

        [Fact]
        public void GoodsMaster_UpdatesGoodsAndAreaPricesButKeepsNamesUnique()
        {
            Sql("insert into Goods(CustomerCode,GoodsCode,GoodsName,SaleNewPrice,IsEnable,SupplierNo) values(@p0,'GM1','G主档',5,'是','GS1')", T);
            // GM1's area price in G西区 is its base 5 lowered by a fixed 1, which is 4.
            Sql("insert into GoodsChangePriceInf(CustomerCode,GoodsCode,Area,ChangeType,FixedOrPercent,Numerical,UnitPrice) values(@p0,'GM1','G西区','下调','固定值',1,4)", T);
            string json = "{'GoodsCode':'GM1','GoodsName':'G主档','SalePrice':8,'IsEnable':'是','SupplierNo':'GS1','SupplierName':'G菜农','DictContent':'斤','Note':''}";
            var bll = new MysqlBLL();
            Assert.Equal("ok", (string)Call(bll.Post_UpdateBaseGoodsInfo(U, P, json, "G经理"))["isok"]);
            // After the base price changes to 8, the area price is recomputed as 8 - 1 = 7.
            Assert.Equal(7m, decimal.Parse(One("select UnitPrice from GoodsChangePriceInf where CustomerCode=@p0 and GoodsCode='GM1'", T)));
            // Renaming GM1 to G白菜 collides with GG1 from the static seed and is refused.
            Assert.Equal("当前货物名称已存在", (string)Call(bll.Post_UpdateBaseGoodsInfo(U, P, json.Replace("G主档", "G白菜"), "G经理"))["msg"]);
        }

        [Fact]
        public void GoodsPictures_SwapWithTheNeighbourAndCloseTheGapOnDelete()
        {
            // Three pictures of one goods are numbered 1, 2 and 3.
            Sql("insert into GoodsPictureInf(CustomerCode,GoodsCode,PictureUrl,PictureNum,IsEnable) values(@p0,'GPI','/1.jpg',1,'启用'),(@p0,'GPI','/2.jpg',2,'启用'),(@p0,'GPI','/3.jpg',3,'启用')", T);
            Func<string, string> num = url => One("select PictureNum from GoodsPictureInf where GoodsCode='GPI' and PictureUrl=@p0", url);
            string id3 = One("select ID from GoodsPictureInf where GoodsCode='GPI' and PictureUrl='/3.jpg'");
            var bll = new MysqlBLL();
            // Moving picture 3 to the left swaps its number with its neighbour: /2 becomes 3 and
            // /3 becomes 2.
            Assert.Equal("ok", (string)Call(bll.Post_UpdatePictureNum(U, P, "[{'GoodsCode':'GPI','PictureNum':'3','ID':'" + id3 + "','type':'left','UserID':'g','UserName':'G'}]"))["isok"]);
            Assert.Equal(new[] { "1", "3", "2" }, new[] { num("/1.jpg"), num("/2.jpg"), num("/3.jpg") });
            string id1 = One("select ID from GoodsPictureInf where GoodsCode='GPI' and PictureUrl='/1.jpg'");
            Assert.Equal("ok", (string)Call(bll.DeletePicture_Goods(U, P, "g", id1, "G图"))["isok"]);
            // After /1 (number 1) is deleted, the gap is closed: /3 goes from 2 to 1 and /2 goes
            // from 3 to 2.
            Assert.Equal(new[] { "2", "1" }, new[] { num("/2.jpg"), num("/3.jpg") });
        }

        [Fact]
        public void Suppliers_AreNumberedPerTenantAndNamesStayUnique()
        {
            var bll = new MysqlBLL();
            // Without an ID the JSON creates a new supplier. The update call further down sends an
            // ID and only the fields it changes.
            string json = "{'CustomerCode':'TG','SupplierName':'G果农','SupplierArea':'G北','IsEnable':'是','AddPerson':'G经理','AddTime':'2026-01-01'}";
            Assert.Equal("ok", (string)Call(bll.Supplier_Upload(U, P, json))["isok"]);
            // The expected number is the tenant code, then GYS, then a four-digit sequence
            // starting at 0001.
            Assert.Equal("TGGYS0001", One("select SupplierNo from SupplierInfo where CustomerCode=@p0 and SupplierName='G果农'", T));
            // Uploading the same JSON again is refused because the name already exists.
            Assert.Equal("当前供应商名称已存在", (string)Call(bll.Supplier_Upload(U, P, json))["msg"]);
            string id = One("select ID from SupplierInfo where CustomerCode=@p0 and SupplierName='G果农'", T);
            // An update by ID that keeps the same name is not treated as a duplicate and sets
            // LegalTel.
            Assert.Equal("ok", (string)Call(bll.Supplier_Upload(U, P, "{'ID':'" + id + "','SupplierName':'G果农','LegalTel':'138'}"))["isok"]);
            Assert.Equal("138", One("select LegalTel from SupplierInfo where ID=@p0", id));
        }
    }
}
