/*
 * Integration tests that seed rows straight into the shared database for tenant TA, then drive
 * CustomerBLL's entry methods and check both the JSON each returns and the rows left behind. Every
 * account, client and ticket code carries the per-run suffix R, so each test finds only its own
 * rows when it looks them up by those codes. Two tests depend on work that can finish after the
 * call returns and poll for it with WaitFor. One of them also drives the Redis expired-key path.
 */
using System;
using System.Linq;
using System.Threading;
using BLL;
using MySqlDAL;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Db;

namespace Tests
{
    /// <summary>Customer side, part A (CustomerBLL.cs, CustomerBLL.OrdersAndLogin) through CustomerBLL's entry methods, tenant TA, interface account userA.</summary>
    public class CustomerATests
    {
        /// <summary>
        /// U and P are the interface account name and password passed as the first two arguments of
        /// every BLL call; T is the CustomerCode written into each seeded row.
        /// </summary>
        const string U = "TA", P = "<interface-password>", T = "TA";

        // Codes end in a per-run number, so runs sharing one database don't see each other's rows.
        static readonly string R = (DateTime.Now.Ticks / 10000 % 100000000).ToString("00000000");

        /// <summary>
        /// Runs once, before this class's first test touches it, so the tenant row exists before
        /// any test seeds its own rows.
        /// </summary>
        static CustomerATests()
        {
            Sql("insert into Customer(CustomerCode) values(@p0)", T);
        }

        static void Account(string no, string clientNo, string majorSub, string pwd = "p1", string openid = null, string locked = "启用") =>
            Sql("insert into ClientAccountInfo(AccountNo,CustomerCode,ClientNo,MajorSub,Password,Openid,IsLocked,AccountName) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p0)", no, T, clientNo, majorSub, pwd, openid, locked);

