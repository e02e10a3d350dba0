/*
 * Drives MysqlBLL's warehouse methods for tenant TF: stock-in and stock-out tickets with their
 * edits and voids, the client visit map, and turning purchase and delivery tickets into stock
 * tickets. The static constructor seeds the tenant, the warehouse user wF and goods FG1 and FG2
 * once. The tenant and its stock are shared, so tests mostly keep to their own dates and goods
 * codes. Line builds one detail line, and StockIn posts a ticket and reads back its code; most
 * tests begin by stocking lots whose production dates set the order of later stock-outs.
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
    /// <summary>Warehouse, part F (MysqlBLL.StockInOutTickets, .InOutTicketUpdates: stock-in and stock-out tickets, the visit map, purchase and delivery tickets to stock-in/out)
    /// through MysqlBLL's entry methods, tenant TF, interface account userF.</summary>
    public class WarehouseFTests
    {
        /// <summary>
        /// U is sent as the interface account and T is written as the tenant code; they hold the
        /// same value.
        /// </summary>
        const string U = "TF", P = "<interface-password>", T = "TF";

        static WarehouseFTests()
        {
            Sql("insert into Customer(CustomerCode) values(@p0)", T);
            Sql("insert into SysUser(CustomerCode,UserName,TrueName) values(@p0,'wF','F仓管')", T);
            Sql("insert into Goods(CustomerCode,GoodsCode,GoodsName,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,DictCode,DictContent,IsEnable) values(@p0,'FG1','F白菜','FC1','F叶菜','FP1','F蔬菜','1','斤','是'),(@p0,'FG2','F土豆','FC2','F根茎','FP1','F蔬菜','1','斤','是')", T);
        }

        /// <summary>
        /// Builds a single-quoted JSON line with a fixed category, room F1, Expiration 3 and Amount
        /// 1. Only the goods, quantity and production date vary, and the production date decides
        /// which lot a stock-out draws from first.
        /// </summary>
        static string Line(string code, string name, int qty, string production) =>
            "{'GoodsCode':'" + code + "','GoodsName':'" + name + "','CategoryName':'F叶菜','DictContent':'斤','RoomNO':'F1','Quantity':" + qty + ",'ProductionDate':'" + production + "','Expiration':3,'Amount':1}";

        /// <summary>Stocks goods in on the given day and answers the new ticket's code.</summary>
        static string StockIn(string day, params string[] lines)
        {
            var bll = new MysqlBLL();
            Assert.Equal("ok", (string)Call(bll.Post_WarehouseInTrueTicket_Insert(U, P, "wF", "{'AddDate':'" + day + "','TicketType':'手工入库','Note':'F','HandCharge':'5'}", "[" + string.Join(",", lines) + "]"))["isok"]);
            // The code is read back as the first row of that day's tickets in desc order, so the
            // new ticket must sort first among that day's tickets.
            return (string)Rows(Call(bll.Get_WarehouseInTrueTicket_List(U, P, "wF", day, day, "desc")))[0]["TicketCode"];
        }

        [Fact]
        public void StockIn_NumbersTheTicketAndKeepsItsLines()
        {
            var bll = new MysqlBLL();
            string code = StockIn("2026-03-01", Line("FG1", "F白菜", 10, "2026-02-28"), Line("FG2", "F土豆", 4, "2026-02-27"));
            // The code is RK, then the date, then a five-digit daily sequence; TicTicketCode uses
            // three digits instead, RK20260301001. TotalQty is 10 + 4 = 14, and a second ticket on
            // the same day gets 00002.
            Assert.Equal("RK2026030100001", code);
            var head = Rows(Call(bll.Get_WarehouseInTrueTicket_ByTicketCode(U, P, code))).Single();
            Assert.Equal("RK20260301001", (string)head["TicTicketCode"]);
            Assert.Equal(14, (int)head["TotalQty"]);
            Assert.Equal("F仓管", (string)head["TrueName"]);
            var lines = Rows(Call(bll.Get_WarehouseInTrueTicketDetail_ByTicketCode(U, P, code)));
            Assert.Equal(new[] { "F白菜", "F土豆" }, lines.Select(x => (string)x["GoodsName"]));
            Assert.Equal(3, (int)lines[0]["Expiration"]);
            Assert.Equal("RK2026030100002", StockIn("2026-03-01", Line("FG1", "F白菜", 1, "2026-02-28")));
            Assert.Contains("F白菜", Rows(Call(bll.Get_InTrueTicketDetail(U, P, "wF"))).Select(x => (string)x["GoodsName"]));
        }

        [Fact]
        public void StockOut_TakesFromTheOldestLotsFirst_AndIsConfirmed()
        {
            var bll = new MysqlBLL();
            // Two lots of F洋葱 come in: 3 made 2026-01-01 and 5 made 2026-01-02.
            string inCode = StockIn("2026-03-02", Line("FG3", "F洋葱", 3, "2026-01-01"), Line("FG3", "F洋葱", 5, "2026-01-02"));
            Assert.Equal("ok", (string)Call(bll.Post_WarehouseOutTrueTicket_Insert(U, P, "wF", "{'AddDate':'2026-03-03','TicketType':'手工出库'}", "[{'GoodsName':'F洋葱','DictContent':'斤','Quantity':6}]"))["isok"]);
            string outCode = (string)Rows(Call(bll.Get_WarehouseOutTrueTicket_List(U, P, "wF", "2026-03-03", "2026-03-03", "desc"))).Single()["TicketCode"];
            var lines = Rows(Call(bll.Get_WarehouseOutTrueTicketDetail_ByTicketCode(U, P, outCode)));
            // Taking 6 empties the older lot of 3 and takes 3 from the newer one, leaving 2 in
            // stock. Each out line names the stock-in ticket it drew from.
            Assert.Equal(new[] { 3, 3 }, lines.Select(x => (int)x["Quantity"]));
            Assert.All(lines, x => Assert.Equal(inCode, (string)x["RK_TicketCode"]));
            Assert.Equal("2026/1/1", ((DateTime)lines[0]["ProductionDate"]).ToString("yyyy/M/d"));
            Assert.Equal(2, (int)Rows(Call(bll.Get_OutTrueTicketDetail(U, P, "wF"))).Single(x => (string)x["GoodsName"] == "F洋葱")["Inventory"]);
            // A new stock-out is 未确认 until UpdateState confirms it; an unknown ticket code answers
            // 确认失败.
            Assert.Equal("未确认", (string)Rows(Call(bll.Get_WarehouseOutTrueTicket_ByTicketCode(U, P, outCode))).Single()["Auditor1Result"]);
            Assert.Equal("ok", (string)Call(bll.Post_WareHouseOutTrueTicket_UpdateState(U, P, outCode, "wF", "已确认"))["isok"]);
            Assert.Equal("已确认", (string)Rows(Call(bll.Get_WarehouseOutTrueTicket_ByTicketCode(U, P, outCode))).Single()["Auditor1Result"]);
            Assert.Equal("确认失败", (string)Call(bll.Post_WareHouseOutTrueTicket_UpdateState(U, P, "CK-none", "wF", "已确认"))["msg"]);
        }

        [Fact]
        public void VoidedStockIn_HoldsNoStock()
        {
            var bll = new MysqlBLL();
            Sql("insert into Goods(CustomerCode,GoodsCode,GoodsName,ParentCagegoryName,CategoryName,DictContent,IsEnable) values(@p0,'FG9','F茄子','F蔬菜','F茄果','斤','是')", T);
            string code = StockIn("2026-03-04", Line("FG9", "F茄子", 7, "2026-03-01"));
            // The key CagegoryName, spelled so, matches the F茄果 category seeded with FG9. After
            // the void the goods disappear from the view, so voided stock holds no inventory.
            string query = "{'GoodsName':'F茄','CagegoryName':'F茄果','PageRow':0,'PageSize':10}";
            Assert.Equal(7m, (decimal)Rows(Call(bll.Get_InventoryView_Query_xcx(U, P, query))).Single()["Inventory"]);
            Assert.Equal("ok", (string)Call(bll.Post_WarehouseInTrueTicket_UpdateState(U, P, code, "已作废"))["isok"]);
            Assert.Empty(Rows(Call(bll.Get_InventoryView_Query_xcx(U, P, query))));
            Assert.Equal("作废失败", (string)Call(bll.Post_WarehouseInTrueTicket_UpdateState(U, P, "RK-none", "已作废"))["msg"]);
        }

        [Fact]
        public void VisitMap_MarksClientsByTheirLastOrderAndVisit()
        {
            // All three clients have a PurchasingCycle of 3. FK3 lies in F西区 and is left off the
            // F东区 map.
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,PurchasingCycle,ResponsiblePersonName) values(@p0,'FK1','F甲店','F东区',3,'F张'),(@p0,'FK2','F乙店','F东区',3,'F张'),(@p0,'FK3','F丙店','F西区',3,'F张')", T);
            // Here @p1 is one day ago and @p2 ten days ago. FK1's handled order is one day old,
            // and FK1 is expected as 可采. FK2's handled order is ten days old and its newer order
            // is voided, and FK2 is expected as 溢损.
            Sql("insert into WareHouseOrderTicket(CustomerCode,TicketCode,ClientNo,AddDate,State) values(@p0,'XSF1','FK1',@p1,'已处理'),(@p0,'XSF2','FK2',@p2,'已处理'),(@p0,'XSF3','FK2',@p1,'已作废')", T, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(-10));
            Sql("insert into ClientVisitBySalesPerson(CustomerCode,ClientNo,ClientName,VisitTime,VisitType,VisitAccount,VisitNote) values(@p0,'FK1','F甲店','2026-03-05 10:00','上门','xF','F谈了')", T);
            var bll = new MysqlBLL();
            var map = Rows(Call(bll.Get_MapSignSourceData(U, P, "{'Area':'F东区','PageRow':0,'PageSize':10}")));
            Assert.Equal(new[] { "可采", "溢损" }, map.Select(x => (string)x["OrderType"]));
            // Only FK1 has a visit, and its visit type appears on the first map row.
            Assert.Equal("上门", (string)map[0]["VisitType"]);
            Assert.Equal("F乙店", (string)Rows(Call(bll.Get_MapSignSourceData(U, P, "{'Area':'F东区','OrderType':'溢损','PageRow':0,'PageSize':10}"))).Single()["ClientName"]);
            // Filtering by OrderType keeps one label; an area with no clients answers the no-data
            // message instead of an empty list.
            Assert.Equal("未查询到相关数据", (string)Call(bll.Get_MapSignSourceData(U, P, "{'Area':'F北区','PageRow':0,'PageSize':10}"))["msg"]);
            // Visit records are found by visiting account and day range.
            Assert.Equal("F谈了", (string)Rows(Call(bll.Get_VisistRecord_Detail(U, P, "xF", "2026-03-05", "2026-03-05"))).Single()["VisitNote"]);
        }

        [Fact]
        public void StockInEdit_ChangesAddsAndDropsLinesAndRecountsTheTicket()
        {
            var bll = new MysqlBLL();
            string code = StockIn("2026-04-01", Line("FG5", "F生菜", 10, "2026-03-30"), Line("FG4", "F冬瓜", 4, "2026-03-30"));
            // The original header's HandCharge of 5 is returned as text.
            Assert.Equal("5", (string)Rows(Call(bll.Get_InTrueTicket_OrderUpdate(U, P, code))).Single()["HandCharge"]);
            var lines = Rows(Call(bll.Get_InTrueTicketDetail_OrderUpdate(U, P, code)));
            // The first detail row (F生菜) goes from 10 to 12, the second (F冬瓜) is marked 删除, and a
            // new F冬瓜 row of 7 is marked 新增.
            lines[0]["Quantity"] = 12;
            lines[1]["State"] = "删除";
            lines.Add(JObject.Parse("{'State':'新增','GoodsCode':'FG4','GoodsName':'F冬瓜','DictContent':'斤','Quantity':7,'ProductionDate':'2026-03-31','Expiration':2}"));
            string total = "{'TicketCode':'" + code + "','AddDate':'2026-04-01','TicketType':'手工入库','Note':'改过','HandCharge':'6'}";
            Assert.Equal("修改订单成功,订单号为:" + code, (string)Call(bll.Post_WarehouseInTrueTicket_OrderUpdate(U, P, "wF", code, "", total, lines.ToString()))["result"]);
            var now = Rows(Call(bll.Get_WarehouseInTrueTicketDetail_ByTicketCode(U, P, code)));
            Assert.Equal(new[] { 12, 7 }, now.Select(x => (int)x["Quantity"]));
            // The added line's lot number ends in 00003, the third lot on this ticket.
            Assert.EndsWith("00003", One("select LotNumber from WarehouseInTrueTicketDetail where TicketCode=@p0 and Quantity=7", code));
            var head = Rows(Call(bll.Get_WarehouseInTrueTicket_ByTicketCode(U, P, code))).Single();
            // TotalQty is recounted from the remaining lines: 12 + 7 = 19.
            Assert.Equal(19, (int)head["TotalQty"]);
            Assert.Equal("改过", (string)head["Note"]);
            // An unknown ticket code fails at the header update, and the answer reports the detail
            // update as failed with it.
            Assert.Equal("修改详单失败，总单修改失败", (string)Call(bll.Post_WarehouseInTrueTicket_OrderUpdate(U, P, "wF", "", "", "{'TicketCode':'RK-none','AddDate':'2026-04-01'}", "[]"))["msg"]);
        }

        [Fact]
        public void StockOutEdit_PutsTheStockBackAndTakesItAgain()
        {
            var bll = new MysqlBLL();
            // Lots of 3 and 5 again; the stock-out of 6 leaves 2, which the edit line shows as
            // Inventory.
            StockIn("2026-04-02", Line("FG8", "F芹菜", 3, "2026-01-01"), Line("FG8", "F芹菜", 5, "2026-01-02"));
            Assert.Equal("ok", (string)Call(bll.Post_WarehouseOutTrueTicket_Insert(U, P, "wF", "{'AddDate':'2026-04-03'}", "[{'GoodsName':'F芹菜','DictContent':'斤','Quantity':6}]"))["isok"]);
            string code = (string)Rows(Call(bll.Get_WarehouseOutTrueTicket_List(U, P, "wF", "2026-04-03", "2026-04-03", "asc"))).Single()["TicketCode"];
            var line = Rows(Call(bll.Get_OutTrueTicketDetail_OrderUpdate(U, P, code))).Single();
            Assert.Equal(6, (int)line["Quantity"]);
            Assert.Equal(2, (int)line["Inventory"]);
            // Raising the line to 8 must put the 6 back and draw again: the whole lots of 3 and 5,
            // TotalQty 8, and no F芹菜 stock left.
            line["Quantity"] = 8;
            Assert.Equal("ok", (string)Call(bll.Post_WarehouseOutTrueTicket_OrderUpdate(U, P, "wF", code, "{'TicketCode':'" + code + "','AddDate':'2026-04-03','Note':'加量'}", "[" + line + "]"))["isok"]);
            Assert.Equal(new[] { 3, 5 }, Rows(Call(bll.Get_WarehouseOutTrueTicketDetail_ByTicketCode(U, P, code))).Select(x => (int)x["Quantity"]));
            Assert.Equal(8, (int)Rows(Call(bll.Get_WarehouseOutTrueTicket_ByTicketCode(U, P, code))).Single()["TotalQty"]);
            // After the edit, the header's TicTicketCode must equal the highest one among its
            // detail lines.
            Assert.Equal(One("select TicTicketCode from WarehouseOutTrueTicket where TicketCode=@p0", code), One("select max(TicTicketCode) from WarehouseOutTrueTicketDetail where TicketCode=@p0", code));
            Assert.DoesNotContain("F芹菜", Rows(Call(bll.Get_OutTrueTicketDetail(U, P, "wF"))).Select(x => (string)x["GoodsName"]));
        }

        [Fact]
        public void PurchaseTicket_BecomesAStockInTicketOnce()
        {
            Sql("insert into WarehouseInTicket(CustomerCode,TicketCode,AddDate,TicketType,TotalQty) values(@p0,'CGF0001',@p1,'采购',9)", T, DateTime.Now);
            // F萝卜 was ordered as 5 but received as 4, and F山药 was ordered as 4 with TrueQuantity
            // null. The expected stock of 4 each matches TrueQuantity for the first line and
            // Quantity for the second.
            Sql("insert into WarehouseInTicketDetail(TicketCode,GoodsCode,GoodsName,DictContent,CagegoryID,CategoryName,Quantity,TrueQuantity) values('CGF0001','FG7','F萝卜','斤','FC2','F根茎',5,4),('CGF0001','FG6','F山药','斤','FC2','F根茎',4,null)");
            var bll = new MysqlBLL();
            // The ticket list is passed quoted, as 'CGF0001'. Running it twice still leaves one
            // stock-in ticket and sets Auditor5Result to 已处理.
            Assert.Equal("处理成功", (string)Call(bll.PurchaseTicketAutoHandleToInTicket(U, P, "wF", "F仓管", "'CGF0001'"))["result"]);
            Assert.Equal("处理成功", (string)Call(bll.PurchaseTicketAutoHandleToInTicket(U, P, "wF", "F仓管", "'CGF0001'"))["result"]);
            Assert.Equal("1", One("select count(*) from WarehouseInTrueTicket where PurchaseCode='CGF0001'"));
            Assert.Equal("已处理", One("select Auditor5Result from WarehouseInTicket where TicketCode='CGF0001'"));
            var stock = Rows(Call(bll.Get_OutTrueTicketDetail(U, P, "wF")));
            Assert.Equal(4, (int)stock.Single(x => (string)x["GoodsName"] == "F萝卜")["Inventory"]);
            Assert.Equal(4, (int)stock.Single(x => (string)x["GoodsName"] == "F山药")["Inventory"]);
        }

        [Fact]
        public void DeliveryTicket_BecomesAStockOutTicketOnce()
        {
            Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,AddDate) values(@p0,'PSF0001',@p1)", T, DateTime.Now);
            Sql("insert into WarehouseOutTicketDetail(TicketCode,GoodsCode,GoodsName,DictContent,Quantity) values('PSF0001','FG1','F白菜','斤',2),('PSF0001','FG2','F土豆','斤',3)");
            var bll = new MysqlBLL();
            Assert.Equal("处理成功", (string)Call(bll.PsTicketAutoHandleToOutTicket(U, P, "wF", "F仓管", "'PSF0001'"))["result"]);
            // The new stock-out code is read from the delivery ticket's Auditor5Note; it holds 2 +
            // 3 = 5 and is typed 配送出库.
            string code = One("select Auditor5Note from WarehouseOutTicket where TicketCode='PSF0001'");
            Assert.Equal(5, (int)Rows(Call(bll.Get_WarehouseOutTrueTicket_ByTicketCode(U, P, code))).Single()["TotalQty"]);
            Assert.Equal("配送出库", One("select TicketType from WarehouseOutTrueTicket where TicketCode=@p0", code));
            // A second run must not add lines to that stock-out: it still has two.
            Call(bll.PsTicketAutoHandleToOutTicket(U, P, "wF", "F仓管", "'PSF0001'"));
            Assert.Equal("2", One("select count(*) from WarehouseOutTrueTicketDetail where TicketCode=@p0", code));
        }
    }
}
