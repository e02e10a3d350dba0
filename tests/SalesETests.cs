/*
 * Drives the sales-side entry methods of MysqlBLL against a shared MySQL database and checks the
 * JSON they return or the rows they leave behind. The static constructor seeds one tenant, two
 * sales users (one locked) and an area for the unlocked user, and every test builds on those. Each
 * test then inserts its own rows, calls entry methods with the account U, P, and asserts on
 * "isok", "msg" or "result" or on rows read back with One and Rows. Several tests chain calls, so
 * a later assertion depends on the writes of the earlier calls in the same method.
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
    /// <summary>Sales side, part E (MysqlBLL.SalesLoginAndMenus, .ChargesAndPickup, .ClientApplyAndVisits) through MysqlBLL's entry methods, tenant TE, interface account userE.</summary>
    public class SalesETests
    {
        /// <summary>
        /// U is passed as the account on every entry method call and T as CustomerCode on every
        /// seeded row, so both carry the same tenant code.
        /// </summary>
        const string U = "TE", P = "<interface-password>", T = "TE";

        /// <summary>
        /// Runs once, before the first test of this class touches a static member or instance. Exs1
        /// is unlocked and serves most tests, while Exs2 has IsLocked=1 so that login refuses it.
        /// The area row ties Exs1 to E东区, which the collection and picking tests filter on.
        /// </summary>
        static SalesETests()
        {
            Sql("insert into Customer(CustomerCode) values(@p0)", T);
            Sql("insert into SysUser(CustomerCode,UserName,TrueName,IsLocked,Password) values(@p0,'Exs1','E销售一',0,'pw'),(@p0,'Exs2','E销售二',1,'pw')", T);
            Sql("insert into WorkerAreaInf(CustomerCode,woId,Area) values(@p0,'Exs1','E东区')", T);
        }

        [Fact]
        public void Login_ChecksPasswordAndLockAndBindsTheOpenid()
        {
            var bll = new MysqlBLL();
            // The "result" field holds a JSON string, so it is parsed a second time before
            // UserName is read.
            Assert.Equal("E销售一", (string)JObject.Parse((string)Call(bll.UserLoginVis(U, P, "Exs1", "pw"))["result"])["UserName"]);
            Assert.Equal("请输入正确的账号和密码", (string)Call(bll.UserLoginVis(U, P, "Exs1", "bad"))["msg"]);
            // The right password still fails here because Exs2 was seeded with IsLocked=1.
            Assert.Equal("该账号已被锁", (string)Call(bll.UserLoginVis(U, P, "Exs2", "pw"))["msg"]);
            Assert.Equal("绑定成功", (string)Call(bll.Post_SysUser_BindOpenid(U, P, "Eopenid1", "Exs1"))["result"]);
            // Binding must come first: the lookup by openid only finds Exs1 after
            // Post_SysUser_BindOpenid has stored Eopenid1.
            Assert.Equal("Exs1", (string)JObject.Parse((string)Call(bll.Get_SysUser_byOpenid(U, P, "Eopenid1"))["result"])["UserID"]);
            // An openid that was never bound reports "fail" in isok rather than an empty result.
            Assert.Equal("fail", (string)Call(bll.Get_SysUser_byOpenid(U, P, "Enobody"))["isok"]);
        }

        [Fact]
        public void Menus_ListTheUsersMenusAndSaveCommonUse()
        {
            // Get_MobileMenu_ByUserID builds icon URLs from HttpContext; under Mono a made-up context switches
            // the process to web configuration, so its grouped menus and badges are tried through the start.
            Sql(@"insert into Tb_MobileMenu(MenuName,MenuType,ParentName,ParentSort,ChildSort,TaskName)
values('E商家审核','销售','E商家',1,2,'商家审核'),('E新建商家','销售','E商家',1,1,''),('E收款','销售','E财务',2,1,'')");
            // Grants Exs1 every menu whose name starts with E, so the list below covers all three
            // rows inserted above.
            Sql("insert into Tb_MobileUserMenu(CustomerCode,UserID,MenuID) select @p0,'Exs1',ID from Tb_MobileMenu where MenuName like 'E%'", T);
            var bll = new MysqlBLL();
            // The expected order follows ParentSort, then ChildSort. E商家 (1) gives E新建商家 (child 1)
            // before E商家审核 (child 2), and E财务 (2) comes last, even though the rows were inserted
            // in another order.
            Assert.Equal("E新建商家,E商家审核,E收款", (string)Call(bll.Get_menu_byUserID(U, P, "Exs1"))["result"]);
            Assert.Equal("ok", Ok(bll.Post_MobileMenu_UserCommonUse(U, P, "Exs1", "1")));
            // Saving a second time replaces the first list instead of adding to it: the single
            // stored value read back below is "1,2", not "1".
            Assert.Equal("ok", Ok(bll.Post_MobileMenu_UserCommonUse(U, P, "Exs1", "1,2")));
            Assert.Equal("1,2", One("select MenuIDList from MobileMenu_UserCommonUse where CustomerCode=@p0 and UserID='Exs1'", T));
            // Only the user-without-menus branch is called here; a user with no grants gets this
            // msg.
            Assert.Equal("当前账号不存在相关菜单权限", Msg(bll.Get_MobileMenu_ByUserID(U, P, "Enobody")));
        }

        /// <summary>
        /// Returns the "isok" field of an entry method reply; the tests compare it with "ok".
        /// </summary>
        static string Ok(string json) => (string)Call(json)["isok"];

        /// <summary>
        /// Returns the "msg" field, which carries error texts and the summary lines of list
        /// queries.
        /// </summary>
        static string Msg(string json) => (string)Call(json)["msg"];

        /// <summary>
        /// Today and Tomorrow bound the date filters, so rows stamped with the current time fall
        /// inside the range.
        /// </summary>
        static string Today => DateTime.Today.ToString("yyyy-MM-dd");

        static string Tomorrow => DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

        [Fact]
        public void Collection_PaymentsLowerTheBalanceAndAVoidGivesItBack()
        {
            // The client is bound to Exs1 in area E东区, which is what the list filters below select
            // on.
            Sql(@"insert into ClientInfo(CustomerCode,CustomerName,ClientNo,ClientName,ClientArea,Address,IsEnable,ResponsiblePersonNo,ResponsiblePersonName,PurchasingCycle,AddDate)
values(@p0,'E公司','EK1','E商家一','E东区','E路1号','启用','Exs1','E销售一',3,@p1)", T, DateTime.Now.AddDays(-30));
            Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,OrderTicket,ClientNo,AddDate) values(@p0,'EPS1','EXS1','EK1',@p1)", T, DateTime.Now.AddDays(-1));
            Sql("insert into WarehouseOutTicketDetail(TicketCode,GoodsCode,GoodsName,DictContent,Quantity,TrueQuantity,DiscountPrice,DiscountAmount) values('EPS1','EG1','E白菜','斤',2.5,2.5,40,100)");
            // Seeds the fee summary at 100 owed and 0 paid, the starting point for the balance
            // arithmetic below.
            Sql(@"insert into DeliverTicketCodeTotalFee(CustomerCode,TicketCode,OrderTicket,ClientNo,ClientName,ClientArea,ResponsiblePersonName,TicketCodeDate,ModTotalMoney,TotalTrueMoney,BalanceMoney)
values(@p0,'EPS1','EXS1','EK1','E商家一','E东区','E销售一',@p1,100,0,100)", T, DateTime.Now);
            var bll = new MysqlBLL();
            // Two payment lines in one call, 30 cash and 20 WeChat, so the expected total paid is
            // 50 and the balance is 100 − 50 = 50.
            Assert.Equal("ok", Ok(bll.Post_charge_insertNew(U, P, "EPS1", "E备注", "EK1", "Exs1", "E销售一", "[{\"Accounttype\":\"现金\",\"TrueMoney\":30},{\"Accounttype\":\"微信\",\"TrueMoney\":20}]")));
            var total = Rows(Call(bll.Get_charge_total_detail(U, P, "EPS1")))[0];
            Assert.Equal(50m, (decimal)total["TotalTrueMoney"]);
            Assert.Equal(50m, (decimal)total["BalanceMoney"]);
            // The detail query is expected to report the stock-out line's quantity of 2.5 from
            // WarehouseOutTicketDetail.
            Assert.Equal(2.5, (double)Rows(Call(bll.Get_charge_Detail_detail(U, P, "EPS1")))[0]["Quantity"]);
            Assert.Equal("订单数1/客户数1/总应收(元)50.00", Msg(bll.Get_ClientChargeList_New(U, P, "", "未收款", Today, Tomorrow, "E东区", "Exs1", "未确认", "", 0, 10)));
            // Each payment line is expected to become its own record for Exs1, so the two lines
            // above give two rows.
            var mine = Rows(Call(bll.Get_charge_SinglePerson(U, P, "Exs1", T, Today, Tomorrow)));
            Assert.Equal(2, mine.Count);
            string cash = (string)mine.First(x => (string)x["Accounttype"] == "现金")["ID"];
            // Voiding the 30 cash line hands its amount back: the balance goes from 50 to 80, with
            // only the 20 WeChat payment left.
            Assert.Equal("ok", Ok(bll.Post_charge_Discard(U, P, cash, "Exs1")));
            Assert.Equal(80m, (decimal)Rows(Call(bll.Get_charged_byClienNo(U, P, "EK1", "Exs1", "未收款", DateTime.Now.ToString(), "E东区", "E销售一")))[0]["BalanceMoney"]);
            // Paying the remaining 80 brings the balance to 0. The next list filters on "已收款" and
            // reports 0.00 owed.
            Assert.Equal("ok", Ok(bll.Post_charge_insert(U, P, "EPS1", "80", "", "现金", "EK1", "Exs1", "E销售一")));
            Assert.Equal(0m, (decimal)Rows(Call(bll.Get_charge_total_detail(U, P, "EPS1")))[0]["BalanceMoney"]);
            Assert.Equal("订单数1/客户数1/总应收(元)0.00", Msg(bll.Get_ClientChargeList_New(U, P, "EK1", "已收款", "", "", "", "", "", "", 0, 10)));

            Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,OrderTicket,ClientNo,AddDate) values(@p0,'EPS2','EXS2','EK1',@p1)", T, DateTime.Now);
            // A second ticket with 100 owed, used only for the concurrent payments below.
            Sql("insert into DeliverTicketCodeTotalFee(CustomerCode,TicketCode,OrderTicket,ClientNo,TotalTrueMoney,BalanceMoney) values(@p0,'EPS2','EXS2','EK1',0,100)", T);
            // Eight concurrent calls pay 1 through 8 (the upper bound 9 is exclusive), 36 in all.
            // The expected balance of 100 − 36 = 64 holds only if no concurrent payment is lost or
            // counted twice.
            System.Threading.Tasks.Parallel.For(1, 9, i => new MysqlBLL().Post_charge_insertNew(U, P, "EPS2", "", "EK1", "Exs1", "E销售一", "[{\"Accounttype\":\"现金\",\"TrueMoney\":" + i + "}]"));
            Assert.Equal(64m, (decimal)Rows(Call(bll.Get_charge_total_detail(U, P, "EPS2")))[0]["BalanceMoney"]);
        }

        [Fact]
        public void Collection_RefusesEmptyAmountsUnknownTicketsRepeatsAndHandledLines()
        {
            // Auditor1Result 'Y' marks this detail line as already audited, which the discard
            // below must refuse.
            Sql("insert into DeliverTicketCodeDetailFee(CustomerCode,TicketCode,ClientNo,TrueMoney,IsEnable,Auditor1Result) values(@p0,'EPS9','EK9',5,'是','Y')", T);
            string handled = One("select ID from DeliverTicketCodeDetailFee where TicketCode='EPS9'");
            var bll = new MysqlBLL();
            // Lines whose TrueMoney is 0 do not count, so a reply with only such lines is
            // rejected.
            Assert.Equal("请至少录入一条数据", Msg(bll.Post_charge_insertNew(U, P, "EPS9", "", "EK9", "Exs1", "E销售一", "[{\"Accounttype\":\"现金\",\"TrueMoney\":0}]")));
            // EPS9 has no DeliverTicketCodeTotalFee row, so the charge base information cannot be
            // read.
            Assert.Equal("获取收费基础信息失败,请联系后台处理", Msg(bll.Post_charge_insertNew(U, P, "EPS9", "", "EK9", "Exs1", "E销售一", "[{\"Accounttype\":\"现金\",\"TrueMoney\":7}]")));
            // The identical request sent again is expected to be caught as a repeat, even though
            // the first attempt failed.
            Assert.Contains("重复提交", Msg(bll.Post_charge_insertNew(U, P, "EPS9", "", "EK9", "Exs1", "E销售一", "[{\"Accounttype\":\"现金\",\"TrueMoney\":7}]")));
            // Error code [002] is for a line that exists but has been handled; [001] below is for
            // an ID with no line.
            Assert.Equal("作废失败，该条详单已处理[002]", Msg(bll.Post_charge_Discard(U, P, handled, "Exs1")));
            Assert.Equal("作废失败[001]", Msg(bll.Post_charge_Discard(U, P, "999999", "Exs1")));
        }

        [Fact]
        public void Visits_AValidFirstVisitClaimsAnUnboundClientAndIsCounted()
        {
            // ClientInfo has no responsible person, so the client starts unbound.
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,IsEnable,PurchasingCycle,AddDate,AddUserName) values(@p0,'EK2','E商家二','E西区','启用',3,@p1,'E销售一')", T, DateTime.Now);
            string visit = "{\"ClientNo\":\"EK2\",\"ClientName\":\"E商家二\",\"VisitType\":\"电话拜访\",\"VisitAccount\":\"Exs1\",\"VisitNote\":\"E看看\"}";
            var bll = new MysqlBLL();
            // A first visit by Exs1 is expected to claim the unbound client: ResponsiblePersonName
            // becomes E销售一.
            Assert.Equal("ok", Ok(bll.Post_ClientVisitBySalesPerson_Insert(U, P, visit)));
            Assert.Equal("E销售一", One("select ResponsiblePersonName from ClientInfo where ClientNo='EK2'"));
            // The same visit by Exs2 still returns ok but must not move the client:
            // ResponsiblePersonNo stays Exs1.
            Assert.Equal("ok", Ok(bll.Post_ClientVisitBySalesPerson_Insert(U, P, visit.Replace("Exs1", "Exs2"))));
            Assert.Equal("Exs1", One("select ResponsiblePersonNo from ClientInfo where ClientNo='EK2'"));
            var info = JObject.Parse((string)Call(bll.Get_ClientInfo_Visit(U, P, "EK2", ""))["result"]);
            // Of the two visit records, one is expected to be valid and one invalid. They are
            // sorted before comparing because their order in the reply is not fixed.
            Assert.Equal(new[] { "无效", "有效" }, info["record"].Select(r => (string)r["IsValid"]).OrderBy(x => x));
            Assert.Equal("E西区", (string)info["person"][0]["ClientArea"]);
            // The "统计" mode returns a summary row whose ResponsiblePersonName field carries a
            // slash-joined string of counts instead of a name.
            var stats = Rows(Call(bll.Get_Client_IsActive(U, P, "统计", "Exs1", "", "E西区", "", "", "", 0, 0)));
            Assert.Equal("1/0/1", (string)stats[0]["ResponsiblePersonName"]);
            Assert.Equal("不活跃/已拜访", (string)Rows(Call(bll.Get_Client_IsActive(U, P, "", "Exs1", "", "E西区", "", "", "已拜访下不活跃", 0, 10)))[0]["Cstate"]);
            // Both visits fall today, so the total is 2. Only Exs1's visit is valid, and EK2
            // counts as a newly added client because its AddDate is now.
            var sr = JObject.Parse((string)Call(bll.Get_SalesReturnVisitStatisticsPro(U, P, "Exs1", Today, Tomorrow))["result"]);
            Assert.Equal(2, (int)sr["Total"][0]["VisitNum"]);
            Assert.Equal(1, (int)sr["Detail"].Single(r => (string)r["UserName"] == "Exs1")["ValidVisitNum"]);
            Assert.Contains(sr["AddClient"], r => (string)r["ClientNo"] == "EK2");
        }

        [Fact]
        public void SalesStatistics_SumTodaysOrdersByAreaThenByGoods()
        {
            // EXS9 is marked 已作废; the expected figures below leave its line (quantity 9) out
            // entirely.
            Sql("insert into WareHouseOrderTicket(CustomerCode,TicketCode,ClientNo,ClientArea,AddDate,State) values(@p0,'EXS8','EK8','E南区',@p1,'未处理'),(@p0,'EXS9','EK8','E南区',@p1,'已作废')", T, DateTime.Now);
            Sql(@"insert into WareHouseOrderTicketDetail(TicketCode,GoodsCode,GoodsName,CategoryName,Quantity,DiscountPrice,DiscountAmount,Buyprice)
values('EXS8','EG1','E白菜','E叶菜',2,5,10,3),('EXS8','EG2','E萝卜','E根菜',1,4,4,1),('EXS9','EG2','E萝卜','E根菜',9,4,36,1)");
            var bll = new MysqlBLL();
            // Passing no area groups by area; passing an area, as on the later call, lists goods
            // within it.
            var area = Rows(Call(bll.Get_GoodsSale_Statistics(U, P, "Exs1", "", "", "0", "", ""))).Single(r => (string)r["ClientArea"] == "E南区");
            // EXS8 gives 2 + 1 = 3. The profit of 7 is 10 − 2×3 = 4 for the cabbage plus 4 − 1×1 =
            // 3 for the radish, sale amount minus Buyprice times quantity.
            Assert.Equal(3m, (decimal)area["Quantity"]);
            Assert.Equal(1, (int)area["scount"]);
            Assert.Equal(7m, (decimal)area["ProfitAmount"]);
            var goods = Rows(Call(bll.Get_GoodsSale_Statistics(U, P, "Exs1", "", "", "0", "", "E南区")));
            // Goods are expected in this order, and the radish line carries its own profit of 3.
            Assert.Equal(new[] { "E白菜", "E萝卜" }, goods.Select(r => (string)r["GoodsName"]));
            Assert.Equal(3m, (decimal)goods[1]["ProfitAmount"]);
        }

        [Fact]
        public void Registration_ListsTheRepsAreaAndApproves()
        {
            Sql("insert into WorkerAreaInf(CustomerCode,woId,Area) values(@p0,'Exs3','E中区')", T);
            Sql("insert into ClientApplayCheckTable(CustomerCode,ClientName,ClientArea,ClientTel,CheckState,ApplayTime) values(@p0,'E申请一','E中区','13900000001','待审核',@p1),(@p0,'E申请二','E外区','13900000002','待审核',@p1)", T, DateTime.Now);
            var bll = new MysqlBLL();
            var list = Rows(Call(bll.Get_ClientApply(U, P, "待审核", "Exs3")));
            Assert.Equal("E申请一", (string)list.Single()["ClientName"]);
            Assert.Equal("ok", Ok(bll.Post_ClientTable_Update(U, P, (string)list[0]["ID"], "通过", "Exs3", "E同意")));
            Assert.Equal("无信息", Msg(bll.Get_ClientApply(U, P, "待审核", "Exs3")));
            var done = Rows(Call(bll.Get_ClientApplyV2(U, P, "{\"Type\":\"通过\",\"UserID\":\"Exs3\",\"Tel\":\"0001\",\"PageRow\":0,\"PageSize\":10}")));
            Assert.Equal("Exs3", (string)done.Single()["CheckUser"]);
            Assert.Equal("商家审核失败，请刷新页面后再次操作", Msg(bll.Post_ClientTable_Update(U, P, "999999", "通过", "Exs3", "")));
        }

        [Fact]
        public void Pickup_ProgressPerAddressFollowsTheConfirmedQuantities()
        {
            // The TicketType of 采购 and a timestamp of now put these lines in the pickup views
            // below.
            Sql("insert into WarehouseInTicket(CustomerCode,TicketCode,AddDate,TicketType) values(@p0,'ECG1',@p1,'采购')", T, DateTime.Now);
            Sql(@"insert into WarehouseInTicketDetail(TicketCode,SupplierName,GoodsName,Quantity,PrivateWarehouseFlag,GoodsAdress)
values('ECG1','E供应商','E白菜',10,'及时采购','E一号市场'),('ECG1','E供应商','E萝卜',5,'及时采购','E一号市场'),('ECG1','E供应商','E土豆',4,'备货采购','E二号市场')");
            var bll = new MysqlBLL();
            // Type "1" is expected to pick the 及时采购 lines and "2" the 备货采购 line. That leaves one
            // address: 10 + 5 = 15 ordered across two goods, none confirmed yet.
            var progress = Rows(Call(bll.Get_GoodsAddress_SpeedOfProgress(U, P, "Exs1", "1"))).Single();
            Assert.Equal("E一号市场", (string)progress["GoodsAdress"]);
            Assert.Equal(("15", "0", "2"), ((string)progress["AllQuantity"], (string)progress["AlreadyQuantity"], (string)progress["CategoryNameCount"]));
            var lines = Rows(Call(bll.Get_GoodsAddress(U, P, "Exs1", "E一号市场", "1")));
            Assert.Equal(2, lines.Count);
            string cabbage = (string)lines.Single(l => (string)l["GoodsName"] == "E白菜")["ID"];
            // Confirming 8 of the 10 cabbage makes AlreadyQuantity 8 for the address.
            Assert.Equal("ok", Ok(bll.Post_GetGoods_update(U, P, cabbage, "8", "Exs1")));
            Assert.Equal("8", (string)Rows(Call(bll.Get_GoodsAddress_SpeedOfProgress(U, P, "Exs1", "1")))[0]["AlreadyQuantity"]);
            Assert.Equal("E二号市场", (string)Rows(Call(bll.Get_GoodsAddress_SpeedOfProgress(U, P, "Exs1", "2")))[0]["GoodsAdress"]);
        }

        [Fact]
        public void OrderUpdate_RewritesTheLinesOfAnUnprocessedOrderOnly()
        {
            // EXS6 is already 已处理, which the last call uses to check the refusal.
            Sql("insert into WareHouseOrderTicket(CustomerCode,TicketCode,ClientNo,AddDate,State) values(@p0,'EXS5','EK5',@p1,'未处理'),(@p0,'EXS6','EK5',@p1,'已处理')", T, DateTime.Now);
            Sql("insert into WareHouseOrderTicketDetail(TicketCode,GoodsCode,GoodsName,Quantity) values('EXS5','EG0','E旧货',1)");
            // The category row supplies ParentCagegoryName: both new lines carry CagegoryID EC1
            // and are expected to get E蔬菜.
            Sql("insert into GoodsCategory(CustomerCode,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName) values(@p0,'EC1','E叶菜','EP1','E蔬菜')", T);
            string json = "[{\"GoodsCode\":\"EG1\",\"GoodsName\":\"E白菜\",\"CagegoryID\":\"EC1\",\"CategoryName\":\"E叶菜\",\"DictCode\":\"1\",\"DictContent\":\"斤\",\"BuyNumber\":2,\"SalePrice\":5,\"DiscountPrice\":4},"
                + "{\"GoodsCode\":\"EG2\",\"GoodsName\":\"E菠菜\",\"CagegoryID\":\"EC1\",\"CategoryName\":\"E叶菜\",\"DictCode\":\"1\",\"DictContent\":\"斤\",\"BuyNumber\":1,\"SalePrice\":3,\"DiscountPrice\":3}]";
            var bll = new MysqlBLL();
            // The note contains a single quote and is expected to be stored exactly as given.
            Assert.Equal("修改订单成功,订单号为:EXS5", (string)Call(bll.Post_UploadOrder_OrderUpdate(U, P, "EXS5", "E改'单", "Exs1", json, "1"))["result"]);
            Assert.Equal("10.00", One("select TotalMoney from WareHouseOrderTicket where TicketCode='EXS5'"));
            Assert.Equal("E改'单", One("select Note from WareHouseOrderTicket where TicketCode='EXS5'"));
            Assert.Equal("2", One("select count(*) from WareHouseOrderTicketDetail where TicketCode='EXS5' and ParentCagegoryName='E蔬菜'"));
            // The update is expected to write a SysLog entry typed 销售修改 for the order.
            Assert.Equal("销售修改", One("select LogType from SysLog where SysTicketCode='EXS5'"));
            // Only an unprocessed order may be rewritten; EXS6 gets this msg.
            Assert.Equal("单据状态已变更", Msg(bll.Post_UploadOrder_OrderUpdate(U, P, "EXS6", "", "Exs1", json, "0")));
        }

        [Fact]
        public void OnlinePay_BindsTheTransactionThenRecordsThePaymentOnce()
        {
            Sql("insert into WareHouseOrderTicket(CustomerCode,TicketCode,ClientNo,AddDate,State,TotalMoney) values(@p0,'EXS7','EK7',@p1,'未处理',20),(@p0,'EXS4','EK7',@p1,'未处理',5)", T, DateTime.Now);
            var bll = new MysqlBLL();
            // A call with amount 0 and no payment time only binds transaction ETX7 to EXS7, so the
            // lookup by transaction id can find the order.
            Assert.Equal("ok", Ok(bll.Post_WareHouseOrderTicket_PayUpdate(U, P, "ETX7", 0, "", "EXS7", "")));
            Assert.Equal("EXS7", (string)Rows(Call(bll.Get_WareHouseOrderTicket_ByPayTransaction_id(U, P, "ETX7")))[0]["TicketCode"]);
            // The call with amount and time records the payment and sets PayState to 已支付.
            Assert.Equal("ok", Ok(bll.Post_WareHouseOrderTicket_PayUpdate(U, P, "ETX7", 20, "20261214101010", "EXS7", "ETN7")));
            Assert.Equal("已支付", One("select PayState from WareHouseOrderTicket where TicketCode='EXS7'"));
            // A later call for the same transaction with 99 still returns ok, but PayMoney stays
            // 20.00: the payment is recorded once.
            Assert.Equal("ok", Ok(bll.Post_WareHouseOrderTicket_PayUpdate(U, P, "ETX7", 99, "20261214101011", "EXS7", "ETN8")));
            Assert.Equal("20.00", One("select PayMoney from WareHouseOrderTicket where TicketCode='EXS7'"));
            Assert.Equal("未查询到相关信息", Msg(bll.Get_WareHouseOrderTicket_ByPayTransaction_id(U, P, "ENONE")));
            Assert.Equal("ok", Ok(bll.Post_WareHouseOrderTicket_PayStateUpdate(U, P, "待支付", "EXS4")));
            // A ticket that does not exist makes the state update fail with this msg.
            Assert.Equal("数据提交失败", Msg(bll.Post_WareHouseOrderTicket_PayStateUpdate(U, P, "待支付", "ENONE")));
        }

        [Fact]
        public void Picking_ConfirmsTodaysLinesOfTheRepsAreas()
        {
            // Area E东区 matches Exs1's seeded WorkerAreaInf row, which is what puts this ticket in
            // Exs1's picking view.
            Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,ClientNo,ClientName,ClientArea,AddDate) values(@p0,'EPS7','EK7','E商家七','E东区',@p1)", T, DateTime.Now);
            Sql("insert into WarehouseOutTicketDetail(TicketCode,GoodsName,Quantity,TrueQuantity) values('EPS7','E青菜',3,0),('EPS7','E菠菜',2,0)");
            var bll = new MysqlBLL();
            var area = Rows(Call(bll.Get_CkConfirmArea(U, P, "Exs1"))).Single();
            // Both lines have TrueQuantity 0, so the area shows 3 + 2 = 5.00 ordered and 0.00
            // confirmed.
            Assert.Equal(("E东区", "5.00", "0.00", "1"), ((string)area["GoodsAdress"], (string)area["AllQuantity"], (string)area["AlreadyQuantity"], (string)area["CategoryNameCount"]));
            var lines = Rows(Call(bll.Get_NeedConfirmCkDetail(U, P, "Exs1", "E东区")));
            // The line list is expected to show 3, the ordered Quantity, as TrueQuantity even
            // though the stored value is 0.
            Assert.Equal(3.0, (double)lines.Single(l => (string)l["GoodsName"] == "E青菜")["TrueQuantity"]);
            // Confirming 1.5 on one line raises the area's AlreadyQuantity to 1.50.
            Assert.Equal("ok", Ok(bll.Post_NeedConfirmCk_Update(U, P, (string)lines[0]["ID"], "1.5", "Exs1")));
            Assert.Equal("1.50", (string)Rows(Call(bll.Get_CkConfirmArea(U, P, "Exs1")))[0]["AlreadyQuantity"]);
            Assert.Equal("确认失败", Msg(bll.Post_NeedConfirmCk_Update(U, P, "999999", "1", "Exs1")));
        }
    }
}