        /// <summary>
        /// Seeds a 未处理 order of one piece worth 10 for TA客户 in TA东区. Passing expires sets
        /// PayIsFinish to 待支付 with that ExpirationTime; leaving it null leaves both columns null.
        /// </summary>
        static void Order(string code, string clientNo, string addName, DateTime? expires = null, string payState = null) =>
            Sql(@"insert into WareHouseOrderTicket(CustomerCode,TicketCode,ClientNo,ClientName,ClientArea,AddName,AddDate,State,PayState,PayIsFinish,ExpirationTime,TotalQty,TotalMoney)
values(@p0,@p1,@p2,'TA客户','TA东区',@p3,@p4,'未处理',@p5,@p6,@p7,1,10)", T, code, clientNo, addName, DateTime.Now, payState, expires == null ? null : "待支付", expires);

        static bool WaitFor(Func<bool> done)
        {
            // Polls up to 50 times, 200 ms apart, which is about ten seconds, then checks once
            // more so the result reflects the last state seen.
            for (int i = 0; i < 50 && !done(); i++) Thread.Sleep(200);
            return done();
        }

        /// <summary>
        /// Two posted lines: 2 of TAG1 at SalePrice 4 with DiscountPrice 5, and 3 of TAG2 at 4,
        /// both in category TAC1.
        /// </summary>
        const string TwoGoods = "[{'CagegoryID':'TAC1','CategoryName':'TA叶菜','GoodsCode':'TAG1','GoodsName':'TA白菜','DictCode':'S1','DictContent':'斤','SalePrice':4,'DiscountPrice':5,'BuyNumber':2,'ProportionValue':1}," +
                                "{'CagegoryID':'TAC1','CategoryName':'TA叶菜','GoodsCode':'TAG2','GoodsName':'TA菠菜','DictCode':'S2','DictContent':'斤','SalePrice':4,'DiscountPrice':4,'BuyNumber':3,'ProportionValue':1}]";

        [Fact]
        public void Login_ByPasswordAndOpenid_ThenChangePasswordAndUnbindWeChat()
        {
            Account("ta_l1" + R, "TAGK00001" + R, "主", "p1", "oTA1" + R);
            var bll = new CustomerBLL();
            var login = Call(bll.UserLoginVis(U, P, "ta_l1" + R, "p1"));
            Assert.Equal("ok", (string)login["isok"]);
            // The result field holds the account as a JSON string, so it is parsed a second time
            // to read the openid.
            Assert.Equal("oTA1" + R, (string)JObject.Parse((string)login["result"])["openid"]);
            // The bound openid also resolves back to the account, which comes back as UserID.
            Assert.Equal("ta_l1" + R, (string)JObject.Parse((string)Call(bll.Get_SysUser_byOpenid(U, P, "oTA1" + R))["result"])["UserID"]);
            // The new password comes before the old one, so p1 becomes p2, and the next login
            // proves the change.
            Assert.Equal("ok", (string)Call(bll.UpdateClientAccountInfo(U, P, "ta_l1" + R, "p2", "p1"))["isok"]);
            Assert.Equal("ok", (string)Call(bll.UserLoginVis(U, P, "ta_l1" + R, "p2"))["isok"]);
            // Unbinding needs the current password; after it, the openid lookup reports fail.
            Assert.Equal("ok", (string)Call(bll.RelieveWxOpenid(U, P, "ta_l1" + R, "p2"))["isok"]);
            Assert.Equal("fail", (string)Call(bll.Get_SysUser_byOpenid(U, P, "oTA1" + R))["isok"]);
        }

        [Fact]
        public void Login_RefusesWrongPasswordsAndLockedAccounts()
        {
            Account("ta_l2" + R, "TAGK00001" + R, "子", "p1", "oTA2" + R);
            Account("ta_l3" + R, "TAGK00001" + R, "子", "p1", null, "锁定");
            var bll = new CustomerBLL();
            // A wrong password and a locked account each get their own message; the locked account
            // is tried with its correct password p1.
            Assert.Equal("请输入正确的账号和密码", (string)Call(bll.UserLoginVis(U, P, "ta_l2" + R, "bad"))["msg"]);
            Assert.Equal("该账号已被锁", (string)Call(bll.UserLoginVis(U, P, "ta_l3" + R, "p1"))["msg"]);
            // Changing the password or unbinding with a wrong current password fails and leaves p1
            // in place, as the next login shows.
            Assert.Equal("fail", (string)Call(bll.UpdateClientAccountInfo(U, P, "ta_l2" + R, "p9", "bad"))["isok"]);
            Assert.Equal("fail", (string)Call(bll.RelieveWxOpenid(U, P, "ta_l2" + R, "bad"))["isok"]);
            Assert.Equal("ok", (string)Call(bll.UserLoginVis(U, P, "ta_l2" + R, "p1"))["isok"]);
            // A wrong interface password P gets its own message even when the account and its
            // password are valid.
            Assert.Equal("接口账号密码有错", (string)Call(bll.UserLoginVis(U, "x", "ta_l2" + R, "p1"))["msg"]);
        }

        [Fact]
        public void OrderLookup_MainAccountSeesTheClientsTicketsAndSubAccountItsOwn()
        {
            Account("ta_m" + R, "TAGK00005" + R, "主");
            Account("ta_s" + R, "TAGK00005" + R, "子");
            Order("XSTA0001" + R, "TAGK00005" + R, "ta_m" + R);
            Order("XSTA0002" + R, "TAGK00005" + R, "ta_s" + R);
            Sql("insert into WareHouseOrderTicketDetail(TicketCode,GoodsCode,GoodsName,Quantity,SalePrice) values(@p0,'TAG1','TA白菜',2,5),(@p0,'TAG2','TA菠菜',3,4)", "XSTA0002" + R);
            Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,ClientNo,OrderAcount,AddDate,TotalMoney) values(@p0,@p2,@p3,@p4,@p1,10)", T, DateTime.Now, "PSTA0001" + R, "TAGK00005" + R, "ta_s" + R);
            Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,ClientNo,OrderAcount,AddDate,TotalMoney,PayState) values(@p0,@p2,@p3,@p4,@p1,10,'已支付')", T, DateTime.Now, "PSTA0002" + R, "TAGK00005" + R, "ta_m" + R);
            var bll = new CustomerBLL();
            // The main account sees both orders of client TAGK00005, while the sub-account sees
            // only the one whose AddName is its own.
            Assert.Equal(2, Rows(Call(bll.Get_WareHouseOrderTicket_List(U, P, "ta_m" + R))).Count);
            Assert.Equal("XSTA0002" + R, (string)Rows(Call(bll.Get_WareHouseOrderTicket_List(U, P, "ta_s" + R))).Single()["TicketCode"]);
            // The paged query filters by today's date range and 未处理, and it returns the
            // sub-account's single order.
            string query = "{'UserID':'ta_s" + R + "','BeginDate':'" + DateTime.Today.ToString("yyyy-MM-dd") + "','EndDate':'" + DateTime.Today.ToString("yyyy-MM-dd") + "','HandState':'未处理','PageRow':0,'PageSize':10}";
            Assert.Single(Rows(Call(bll.Get_WareHouseOrderTicket_List_New(U, P, query))));
            Assert.Equal(2, Rows(Call(bll.Get_WareHouseOrderTicketDetail_ByTicketCode(U, P, "XSTA0002" + R))).Count);
            // Delivery tickets follow the same main/sub rule through OrderAcount.
            Assert.Equal(2, Rows(Call(bll.Get_WarehouseOutTicket_List(U, P, "ta_m" + R))).Count);
            Assert.Equal("PSTA0001" + R, (string)Rows(Call(bll.Get_WarehouseOutTicket_List(U, P, "ta_s" + R))).Single()["TicketCode"]);
            // Only PSTA0001 lacks PayState 已支付, so it alone is listed as unpaid for the client.
            Assert.Equal("PSTA0001" + R, (string)Rows(Call(bll.Get_ClientNotPay_List(U, P, "ta_m" + R))).Single()["TicketCode"]);
            // An account with no ClientAccountInfo row gets this message instead of an empty list.
            Assert.Equal("账号未查询到商家信息", (string)Call(bll.Get_WareHouseOrderTicket_List(U, P, "ta_nobody" + R))["msg"]);
        }

