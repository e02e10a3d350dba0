/*
 * Integration tests for MysqlBLL under tenant TH. Each test walks one workflow through the BLL's
 * JSON entry methods and checks both the answers and the rows left in the database. The workflows
 * are supplier numbering, buyer purchase tasks, two-stage stocktaking, loading and goods back,
 * delisting unsold goods, inventory and storage locations, the multi-party sales return, order
 * lookup, the supplier pickup split, and copying goods to other tenants. Fixtures are inserted
 * with Db.Sql, and results are read with the local Scalar, Ok and Rows. The tests share the one
 * tenant, and their fixture codes begin with H.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BLL;
using MySqlDAL;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Db;

namespace Tests
{
    /// <summary>The rest of MysqlBLL (.Purchasing, .SharingAndStockTaking, .SalesReturns, .DelistingAndLocations, .DeliveryLineSuppliers, .asmx, .CarLoadingAndFreight) through its entry methods, tenant TH, interface account userH.</summary>
    public class MysqlRestTests
    {
        /// <summary>
        /// U and P sign each BLL call, and T is the tenant code written into the fixtures.
        /// </summary>
        const string U = "TH", P = "<interface-password>", T = "TH";

        /// <summary>
        /// Inserts the tenant row once, before the first test of the class runs.
        /// </summary>
        static MysqlRestTests()
        {
            Sql("insert into Customer(CustomerCode) values(@p0)", T);
        }

        /// <summary>
        /// Returns the first cell of the first row as an object for the caller to convert. An empty
        /// result makes Rows[0] throw, which fails the test.
        /// </summary>
        static object Scalar(string sql, params object[] values)
        {
            var ps = values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).ToArray();
            return new MySqlHelper().GetDataTable(sql, CommandType.Text, ps).Rows[0][0];
        }

        /// <summary>
        /// Fails with the full JSON as the message unless isok is ok, and otherwise returns the
        /// parsed answer so msg or result can be read.
        /// </summary>
        static JObject Ok(string json)
        {
            var r = JObject.Parse(json);
            Assert.True((string)r["isok"] == "ok", json);
            return r;
        }

        /// <summary>
        /// Inside this class, a call to Rows with a string resolves to this method ahead of the
        /// imported Db.Rows, so every list read here also asserts an ok answer.
        /// </summary>
        static JArray Rows(string json) => JArray.Parse((string)Ok(json)["result"]);

        [Fact]
        public void Suppliers_AreNumberedListedWithSpellCodeAndNotDuplicated()
        {
            var bll = new MysqlBLL();
            string json = "{\"CustomerCode\":\"TH\",\"SupplierName\":\"H绿源蔬菜\",\"IsEnable\":\"启用\",\"AddPerson\":\"h1\",\"AddTime\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\"}";
            Ok(bll.Supplier_Upload(U, P, json));
            Ok(bll.Supplier_Upload(U, P, json.Replace("H绿源蔬菜", "H丰收果业")));
            // A third upload with the first name is refused by name, which leaves exactly two
            // suppliers.
            Assert.Equal("当前供应商名称已存在", (string)JObject.Parse(bll.Supplier_Upload(U, P, json))["msg"]);
            var list = Rows(bll.Get_Supplier_List(U, P, "h1"));
            // A number is the tenant code, GYS and a four-digit sequence, here 0001 and 0002 for
            // the two accepted uploads. OrderBy is used because the list order is not asserted.
            Assert.Equal(new[] { "THGYS0001", "THGYS0002" }, list.Select(x => (string)x["SupplierNo"]).OrderBy(x => x));
            // py holds one upper-case letter per character of the name, with the latin H kept,
            // giving HLYSC for the five characters.
            Assert.Equal("HLYSC", (string)list.Single(x => (string)x["SupplierName"] == "H绿源蔬菜")["py"]);

            Sql("insert into WarehouseInTicket(TicketCode,AddDate,CustomerCode) values('HCG-S1',getdate(),@p0)", T);
            // Two lines share one address and one line has a blank address. The result holds the
            // shared address once and no blank entry.
            Sql("insert into WarehouseInTicketDetail(TicketCode,GoodsName,GoodsAdress) values('HCG-S1','H菜','H南门市场'),('HCG-S1','H果','H南门市场'),('HCG-S1','H姜','')");
            var addresses = Rows(bll.Get_Supplier_Address(U, P, "h1")).Select(x => (string)x["GoodsAdress"]).ToList();
            Assert.Single(addresses, "H南门市场");
            Assert.DoesNotContain("", addresses);
        }

        [Fact]
        public void BuyerTask_PartlyBoughtLineIsSplitAndTotalsFollow()
        {
            var bll = new MysqlBLL();
            Sql("insert into WarehouseInTicket(TicketCode,AddDate,CustomerCode) values('HCG-B1',getdate(),@p0)", T);
            // Two open lines for hbuyer from the same supplier: 10 of HG1 and 5 of HG2, neither
            // bought yet (Quantity 0).
            Sql(@"insert into WarehouseInTicketDetail(TicketCode,GoodsCode,GoodsName,DictContent,XqQuantity,Quantity,Buyprice,SupplierNo,SupplierName,BuyerAcount,ReceiveAcount,GoodsAdress)
values('HCG-B1','HG1','H土豆','斤',10,0,0,'S1','H供应甲','hbuyer','hbuyer','H北门'),('HCG-B1','HG2','H洋葱','斤',5,0,0,'S1','H供应甲','hbuyer','hbuyer','H北门')");
            var todo = Rows(bll.Get_Purchase_List_NotConfirm(U, P, "hbuyer", "No", "H供应甲"));
            Assert.Equal(new[] { "H土豆", "H洋葱" }, todo.Select(x => (string)x["GoodsName"]).OrderBy(x => x));
            string potato = (string)todo.Single(x => (string)x["GoodsName"] == "H土豆")["ID"];
            string onion = (string)todo.Single(x => (string)x["GoodsName"] == "H洋葱")["ID"];

            // Buys 6 of the 10 at price 2.5. The line is split: the original ID keeps the 4 still
            // needed, and a new confirmed line holds the 6.
            Ok(bll.Post_PurchaseSingle_Upload(U, P, "hbuyer", "H采购员", "2.5", "6", potato));
            // The batch buys all 5 onions at 3, so that line closes with no remainder.
            Ok(bll.PostPurchaseBathUploadV2(U, P, "hbuyer", "H采购员", "[{\"ID\":" + onion + ",\"quantify\":5,\"price\":3}]"));
            var left = Rows(bll.Get_Purchase_List_NotConfirm(U, P, "hbuyer", "No", "H供应甲")).Single();
            Assert.Equal(potato, (string)left["ID"]);
            Assert.Equal(4.0, (double)left["XqQuantity"]);
            var done = Rows(bll.Get_Purchase_List_NotConfirm(U, P, "hbuyer", "Yes", "H供应甲"));
            Assert.Equal(new[] { 5.0, 6.0 }, done.Select(x => (double)x["Quantity"]).OrderBy(x => x));
            // The ticket total is 6 × 2.5 + 5 × 3 = 15 + 15 = 30.
            Assert.Equal(30m, Convert.ToDecimal(Scalar("select TotalBuyAmount from WarehouseInTicket where TicketCode='HCG-B1'")));
        }

        [Fact]
        public void Stocktaking_FirstReviewClosesUnchangedLines_SecondBooksGainAndLoss()
        {
            var bll = new MysqlBLL();
            Sql("insert into Goods(CustomerCode,GoodsCode,GoodsName,CagegoryID,CategoryName,DictCode,MeasureUnit) values(@p0,'HK2','H白菜','HC1','H叶菜','1','斤'),(@p0,'HK3','H芹菜','HC1','H叶菜','1','斤')", T);
            Sql("insert into GoodsCheckInventoryTotal(CustomerCode,TicketCode,State) values(@p0,'HPD1','待盘点')", T);
            // Book quantities are 10, 5 and 8. HK1 stays unchanged, HK2 gains 2 and HK3 loses 3.
            Sql(@"insert into GoodsCheckInventoryDetail(CustomerCode,TicketCode,GoodsCode,GoodsName,DictContent,TotalInventory,AddNum,RedNum,FirstCheckState,SecondCheckState)
values(@p0,'HPD1','HK1','H萝卜','斤',10,0,0,'待处理','待处理'),(@p0,'HPD1','HK2','H白菜','斤',5,0,0,'待处理','待处理'),(@p0,'HPD1','HK3','H芹菜','斤',8,0,0,'待处理','待处理')", T);
            Assert.Equal(3, (int)Rows(bll.Get_StockTaskingList(U, P, "h1")).Single(x => (string)x["TicketCode"] == "HPD1")["TotalSKU"]);
            var lines = Rows(bll.Get_StockTasking(U, P, "h1", "First", "HPD1"));
            Assert.Equal(3, lines.Count);
            Ok(bll.Post_StockTasking(U, P, (string)lines.Single(x => (string)x["GoodsName"] == "H白菜")["ID"], "AddNum", "2", "h1"));
            Ok(bll.Post_StockTasking(U, P, (string)lines.Single(x => (string)x["GoodsName"] == "H芹菜")["ID"], "RedNum", "-3", "h1"));
            // This compound field string is refused with the failure message.
            Assert.Equal("修改失败", (string)JObject.Parse(bll.Post_StockTasking(U, P, (string)lines[0]["ID"], "AddNum=1,RedNum", "2", "h1"))["msg"]);

            // The first review closes unchanged HK1 and passes only the changed HK2 and HK3 on, so
            // the second review lists just those two.
            Ok(bll.Post_StockTasking_All(U, P, "First", "h2", "HPD1"));
            Assert.Equal(new[] { "H白菜", "H芹菜" }, Rows(bll.Get_StockTasking(U, P, "h1", "Second", "HPD1")).Select(x => (string)x["GoodsName"]).OrderBy(x => x));
            // The second review completes the ticket and books each difference. The gain of 2 goes
            // to an inbound ticket, and the loss of −3 goes to an outbound ticket with quantity 3.
            // Each ticket's code is written back into InOutTicket on its detail line.
            Ok(bll.Post_StockTasking_All(U, P, "Second", "h3", "HPD1"));
            Assert.Equal("已完成", (string)Scalar("select State from GoodsCheckInventoryTotal where TicketCode='HPD1'"));
            string rk = (string)Scalar("select InOutTicket from GoodsCheckInventoryDetail where TicketCode='HPD1' and GoodsCode='HK2'");
            string ck = (string)Scalar("select InOutTicket from GoodsCheckInventoryDetail where TicketCode='HPD1' and GoodsCode='HK3'");
            Assert.Equal("盘盈入库", (string)Scalar("select TicketType from WarehouseInTrueTicket where TicketCode=@p0 and CustomerCode=@p1", rk, T));
            Assert.Equal(2m, Convert.ToDecimal(Scalar("select Quantity from WarehouseInTrueTicketDetail where TicketCode=@p0 and GoodsCode='HK2'", rk)));
            Assert.Equal("盘亏出库", (string)Scalar("select TicketType from WarehouseOutTrueTicket where TicketCode=@p0 and CustomerCode=@p1", ck, T));
            Assert.Equal(3m, Convert.ToDecimal(Scalar("select Quantity from WarehouseOutTrueTicketDetail where TicketCode=@p0 and GoodsCode='HK3'", ck)));
            // True stock of HK3 is 8 − 3 = 5.
            Assert.Equal(5m, Convert.ToDecimal(Scalar("select TotalTrueInventory from GoodsCheckInventoryDetail where TicketCode='HPD1' and GoodsCode='HK3'")));
            // Once HPD1 is completed, the list has nothing to show and answers with a message
            // instead of rows.
            Assert.Equal("无数据", (string)JObject.Parse(bll.Get_StockTaskingList(U, P, "h1"))["msg"]);
        }

        [Fact]
        public void Loading_LinesOfTheDriversAreaAreConfirmed_LoadingTicketLineIsSplit_GoodsBackAreConfirmed()
        {
            var bll = new MysqlBLL();
            // hdriver works area H东区 with car H车A. Of the two delivery tickets only HPS-L1 lies in
            // that area, so the line on HPS-L2 never appears.
            Sql("insert into WorkerAreaInf(CustomerCode,woId,Area) values(@p0,'hdriver','H东区')", T);
            Sql("insert into WorkerCarInfo(CustomerCode,woId,CarNo) values(@p0,'hdriver','H车A')", T);
            Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,AddDate,ClientNo,ClientName,ClientArea) values(@p0,'HPS-L1',getdate(),'HK1','H一号店','H东区'),(@p0,'HPS-L2',getdate(),'HK2','H二号店','H西区')", T);
            Sql("insert into WarehouseOutTicketDetail(TicketCode,GoodsName,DictContent,Quantity) values('HPS-L1','H青菜','斤',4),('HPS-L1','H豆角','斤',3),('HPS-L2','H青椒','斤',9)");
            string q = "{\"Userid\":\"hdriver\",\"Type\":\"No\",\"GoodsName\":\"\",\"PageRow\":0,\"PageSize\":10}";
            var todo = Rows(bll.UNI_Get_CkCarVerify(U, P, q));
            Assert.Equal(new[] { "H豆角", "H青菜" }, todo.Select(x => (string)x["GoodsName"]));
            // The GoodsName filter matches part of a name.
            Assert.Equal("H青菜", (string)Rows(bll.UNI_Get_CkCarVerify(U, P, q.Replace("\"GoodsName\":\"\"", "\"GoodsName\":\"青\""))).Single()["GoodsName"]);
            Ok(bll.Post_CkCarVerify_Update(U, P, "No", "hdriver", (string)todo[1]["ID"], "3.5"));
            var loaded = Rows(bll.UNI_Get_CkCarVerify(U, P, q.Replace("\"No\"", "\"Yes\""))).Single();
            Assert.Equal("H车A", (string)loaded["CarNo"]);
            Assert.Equal(3.5, (double)loaded["TrueQuantity"]);
            // The unconfirmed H豆角 is the only line still open.
            Assert.Equal("H豆角", (string)Rows(bll.Get_CkCarVerify_YesOrNo(U, P, "hdriver", "No")).Single()["GoodsName"]);

            Sql("insert into WarehouseOutTrueTicket(CustomerCode,TicketCode,AddDate) values(@p0,'HCK-L1',getdate())", T);
            Sql("insert into WarehouseOutTrueTicketDetail(TicketCode,GoodsCode,GoodsName,DictContent,Quantity) values('HCK-L1','HG1','H青菜','斤',10)");
            var ticket = Rows(bll.GetOutLoadingCarTicketList(U, P, "h1", "未完成")).Single(x => (string)x["TicketCode"] == "HCK-L1");
            Assert.Equal(10.0, (double)ticket["TotalQuantity"]);
            string id = (string)Rows(bll.GetOutLoadingCarTicketInfo(U, P, "HCK-L1")).Single()["ID"];
            // Loading 6 of the 10 onto run H车次1 splits the line: 6 carry the plate and 10 − 6 = 4
            // stay unassigned.
            Ok(bll.Post_OutLoadingCarTicketInfo_upload(U, P, id, "H车次1", "6", "h1"));
            var split = Rows(bll.GetOutLoadingCarTicketInfo(U, P, "HCK-L1"));
            Assert.Equal(new[] { 4.0, 6.0 }, split.Select(x => (double)x["Quantity"]).OrderBy(x => x));
            Assert.Equal("H车次1", (string)split.Single(x => (double)x["Quantity"] == 6.0)["PlateNumber"]);

            string back = "[{\"ID\":0,\"Qty\":2,\"Note\":\"\",\"AddName\":\"h库管\",\"GoodsCode\":\"HG1\",\"GoodsName\":\"H青菜\",\"DictContent\":\"斤\"}]";
            // A goods-back entry with ID 0 is added. The identical second post is not checked, but
            // the table still holds one row for HG1 afterwards.
            Ok(bll.Post_HKAddOrUpdate(U, P, back));
            bll.Post_HKAddOrUpdate(U, P, back);
            Assert.Equal(1, Convert.ToInt32(Scalar("select count(*) from GoodsBackWareHouseInfo where CustomerCode=@p0 and GoodsCode='HG1'", T)));
            string bid = Scalar("select ID from GoodsBackWareHouseInfo where CustomerCode=@p0 and GoodsCode='HG1'", T).ToString();
            // The confirmed 1.5 is stored as BackTrueQty.
            Ok(bll.Post_NeedHkConfirm_Update(U, P, bid, "1.5", "h主管"));
            Assert.Equal(1.5m, Convert.ToDecimal(Scalar("select BackTrueQty from GoodsBackWareHouseInfo where ID=@p0", bid)));
        }

        [Fact]
        public void Delisting_MarksUnsoldGoodsWithTheirStock_ThenDisablesTheChosen()
        {
            var bll = new MysqlBLL();
            // HD2 has a sale order, HD3 has 5 in processed stock but no sale, and HD1 has neither.
            // The two without sales, HD1 and HD3, are the ones expected to be marked.
            Sql("insert into Goods(CustomerCode,GoodsCode,GoodsName,IsEnable,ParentCagegoryName,CategoryName) values(@p0,'HD1','H冷门菜','是','H蔬菜','H叶菜'),(@p0,'HD2','H热门菜','是','H蔬菜','H叶菜'),(@p0,'HD3','H压仓菜','是','H蔬菜','H叶菜')", T);
            Sql("insert into WareHouseOrderTicket(CustomerCode,TicketCode,AddDate) values(@p0,'HXS-D1',getdate())", T);
            Sql("insert into WareHouseOrderTicketDetail(TicketCode,GoodsCode,GoodsName,Quantity) values('HXS-D1','HD2','H热门菜',1)");
            Sql("insert into WarehouseInTrueTicket(CustomerCode,TicketCode,AddDate,Auditor5Result) values(@p0,'HRK-D1',getdate(),'已处理')", T);
            Sql("insert into WarehouseInTrueTicketDetail(TicketCode,GoodsCode,GoodsName,Quantity) values('HRK-D1','HD3','H压仓菜',5)");
            // Only the zero failure count is fixed, and the total is matched as any number.
            Assert.Matches(@"^共计\[\d+\]条,失败\[0\]条$", (string)Ok(bll.AutoHandUnsoldGoodsOver30Days(U, P, "h1", "H主管"))["msg"]);
            string q = "{\"Type\":\"是\",\"ParentCagegoryName\":\"H蔬菜\",\"PageRow\":0,\"PageSize\":50}";
            var marked = Rows(bll.GetGoodsBanRecordToDay(U, P, q));
            Assert.Equal(new[] { "H冷门菜", "H压仓菜" }, marked.Select(x => (string)x["GoodsName"]).OrderBy(x => x));
            // Goods that still hold stock are marked with a StockInfo message giving the quantity,
            // here 5.
            Assert.Equal("库存为：5；请先处理库存", (string)marked.Single(x => (string)x["GoodsName"] == "H压仓菜")["StockInfo"]);

            string id = (string)marked.Single(x => (string)x["GoodsName"] == "H冷门菜")["GoodsID"];
            // Banning by GoodsID disables just HD1, and the Type 否 query then lists it as the
            // single banned item.
            Assert.Equal("共计[1]条,失败[0]条", (string)Ok(bll.PostBanRecordByRecordToDay(U, P, id, "H主管"))["msg"]);
            Assert.Equal("否", (string)Scalar("select IsEnable from Goods where CustomerCode=@p0 and GoodsCode='HD1'", T));
            Assert.Equal("H冷门菜", (string)Rows(bll.GetGoodsBanRecordToDay(U, P, q.Replace("\"是\"", "\"否\""))).Single()["GoodsName"]);
        }

        [Fact]
        public void Inventory_ShowsStockPendingExpiredAndLocations_LocationsAreLinkedAndUnlinked()
        {
            var bll = new MysqlBLL();
            Sql("insert into Goods(CustomerCode,GoodsCode,GoodsName,IsEnable,CategoryName) values(@p0,'HI1','H库土豆','是','H根茎'),(@p0,'HI2','H库洋葱','是','H葱蒜')", T);
            Sql("insert into StoreHouseLocation(CustomerCode,LocationCode) values(@p0,'HA-01'),(@p0,'HA-02')", T);
            // The outbound line below has StoreID 7, which matches the value of the first
            // parameter, and its 2 show as ExpireQty. No line carries 8, so FrmLossQty is 0.
            Sql("insert into sys_Parameter(CustomerCode,KeyType,KeyValue) values(@p0,'不可用过期','7'),(@p0,'不可用报损','8')", T);
            Sql("insert into WarehouseInTrueTicket(CustomerCode,TicketCode,AddDate,Auditor5Result) values(@p0,'HRK-I1',getdate(),'已处理')", T);
            Sql("insert into WarehouseInTrueTicketDetail(TicketCode,GoodsCode,GoodsName,Quantity) values('HRK-I1','HI1','H库土豆',10)");
            Sql("insert into WarehouseOutTrueTicket(CustomerCode,TicketCode,AddDate) values(@p0,'HCK-I1',getdate())", T);
            Sql("insert into WarehouseOutTrueTicketDetail(TicketCode,GoodsCode,GoodsName,Quantity,StoreID) values('HCK-I1','HI1','H库土豆',2,7)");
            var locs = Rows(bll.StoreHouseLocationGetList(U, P)).Where(x => ((string)x["LocationCode"]).StartsWith("HA-")).ToDictionary(x => (string)x["LocationCode"], x => (string)x["ID"]);
            string g1 = Scalar("select GoodsID from Goods where CustomerCode=@p0 and GoodsCode='HI1'", T).ToString();
            string g2 = Scalar("select GoodsID from Goods where CustomerCode=@p0 and GoodsCode='HI2'", T).ToString();
            Ok(bll.GoodsLocationAdd(U, P, g1, locs["HA-01"], "h库管"));
            Ok(bll.GoodsLocationAdd(U, P, g1, locs["HA-02"], "h库管"));
            Ok(bll.GoodsLocationAdd(U, P, g2, locs["HA-01"], "h库管"));
            // Linking a goods item to the same location a second time is refused.
            Assert.Equal("已存在记录", (string)JObject.Parse(bll.GoodsLocationAdd(U, P, g1, locs["HA-01"], "h库管"))["msg"]);

            var store = Rows(bll.Get_InventoryViewStore(U, P, "{\"GoodsName\":\"H库\",\"PageRow\":0,\"PageSize\":10}"));
            Assert.Equal(new[] { "H库土豆", "H库洋葱" }, store.Select(x => (string)x["GoodsName"]));
            // Linked locations are joined with commas, and H库土豆, first in the asserted order,
            // holds both.
            Assert.Equal("HA-01,HA-02", (string)store[0]["LocationCode"]);
            // TotalQty and CanUseQty are the processed inbound 10, not reduced by the outbound 2.
            // That 2 shows as PendingRelease and, through StoreID 7, as ExpireQty.
            Assert.Equal(new[] { 10m, 10m, 2m, 2m, 0m }, new[] { "TotalQty", "CanUseQty", "PendingRelease", "ExpireQty", "FrmLossQty" }.Select(k => (decimal)store[0][k]));
            Assert.Equal("H库土豆", (string)Rows(bll.Get_InventoryViewStore(U, P, "{\"GoodsName\":\"H库\",\"CagegoryName\":\"H根茎\",\"PageRow\":0,\"PageSize\":10}")).Single()["GoodsName"]);
            var list = Rows(bll.GoodsLocationGetList(U, P, "{\"GoodsName\":\"H库\",\"PageRow\":0,\"PageSize\":10}"));
            Assert.Equal(2, ((JArray)list[0]["LocationDetails"]).Count);
            Assert.Equal(10m, (decimal)list[0]["TotalInventory"]);

            // Removing a link succeeds once, and the second removal fails. The removal is logged
            // with the delete event type.
            Ok(bll.GoodsLocationDel(U, P, g1, locs["HA-02"], "h库管"));
            Assert.Equal("删除失败", (string)JObject.Parse(bll.GoodsLocationDel(U, P, g1, locs["HA-02"], "h库管"))["msg"]);
            Assert.Equal("删除", (string)Scalar("select EventType from SysLog where CustomerCode=@p0 and LogType='货物货位'", T));
            // Only HA-01 remains linked to H库土豆.
            Assert.Equal("HA-01", (string)Rows(bll.Get_InventoryViewStore(U, P, "{\"GoodsName\":\"H库土豆\",\"PageRow\":0,\"PageSize\":10}")).Single()["LocationCode"]);
        }

        [Fact]
        public void SalesReturn_GoesFromSalesThroughDriverAndKeeperToBuyer_WhoBooksStockAndReceivables()
        {
            var bll = new MysqlBLL();
            string day = DateTime.Now.ToString("yyyy-MM-dd"), next = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            // The delivery note sold 6 of HR1 and 4 of HR2, both at 5, for 50, and the receivable
            // starts at 50. HR1 also has a profit row at buy price 4, and client HKR belongs to
            // channel H餐饮.
            Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,AddDate,OrderTicketTime,ClientNo,ClientName,ClientArea,TotalQty,TotalMoney) values(@p0,'HPS-R1',getdate(),getdate(),'HKR','H退货店','H东区',10,50)", T);
            Sql("insert into WarehouseOutTicketDetail(TicketCode,GoodsCode,GoodsName,DictContent,Quantity,SalePrice,DiscountPrice) values('HPS-R1','HR1','H番茄','斤',6,5,5),('HPS-R1','HR2','H黄瓜','斤',4,5,5)");
            Sql("insert into DeliverTicketCodeTotalFee(CustomerCode,ClientNo,TicketCode,BalanceMoney,TotalDiscountAmount) values(@p0,'HKR','HPS-R1',50,50)", T);
            Sql("insert into GoodsProfit(CustomerCode,CKTicketCode,ClientNo,GoodsCode,DictContent,Quantity,Buyprice,SalePrice) values(@p0,'HPS-R1','HKR','HR1','斤',6,4,5)", T);
            Sql("insert into ClientParentGoodsCategory(CustomerCode,ClientNo,ParentCagegoryName) values(@p0,'HKR','H餐饮')", T);
            Assert.Equal("HPS-R1", (string)Rows(bll.Get_PsReturnList(U, P, "{\"BeginDate\":\"" + day + "\",\"EndDate\":\"" + next + "\",\"TrueName\":\"全部\",\"ClientNo\":\"HKR\",\"GoodsName\":\"\",\"PageRow\":0,\"PageSize\":10}")).Single()["TicketCode"]);
            var lines = Rows(bll.Get_CanReurntGoodsInfo(U, P, "HPS-R1"));
            string l1 = (string)lines.Single(x => (string)x["GoodsCode"] == "HR1")["ID"], l2 = (string)lines.Single(x => (string)x["GoodsCode"] == "HR2")["ID"];

            string total = "{\"XsUserID\":\"hxs\",\"XSUserName\":\"H销售\",\"PsTicketCode\":\"HPS-R1\",\"Note\":\"坏了\"}";
            // An empty detail list is refused.
            Assert.Equal("未录入任何退货数据", (string)JObject.Parse(bll.Post_XS_InsertReturnGoods(U, P, total, "[]"))["msg"]);
            // Sales returns 2 of HR1 and 1 of HR2, which leaves 6 − 2 = 4 and 4 − 1 = 3
            // returnable.
            Ok(bll.Post_XS_InsertReturnGoods(U, P, total, "[{\"ID\":" + l1 + ",\"ReturnQuantity\":2},{\"ID\":" + l2 + ",\"ReturnQuantity\":1}]"));
            Assert.Equal(new[] { 4m, 3m }, Rows(bll.Get_CanReurntGoodsInfo(U, P, "HPS-R1")).OrderBy(x => (string)x["GoodsCode"]).Select(x => (decimal)x["CanReturnQuantity"]));
            string q = "{\"BeginDate\":\"" + day + "\",\"EndDate\":\"" + next + "\",\"HandState\":\"全部\",\"UserID\":\"全部\",\"ClientNo\":\"HKR\",\"PageRow\":0,\"PageSize\":10}";
            var list = Ok(bll.Get_ReturnGoodsTicketList(U, P, q));
            // The list message totals the returned pieces, 2 + 1 = 3, with two decimals.
            Assert.Equal("总退货件数：3.00", (string)list["msg"]);
            var ticket = JArray.Parse((string)list["result"]).Single();
            Assert.Equal("待接受", (string)ticket["Auditor2Result"]);
            string rt = (string)ticket["TicketCodeTic"];
            var d = JObject.Parse((string)Ok(bll.Get_ReturnGoodsTicketDetail(U, P, rt))["result"]);
            string d1 = (string)((JArray)d["Detail"]).Single(x => (string)x["GoodsCode"] == "HR1")["ID"], d2 = (string)((JArray)d["Detail"]).Single(x => (string)x["GoodsCode"] == "HR2")["ID"];

            string rtotal = "{\"XsUserID\":\"hx\",\"XSUserName\":\"H经手\",\"RtTicketCode\":\"" + rt + "\"}";
            // The return then passes, in this order, the buyer's acceptance, the driver's count
            // with a photo for the HR1 line, and the keeper's count. After the keeper,
            // Auditor2Result reads keeper-confirmed.
            Ok(bll.Post_CgJs_InsertReturnGoods(U, P, rtotal, "[{\"ID\":" + d1 + ",\"GoodsState\":\"已接受\"},{\"ID\":" + d2 + ",\"GoodsState\":\"已接受\"}]"));
            Ok(bll.Post_Ps_InsertReturnGoods(U, P, rtotal, "[{\"ID\":" + d1 + ",\"PsConQuantifty\":2},{\"ID\":" + d2 + ",\"PsConQuantifty\":1}]", "[{\"DetailID\":" + d1 + ",\"UserType\":\"配送\",\"PicUrl\":\"/h/1.jpg\"}]"));
            Ok(bll.Post_Kg_InsertReturnGoods(U, P, rtotal, "[{\"ID\":" + d1 + ",\"KGConQuantifty\":2},{\"ID\":" + d2 + ",\"KGConQuantifty\":1}]", ""));
            Assert.Equal("库管已确认", (string)Rows(bll.Get_ReturnGoodsTicketList(U, P, q)).Single()["Auditor2Result"]);
            // A balance price of 3 for HR2 exists before the buyer confirms, and after
            // confirmation a second row at price 3 is found.
            Sql("insert into GoodsBuyBalancePriceInf(CustomerCode,GoodsCode,BalancePrice,PriceTime) values(@p0,'HR2',3,getdate())", T);
            // The buyer books HR1 with CgRkNum 2 and HR2 with CgBsNum 1. A second confirmation of
            // the same ticket is refused as already audited.
            Ok(bll.Post_CgCon_InsertReturnGoods(U, P, rtotal, "[{\"ID\":" + d1 + ",\"GoodsState\":\"已接受\",\"CgRkNum\":2},{\"ID\":" + d2 + ",\"GoodsState\":\"已接受\",\"CgBsNum\":1}]"));
            Assert.Equal("该退货单已审核，请刷新后查看", (string)JObject.Parse(bll.Post_CgCon_InsertReturnGoods(U, P, rtotal, "[]"))["msg"]);

            // 3 pieces at 5 come to 15. The receivable drops from 50 to 35, TotalReturnAmount is
            // 15, and the HR1 line records 2 returned.
            Assert.Equal(35m, Convert.ToDecimal(Scalar("select BalanceMoney from DeliverTicketCodeTotalFee where TicketCode='HPS-R1'")));
            Assert.Equal(15m, Convert.ToDecimal(Scalar("select TotalReturnAmount from WarehouseOutTicket where TicketCode='HPS-R1'")));
            Assert.Equal(2m, Convert.ToDecimal(Scalar("select ReturnQuantity from WarehouseOutTicketDetail where ID=@p0", l1)));
            Assert.Equal(2, Convert.ToInt32(Scalar("select count(*) from GoodsBuyBalancePriceInf where CustomerCode=@p0 and GoodsCode='HR2' and BalancePrice=3", T)));
            Assert.Equal("H餐饮", Scalar("select Channel from GoodsReturnProfit where CustomerCode=@p0 and PSTicketCode='HPS-R1'", T));
            // The return-profit row carries the client's channel. Its −2 equals 2 returned × (buy
            // 4 − sale 5) from HR1's profit row.
            Assert.Equal(-2m, Convert.ToDecimal(Scalar("select BalanceMoney from GoodsReturnProfit where CustomerCode=@p0 and PSTicketCode='HPS-R1'", T)));
            // Inbound stock for the two goods sums to 2 + 1 = 3.
            Assert.Equal(3m, Convert.ToDecimal(Scalar("select sum(d.Quantity) from WarehouseInTrueTicketDetail as d inner join WarehouseInTrueTicket as h on d.TicketCode=h.TicketCode where h.CustomerCode=@p0 and d.GoodsCode in ('HR1','HR2')", T)));
            d = JObject.Parse((string)Ok(bll.Get_ReturnGoodsTicketDetail(U, P, rt))["result"]);
            Assert.Equal("/h/1.jpg", (string)((JArray)d["PicUrl"]).Single()["PicUrl"]);
            // After the buyer's confirmation, the state reads not refunded.
            Assert.Equal("未退费", (string)Rows(bll.Get_ReturnGoodsTicketList(U, P, q)).Single()["Auditor2Result"]);

            Ok(bll.Post_XS_InsertReturnGoods(U, P, total, "[{\"ID\":" + l2 + ",\"ReturnQuantity\":1}]"));
            string rt2 = Rows(bll.Get_ReturnGoodsTicketList(U, P, q)).Select(x => (string)x["TicketCodeTic"]).Single(x => x != rt);
            // A further return of 1 HR2 is created and then voided by sales, after which the list
            // holds only the first ticket again.
            Ok(bll.Post_XS_ReturnGoodsTovoid(U, P, "{\"XsUserID\":\"hxs\",\"XSUserName\":\"H销售\",\"RtTicketCode\":\"" + rt2 + "\"}"));
            Assert.Equal(rt, (string)Rows(bll.Get_ReturnGoodsTicketList(U, P, q)).Single()["TicketCodeTic"]);

            // A second return within what is still owed lowers the balance again.
            Ok(bll.Post_XS_InsertReturnGoods(U, P, total, "[{\"ID\":" + l1 + ",\"ReturnQuantity\":4},{\"ID\":" + l2 + ",\"ReturnQuantity\":1}]"));
            // rt3 is the one listed ticket other than rt, because the voided ticket no longer
            // appears.
            string rt3 = Rows(bll.Get_ReturnGoodsTicketList(U, P, q)).Select(x => (string)x["TicketCodeTic"]).Single(x => x != rt);
            d = JObject.Parse((string)Ok(bll.Get_ReturnGoodsTicketDetail(U, P, rt3))["result"]);
            string e1 = (string)((JArray)d["Detail"]).Single(x => (string)x["GoodsCode"] == "HR1")["ID"], e2 = (string)((JArray)d["Detail"]).Single(x => (string)x["GoodsCode"] == "HR2")["ID"];
            string rtotal3 = "{\"XsUserID\":\"hx\",\"XSUserName\":\"H经手\",\"RtTicketCode\":\"" + rt3 + "\"}";
            Ok(bll.Post_CgJs_InsertReturnGoods(U, P, rtotal3, "[{\"ID\":" + e1 + ",\"GoodsState\":\"已接受\"},{\"ID\":" + e2 + ",\"GoodsState\":\"已接受\"}]"));
            Ok(bll.Post_Ps_InsertReturnGoods(U, P, rtotal3, "[{\"ID\":" + e1 + ",\"PsConQuantifty\":4},{\"ID\":" + e2 + ",\"PsConQuantifty\":1}]", ""));
            Ok(bll.Post_Kg_InsertReturnGoods(U, P, rtotal3, "[{\"ID\":" + e1 + ",\"KGConQuantifty\":4},{\"ID\":" + e2 + ",\"KGConQuantifty\":1}]", ""));
            Ok(bll.Post_CgCon_InsertReturnGoods(U, P, rtotal3, "[{\"ID\":" + e1 + ",\"GoodsState\":\"已接受\",\"CgRkNum\":4},{\"ID\":" + e2 + ",\"GoodsState\":\"已接受\",\"CgRkNum\":1}]"));
            // The third return's 4 + 1 = 5 pieces at 5 take 25 off the remaining 35, which gives
            // 10.
            Assert.Equal(10m, Convert.ToDecimal(Scalar("select BalanceMoney from DeliverTicketCodeTotalFee where TicketCode='HPS-R1'")));
        }

        [Fact]
        public void OrderLookup_MergesDeliveryNoteReturnsAndPayments_AndVoidsAnExpiredUnpaidOrder()
        {
            var bll = new MysqlBLL();
            // Delivery HPS-O1 belongs to order HXS-O1. Its lines, 4 × 5 and 20 × 1, make its 40,
            // and 10 has been paid.
            Sql(@"insert into WarehouseOutTicket(CustomerCode,TicketCode,OrderTicket,OrderTicketTime,ClientNo,ClientName,TotalQty,TotalDiscountAmount,TotalTrueServiceCharge,BalanceOffsetMoney,DeductionVolumeMoney,TotalMoney)
values(@p0,'HPS-O1','HXS-O1',getdate(),'HKO','H查询店',8,40,2,3,5,40)", T);
            Sql("insert into WarehouseOutTicketDetail(TicketCode,GoodsName,DictContent,DiscountPrice,Quantity) values('HPS-O1','H茄子','斤',4,5),('HPS-O1','H辣椒','斤',20,1)");
            // One H茄子 at 4 was returned and accepted back into stock.
            Sql("insert into WareHouseReturnTicket(CustomerCode,TicketCodeTic,ConvrTicket,TicketType,Auditor1Result) values(@p0,'HRT-O1','HPS-O1','配送退货','Y：数据一致')", T);
            Sql("insert into WareHouseReturnTicketDetail(TicketCodeTic,GoodsName,DictContent,DiscountPrice,ReturnQuantity,GoodsState,CgRkNum,CgBsNum,CgTgNum) values('HRT-O1','H茄子','斤',4,1,'已接受',1,0,0)");
            Sql("insert into DeliverTicketCodeTotalFee(CustomerCode,TicketCode,OrderTicket,TotalTrueMoney) values(@p0,'HPS-O1','HXS-O1',10)", T);
            var m = JObject.Parse((string)Ok(bll.Get_WareHouseOrderTicketDetailByTicketCode(U, P, "{\"TicketCode\":\"HXS-O1\"}"))["result"]);
            Assert.Equal("HPS-O1", (string)m["PsTicketCode"]);
            Assert.Equal(2, ((JArray)m["OrderGoods"]).Count);
            Assert.Equal("H茄子", (string)((JArray)m["RturnGoods"]).Single()["GoodsName"]);
            // WzfMoney 16 equals TotalMoney 30 less YzfMoney 10 and DthMoney 4.
            Assert.Equal(new[] { 30m, 10m, 4m, 16m }, new[] { "TotalMoney", "YzfMoney", "DthMoney", "WzfMoney" }.Select(k => (decimal)m[k]));
            var fee = JObject.Parse((string)Ok(bll.Get_WareHouseOrderTicket_ByTicketCode_ToGetFee(U, P, "HPS-O1"))["result"]);
            // The fee view formats the balance with two decimals.
            Assert.Equal("30.00", (string)fee["Total"][0]["BalanceFee"]);
            Assert.Equal(1m, (decimal)fee["BackGoods"].Single()["Quantity"]);

            // An unpaid order whose ExpirationTime passed five minutes ago. Looking it up voids
            // it, both in the answer and in the table.
            Sql(@"insert into WareHouseOrderTicket(CustomerCode,TicketCode,AddDate,ClientNo,State,PayIsFinish,ExpirationTime,TotalDiscountAmount)
values(@p0,'HXS-O2',getdate(),'HKO','未处理','待支付',@p1,12)", T, DateTime.Now.AddMinutes(-5));
            Sql("insert into WareHouseOrderTicketDetail(TicketCode,GoodsName,DiscountPrice,Quantity) values('HXS-O2','H土豆',3,4)");
            m = JObject.Parse((string)Ok(bll.Get_WareHouseOrderTicketDetailByTicketCode(U, P, "{\"TicketCode\":\"HXS-O2\"}"))["result"]);
            Assert.Equal("已作废", (string)m["State"]);
            // WzfMoney 12 equals both TotalDiscountAmount and the order's one line, 3 × 4.
            Assert.Equal(12m, (decimal)m["WzfMoney"]);
            Assert.Equal("已作废", (string)Scalar("select State from WareHouseOrderTicket where TicketCode='HXS-O2'"));
        }

        [Fact]
        public void PickupSplit_SuppliersFillTheDaysLinesInNameOrder_AndTheWarehouseTheRest()
        {
            var bll = new MysqlBLL();
            Sql("insert into WarehouseInTicket(TicketCode,AddDate,TicketType,CustomerCode) values('HCG-V1',getdate(),'采购',@p0)", T);
            // Supplier B's line is confirmed with 2 received of 3 ordered, while supplier A's 10
            // is unconfirmed, with TrueQuantity null.
            Sql(@"insert into WarehouseInTicketDetail(TicketCode,SupplierName,GoodsCode,GoodsName,DictContent,Quantity,TrueQuantity,PrivateWarehouseFlag,ConfirmPerson,ConfirmTime,GoodsAdress)
values('HCG-V1','H供应B','HV1','H冬瓜','斤',3,2,'及时采购','H收货员',getdate(),'H北门'),('HCG-V1','H供应A','HV1','H冬瓜','斤',10,null,'及时采购',null,null,'H南门')");
            Sql("insert into DeliveryLineBase(LineName,CustomerCode) values('HV线A',@p0),('HV线B',@p0)", T);
            // Each client gets its own delivery line and a delivery note for H冬瓜: 6 on line A and
            // 8 on line B, 14 in all.
            foreach (var c in new[] { new[] { "HVK1", "HV线A", "HPS-V1", "6" }, new[] { "HVK2", "HV线B", "HPS-V2", "8" } })
            {
                Sql("insert into ClientInfo(ClientNo,CustomerCode,DeliveryLineBaseID) values(@p0,@p1,(select ID from DeliveryLineBase where LineName=@p2))", c[0], T, c[1]);
                Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,AddDate,ClientNo) values(@p0,@p1,getdate(),@p2)", T, c[2], c[0]);
                Sql("insert into WarehouseOutTicketDetail(TicketCode,GoodsCode,GoodsName,Quantity) values(@p0,'HV1','H冬瓜',@p1)", c[2], decimal.Parse(c[3]));
            }
            var groups = Rows(bll.GetDeliveryLineSupplierV3(U, P, "h1"));
            // item picks a supplier group's H冬瓜 entry, and lines renders that entry's split as
            // name:amount pairs.
            Func<string, JToken> item = name => groups.Single(g => (string)g["SupplierName"] == name)["GoodsList"].Single(x => (string)x["GoodsName"] == "H冬瓜");
            Func<JToken, string> lines = x => string.Join(",", x["Lines"].Select(l => (string)l["LineName"] + ":" + (decimal)l["DeliveredAmount"]));
            // A, first by name, fills line A (6) and then 4 of line B's 8; B's 3 ordered go to line B, the warehouse gives the last 1.
            Assert.Equal((10, 10, "HV线A:6,HV线B:4"), ((int)item("H供应A")["Quantity"], (int)item("H供应A")["TruesQuantity"], lines(item("H供应A"))));
            // Unconfirmed A reports its 10 as true quantity. B reports its received 2, yet its 3
            // ordered are what is placed on line B.
            Assert.Equal((3, 2, "HV线B:3"), ((int)item("H供应B")["Quantity"], (int)item("H供应B")["TruesQuantity"], lines(item("H供应B"))));
            Assert.StartsWith("H收货员(", (string)item("H供应B")["ConfirmInfo"]);
            // Each supplier keeps the address from its own line.
            Assert.Equal(("H南门", "H北门"), ((string)item("H供应A")["GoodsAddress"], (string)item("H供应B")["GoodsAddress"]));
            Assert.Equal("HV线B:1", lines(item("仓库")));
            Assert.Equal("接口账号密码有错", (string)JObject.Parse(bll.GetDeliveryLineSupplierV3(U, "x", "h1"))["msg"]);
        }

        [Fact]
        public void GoodsCopy_CreatesTheSpecTheOtherCompanyLacks_AndTheCopiedGoodsCarryItsId()
        {
            var bll = new MysqlBLL();
            // Source goods HCP1 and HCP2 share spec H箱 and parent H蔬菜, and each has one enabled
            // picture.
            Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,ParentCagegoryName,CategoryName,DictCode,DictContent,SaleNewPrice,ProportionValue,IsEnable)
values(@p0,'HCP1','H南瓜','H蔬菜','H瓜类','1','H箱',8,1,'是'),(@p0,'HCP2','H丝瓜','H蔬菜','H瓜类','1','H箱',6,1,'是')", T);
            Sql("insert into GoodsPictureInf(CustomerCode,GoodsCode,GoodsName,IsEnable,PictureNum,PictureUrl) values(@p0,'HCP1','H南瓜','启用',1,'p1.jpg'),(@p0,'HCP2','H丝瓜','启用',1,'p2.jpg')", T);
            // Target THC already has one area, spec H斤, and a category H瓜类 under a different
            // parent, H水果. Nothing in this test sets up THX.
            Sql("insert into AreaInf(CustomerCode,Area,IsEnable) values('THC','HC东区','是')");
            Sql("insert into SysDict(DictCode,CustomerCode,DictContent) values('sp','THC','H斤')");
            Sql("insert into GoodsCategory(CustomerCode,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName) values('THC','HCX1','H瓜类','HCX0','H水果')");
            // Target tenants are separated by |, and goods codes by commas.
            var r = Ok(bll.Post_GoodsCopayToOtherCompany(U, P, T, "THC|THX", "HCP1,HCP2", "h1"));
            // From the setup, spec H箱 and parent H蔬菜 are new to THC, and one second-level category
            // is created. The two goods each get one area row (one area × 2) and one picture.
            Assert.Equal("新建规格:1条；新建一级类:1条；新建二级类:1条；新建货物:2条；新建区域货物:2条；新建货物图片:2条；", (string)r["result"]);
            Assert.Contains("THX", (string)r["msg"]);
            string specId = Db.One("select DictID from SysDict where CustomerCode='THC' and DictContent='H箱'");
            // The new spec gets its own DictID, different from H斤's, and both copied goods carry
            // it as DictCode.
            Assert.NotEqual(Db.One("select DictID from SysDict where CustomerCode='THC' and DictContent='H斤'"), specId);
            Assert.Equal("2", Db.One("select count(*) from Goods where CustomerCode='THC' and GoodsName in ('H南瓜','H丝瓜') and DictCode=@p0", specId));
            Assert.Equal("H蔬菜", Db.One("select ParentCagegoryName from Goods where CustomerCode='THC' and GoodsName='H南瓜'"));
            Assert.Equal("2", Db.One("select count(distinct p.PictureUrl) from GoodsPictureInf p join Goods g on g.CustomerCode='THC' and g.GoodsCode=p.GoodsCode and g.GoodsName=p.GoodsName where p.CustomerCode='THC'"));
        }
    }
}