        [Fact]
        public void PushRecipients_ListTheClientsMainAccountFirst()
        {
            Account("TAP2" + R, "TAKP" + R, "子", openid: "oTAP2");
            Account("TAP1" + R, "TAKP" + R, "主", openid: "oTAP1");
            var rows = Rows(Call(new CustomerBLL().GetWxOpneidByClientNoToPushMsg(U, P, "TAKP" + R)));
            // TAP2 is inserted first, yet the main account's openid comes back first.
            Assert.Equal(new[] { "oTAP1", "oTAP2" }, rows.Select(x => (string)x["Openid"]));
        }

        [Fact]
        public void OrderLookup_ReadingAnExpiredUnpaidOrderVoidsIt()
        {
            Order("XSTA0003" + R, "TAGK00002" + R, "ta_m" + R, DateTime.Now.AddMinutes(-1));
            // The order expired a minute ago and is still 待支付, so merely reading it returns 已作废
            // and also writes that state to the table.
            var row = Rows(Call(new CustomerBLL().Get_WareHouseOrderTicket_ByTicketCode(U, P, "XSTA0003" + R))).Single();
            Assert.Equal("已作废", (string)row["State"]);
            Assert.Equal("已作废", One("select State from WareHouseOrderTicket where TicketCode=@p0", "XSTA0003" + R));
        }

        [Fact]
        public void ModifyOrder_RewritesLinesAndTotals_AndACancelledOrderCannotChange()
        {
            Sql("insert into GoodsCategory(CustomerCode,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName) values(@p0,'TAC1','TA叶菜','TAP1','TA蔬菜')", T);
            Order("XSTA0010" + R, "TAGK00002" + R, "ta_m" + R);
            Sql("insert into WareHouseOrderTicketDetail(TicketCode,GoodsCode,GoodsName,Quantity) values(@p0,'TAG9','TA旧货',1)", "XSTA0010" + R);
            var bll = new CustomerBLL();
            // Replaces the seeded TAG9 line, so exactly two detail rows remain, each joined to the
            // parent name of category TAC1.
            Assert.Equal("ok", (string)Call(bll.Post_UploadOrder_OrderUpdate(U, P, "XSTA0010" + R, "改", "ta_m" + R, TwoGoods, "1"))["isok"]);
            Assert.Equal("TA蔬菜,TA蔬菜", string.Join(",", Rows(Call(bll.Get_WareHouseOrderTicketDetail_ByTicketCode(U, P, "XSTA0010" + R))).Select(x => (string)x["ParentCagegoryName"])));
            // Both totals are recomputed from the two new lines rather than kept from the seeded
            // order's 10.
            Assert.Equal(22m, One("select TotalSaleAmount from WareHouseOrderTicket where TicketCode=@p0", "XSTA0010" + R).ToDecimal());
            Assert.Equal(21m, One("select TotalMoney from WareHouseOrderTicket where TicketCode=@p0", "XSTA0010" + R).ToDecimal());
            Assert.Equal("ok", (string)Call(bll.Post_WareHouseOrderTicket_UpdateState(U, P, "XSTA0010" + R, "已作废"))["isok"]);
            // Once the order is voided, a further edit and a second void are both refused with
            // 单据状态已变更.
            Assert.Equal("单据状态已变更", (string)Call(bll.Post_UploadOrder_OrderUpdate(U, P, "XSTA0010" + R, "改", "ta_m" + R, TwoGoods, "1"))["msg"]);
            Assert.Equal("单据状态已变更", (string)Call(bll.Post_WareHouseOrderTicket_UpdateState(U, P, "XSTA0010" + R, "已作废"))["msg"]);
        }

        [Fact]
        public void BatchUpdateOrderState_VoidsOnlyExpiredUnpaidOrders()
        {
            Order("XSTA0020" + R, "TAGK00002" + R, "ta_m" + R, DateTime.Now.AddMinutes(-1));
            Order("XSTA0021" + R, "TAGK00002" + R, "ta_m" + R, DateTime.Now.AddMinutes(30));
            Order("XSTA0022" + R, "TAGK00002" + R, "ta_m" + R, DateTime.Now.AddMinutes(-1), "已支付");
            var bll = new CustomerBLL();
            // Only XSTA0020 is both past its expiry and unpaid. XSTA0021 has 30 minutes left and
            // XSTA0022 has PayState 已支付, so each of them gives 成功【0】条.
            Assert.Equal("成功【1】条", (string)Call(bll.Post_BatchUpdateOrderState(U, P, "XSTA0020" + R))["result"]);
            Assert.Equal("成功【0】条", (string)Call(bll.Post_BatchUpdateOrderState(U, P, "XSTA0021" + R))["result"]);
            Assert.Equal("成功【0】条", (string)Call(bll.Post_BatchUpdateOrderState(U, P, "XSTA0022" + R))["result"]);
            Assert.Equal("已作废", One("select State from WareHouseOrderTicket where TicketCode=@p0", "XSTA0020" + R));
        }

        [Fact]
        public void RedisExpiry_OfAnOrdersKeyVoidsTheExpiredOrder()
        {
            Order("XSTA0030" + R, "TAGK00002" + R, "ta_m" + R, DateTime.Now.AddMinutes(-1));
            var bll = new CustomerBLL();
            RdisClass.RedisData._conn = null; // as in a fresh process: the first RedisRemove subscribes to expired keys
            // Called with a key that does not exist, only to set up the subscription.
            bll.RedisRemove("none", T);
            // Stores the order code as a key under T with a lifetime of 1. Its expiry is what
            // voids the order, and WaitFor allows about ten seconds for that to show.
            RedisBLL.SetValue(T, "XSTA0030" + R, "XSTA0030" + R, 1);
            Assert.True(WaitFor(() => One("select State from WareHouseOrderTicket where TicketCode=@p0", "XSTA0030" + R) == "已作废"));
        }

        /// <summary>
        /// Seeds a client with one store in the given area and a default account (IsDefault 是) that
        /// is also the client's main account. areaOpen goes to AreaInf.IsEnable as 是 or 否.
        /// </summary>
        static void Shop(string clientNo, string store, string account, string area, string areaOpen)
        {
            Sql("insert into AreaInf(CustomerCode,Area,IsEnable) values(@p0,@p1,@p2)", T, area, areaOpen);
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,ResponsiblePersonName) values(@p0,@p1,'TA甲店',@p2,'TA张三')", T, clientNo, area);
            Sql("insert into ClientStore(CustomerCode,StoreNo,ClientNo,Area,StoreName,IsEnable) values(@p0,@p1,@p2,@p3,'TA门店','是')", T, store, clientNo, area);
            Sql("insert into ClientStoreAccountNo(CustomerCode,StoreNo,AccountNo,IsDefault) values(@p0,@p1,@p2,'是')", T, store, account);
            Account(account, clientNo, "主");
        }

        [Fact]
        public void UploadOrder_SavesTheOrder_ClearsTheCart_AndAddsFavourites()
        {
            Shop("TAGK00003" + R, "TAMD0001" + R, "ta_o" + R, "TA东区", "是");
            Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,SaleNewPrice,ProportionValue,IsEnable,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,DictCode,DictContent)
values(@p0,'TAG1','TA白菜',4,1,'是','TAC1','TA叶菜','TAP1','TA蔬菜','S1','斤'),(@p0,'TAG2','TA菠菜',4,1,'是','TAC1','TA叶菜','TAP1','TA蔬菜','S2','斤')", T);
            Sql("insert into GoodsCategory(CustomerCode,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName) values(@p0,'TAC1','TA叶菜','TAP1','TA蔬菜')", T);
            // This balance price of 3 for TAG1 becomes the Buyprice of its order line.
            Sql("insert into GoodsBuyBalancePriceInf(CustomerCode,GoodsCode,BalancePrice,PriceTime) values(@p0,'TAG1',3,@p1)", T, DateTime.Now);
            // Sets StandardValue 0.5 for orders of 0 to 100 pieces.
            Sql("insert into ServiceStandardInf(CustomerCode,BeginNumber,EndNumber,StandardValue) values(@p0,0,100,0.5)", T);
            Sql("insert into ClientPurchaseCarTable(CustomerCode,userid,GoodsCode,SpecificationID,BuyNumber) values(@p0,@p1,'TAG1','S1',2),(@p0,@p1,'TAG2','S2',3)", T, "ta_o" + R);
            Sql("insert into Tb_MobileMenu(MenuName) values('货到付款')");
            // max(ID) picks a single menu row even when earlier runs have inserted the same name.
            Sql("insert into Tb_MobileUserMenu(CustomerCode,UserID,MenuID) select @p0,@p1,max(ID) from Tb_MobileMenu where MenuName='货到付款'", T, "ta_o" + R);

            var r = Call(new CustomerBLL().Post_UploadOrder(U, P, "TAGK00003" + R, "TA路1号", "TAMD0001" + R, "备注", "ta_o" + R, TwoGoods, "0"));
            Assert.Equal("ok", (string)r["isok"]);
            Assert.Equal(17.5m, ((string)r["msg"]).ToDecimal()); // 2*4+3*4 less a fee of 0.5 for each of 5 pieces
            // The result is 下单成功 followed by the new ticket code, so removing that text leaves the
            // code.
            string code = ((string)r["result"]).Replace("下单成功", "");
            // The responsible person is copied from ClientInfo into the order.
            Assert.Equal("TA张三", One("select ResponsiblePersonName from WareHouseOrderTicket where TicketCode=@p0", code));
            Assert.Equal("", One("select PayIsFinish from WareHouseOrderTicket where TicketCode=@p0", code));
            Assert.Equal(3m, One("select Buyprice from WareHouseOrderTicketDetail where TicketCode=@p0 and GoodsCode='TAG1'", code).ToDecimal());
            // The favourites may be written after the call returns, so they are polled until both
            // goods appear with AddType 购买.
            Assert.True(WaitFor(() => One("select count(*) from ClientCommonGoods where AccountNo=@p0 and AddType='购买'", "ta_o" + R) == "2"));
            Assert.Equal("0", One("select count(*) from ClientPurchaseCarTable where userid=@p0", "ta_o" + R));
            // Empty first two filters list all of the account's common goods; the codes are sorted
            // because their order is not asserted.
            var favourites = Rows(Call(new CustomerBLL().Get_GoodsDetail_List_Common(U, P, "", "", "ta_o" + R)));
            Assert.Equal(new[] { "TAG1", "TAG2" }, favourites.Select(x => (string)x["GoodsCode"]).OrderBy(x => x));
        }

        [Fact]
        public void UploadOrder_RefusesNoGoods_AnUnknownStore_AndAClosedArea()
        {
            Shop("TAGK00004" + R, "TAMD0002" + R, "ta_c" + R, "TA西区", "否");
            var bll = new CustomerBLL();
            // An empty array gets its own message even though the store's area is closed, so this
            // check comes before the area check.
            Assert.Equal("提交数据为空", (string)Call(bll.Post_UploadOrder(U, P, "TAGK00004" + R, "a", "TAMD0002" + R, "", "ta_c" + R, "[]", "0"))["msg"]);
            // An unknown store number gets only the general 下单失败.
            Assert.Equal("下单失败", (string)Call(bll.Post_UploadOrder(U, P, "TAGK00004" + R, "a", "TAMD9999" + R, "", "ta_c" + R, TwoGoods, "0"))["msg"]);
            // The real store is in TA西区, whose AreaInf row has IsEnable 否.
            Assert.StartsWith("当前用户门店所在区域【TA西区】暂不能进行下单", (string)Call(bll.Post_UploadOrder(U, P, "TAGK00004" + R, "a", "TAMD0002" + R, "", "ta_c" + R, TwoGoods, "0"))["msg"]);
            // None of the three refusals left an order row for the client.
            Assert.Equal("0", One("select count(*) from WareHouseOrderTicket where ClientNo=@p0", "TAGK00004" + R));
        }
    }
}
