/*
 * Exercises CustomerBLL and WxHelpBLL entry methods against a database that each test seeds with
 * raw SQL through the statically imported Db helpers. Each call passes the interface account and
 * password first, and Call turns the reply into JSON whose isok, msg and result fields are
 * asserted. The tables are then queried again to prove what the call wrote. The static constructor
 * seeds the tenant and its WeChat settings once, and tests keep their rows apart by using their
 * own client and ticket codes. Only the QR code test needs Web() called first, so that returned
 * file URLs have a request host to build on.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using BLL;
using MySqlDAL;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Db;

namespace Tests
{
    /// <summary>Customer side, part C (CustomerBLL.StockAndPickUp, .BalanceAndStores, .StoresAndHomePage, .PhoneGoodsList, WxHelpBLL) through their entry methods, tenant TC, interface account userC.</summary>
    public class CustomerCTests
    {
        const string U = "TC", P = "<interface-password>", T = "TC";

        /// <summary>
        /// Runs once, before the first test of the class. The settings row supplies the WeChat app
        /// ID gzhC that the JS-SDK signature test expects back as appId, and the domain c.test used
        /// in the signed URL.
        /// </summary>
        static CustomerCTests()
        {
            Sql("insert into Customer(CustomerCode) values(@p0)", T);
            Sql("insert into CompanyWxSettingTable(CustomerCode,DomainName,XcxAppID,XcxSecret,WxAppID,WxSecret,PayHfMchID) values(@p0,'c.test','wxC','secC','gzhC','gsecC','HFC01')", T);
        }

        static void Web() => HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/x", ""), new HttpResponse(TextWriter.Null));

        [Fact]
        public void DepositAndPickUp_MovesStockIntoADeliveryOrder()
        {
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,Address,ResponsiblePersonName) values(@p0,'CK01','C存货店','C东区','C路1号','C张')", T);
            var bll = new CustomerBLL();
            string order = "{\"ClientNo\":\"CK01\",\"ClientName\":\"C存货店\",\"OrderType\":\"XS\",\"OpUserID\":\"userC\",\"OpUserName\":\"C李\",\"TotalServiceCharge\":1,\"Note\":\"n\"}";
            // Deposits two goods. The line amounts are 5×2 + 3×4 = 22, and the asserted ticket
            // total of 21 is one less, matching TotalServiceCharge 1 in the order JSON.
            var dep = Call(bll.Post_ClientStockGoods_Insert(U, P, order,
                "[{\"GoodsCode\":\"CG1\",\"GoodsName\":\"C白菜\",\"CagegoryID\":\"CC1\",\"CategoryName\":\"C叶菜\",\"DictCode\":\"1\",\"DictContent\":\"斤\",\"BuyNumber\":5,\"SalePrice\":2},"
                + "{\"GoodsCode\":\"CG2\",\"GoodsName\":\"C土豆\",\"CagegoryID\":\"CC2\",\"CategoryName\":\"C根茎\",\"DictCode\":\"1\",\"DictContent\":\"斤\",\"BuyNumber\":3,\"SalePrice\":4}]"));
            Assert.Equal("ok", (string)dep["isok"]);
            string ch = (string)dep["result"];
            Assert.Equal("21", One("select CONVERT(int,TotalMoney) from ClientAccountStockTicket where SysTicketCode=@p0", ch));
            // The inventory view IDs are the keys that pick-up requests refer to.
            string id1 = One("select ID from ClientAccountInventoryView where GoodsCode='CG1' and ClientNo='CK01'");
            string id2 = One("select ID from ClientAccountInventoryView where GoodsCode='CG2' and ClientNo='CK01'");

            // Picks 2 of the 5 CG1 and all 3 CG2, which should leave inventories of 3 and 0.
            var pick = Call(bll.Post_ClientPickUpGoods_Insert(U, P, order, "[{\"ID\":" + id1 + ",\"PickNumber\":2},{\"ID\":" + id2 + ",\"PickNumber\":3}]"));
            Assert.Equal("ok", (string)pick["isok"]);
            string qh = (string)pick["result"];
            // The pick-up becomes a single warehouse order of type 存货取货 in the client's area, with
            // one detail row per picked good. It is found through ConvertTicketCode equal to the
            // pick-up code.
            Assert.Equal("存货取货|C东区|2", One("select t.TicketType+'|'+t.ClientArea+'|'+CONVERT(nvarchar(10),count(*)) from WareHouseOrderTicket as t inner join WareHouseOrderTicketDetail as d on t.TicketCode=d.TicketCode where t.ConvertTicketCode=@p0 group by t.TicketType,t.ClientArea", qh));
            Assert.Equal("3", One("select CONVERT(int,Inventory) from ClientAccountInventoryView where ID=@p0", id1));
            Assert.Equal("0", One("select CONVERT(int,Inventory) from ClientAccountInventoryView where ID=@p0", id2));
            // CG2 is missing from the stock list because its inventory dropped to zero.
            Assert.Equal(new[] { "CG1" }, Rows(Call(bll.Get_ClientStockGoodsList(U, P, "{\"ClientNo\":\"CK01\"}"))).Select(x => (string)x["GoodsCode"]));
            Assert.Contains(qh, Rows(Call(bll.Get_ClientStockOrderList(U, P, "QH", "CK01", "0", "10"))).Select(x => (string)x["SysTicketCode"]));
            // An unknown client yields msg 无数据 instead of an empty row set.
            Assert.Equal("无数据", (string)Call(bll.Get_ClientStockOrderList(U, P, "QH", "CK02", "0", "10"))["msg"]);
            // Voiding the pick-up has two effects, checked on the next line. CG1 goes back from 3
            // to 5, and the linked warehouse order is also marked 已作废.
            Assert.Equal("ok", (string)Call(bll.Post_ClientStockGoodsList_StateUpdate(U, P, "{\"TicketState\":\"已作废\",\"SysTicketCode\":\"" + qh + "\",\"InOrOut\":\"QH\",\"OpUserID\":\"userC\"}"))["isok"]);
            Assert.Equal("5|已作废", One("select CONVERT(int,Inventory) from ClientAccountInventoryView where ID=@p0", id1) + "|" + One("select State from WareHouseOrderTicket where ConvertTicketCode=@p0", qh));

            // Asking for 6 when only 5 are in stock fails with 库存不满足.
            var tooMany = Call(bll.Post_ClientPickUpGoods_Insert(U, P, order, "[{\"ID\":" + id1 + ",\"PickNumber\":6}]"));
            Assert.Equal("fail", (string)tooMany["isok"]);
            Assert.Contains("库存不满足", (string)tooMany["msg"]);
            // One line with PickNumber 0 rejects the whole request. The next assertion shows the
            // valid pick of 2 in the same request was not applied either.
            Assert.Contains("必须大于0", (string)Call(bll.Post_ClientPickUpGoods_Insert(U, P, order, "[{\"ID\":" + id1 + ",\"PickNumber\":2},{\"ID\":" + id2 + ",\"PickNumber\":0}]"))["msg"]);
            Assert.Equal("5", One("select CONVERT(int,Inventory) from ClientAccountInventoryView where ID=@p0", id1));
            // An empty goods array is refused before any ticket is written.
            Assert.Equal("提交数据为空", (string)Call(bll.Post_ClientStockGoods_Insert(U, P, order, "[]"))["msg"]);
        }

        [Fact]
        public void Balance_StatementTotalsCouponsAndRevoke()
        {
            // Four capital rows: +100 in October, −30 in November deducted by ticket XSCB1, +50 in
            // November, and +999 in November marked Isenable 否.
            Sql(@"insert into ClientCapitalDetail(CustomerCode,ClientNo,InoutType,Accounttype,Money,Recdate,PayTickeCode,Isenable) values
(@p0,'CB01','收入','充值',100,'2026-10-05','', '是'),(@p0,'CB01','支出','订单抵扣',30,'2026-11-02','XSCB1','是'),(@p0,'CB01','收入','充值',50,'2026-11-20','','是'),(@p0,'CB01','收入','充值',999,'2026-11-21','','否')", T);
            var bll = new CustomerBLL();
            var months = Rows(Call(bll.GetClientCapitalDetail(U, P, "CB01", "2026-12-31")));
            // Months come back newest first, and only months with records appear.
            Assert.Equal(new[] { "2026-11", "2026-10" }, months.Select(x => (string)x["Month"]));
            // November shows 50 in and 30 out with two details. The disabled 999 row is neither
            // counted nor listed.
            Assert.Equal("50.00|30.00|2", (string)months[0]["PayIn"] + "|" + (string)months[0]["PayOut"] + "|" + months[0]["DetailList"].Count());
            // Balance is 100 − 30 + 50 = 120. The disabled row is again ignored.
            Assert.Equal("120.00", (string)Call(bll.GetClientCapitalTotalMoney(U, P, "CB01", ""))["result"]);
            // Passing XSCB1 adds back the 30 that ticket deducted, giving 150, so the ticket's own
            // deduction is treated as available.
            Assert.Equal("150.00", (string)Call(bll.GetClientCapitalTotalMoney(U, P, "CB01", "XSCB1"))["result"]);

            // Coupon kinds: 5 off from 50, and 30 off from 200.
            Sql("insert into CouponAnnounce(CustomerCode,CouponName,CouponNumerica,EnoughDiscount) values(@p0,'C满50减5',5,50),(@p0,'C满200减30',30,200)", T);
            string small = One("select ID from CouponAnnounce where CouponName='C满50减5'"), big = One("select ID from CouponAnnounce where CouponName='C满200减30'");
            // Receipts: a valid small coupon, a valid big coupon, a small coupon expired in 2020,
            // and a small coupon already used by XSCB1.
            Sql(@"insert into CouponReceiveUseInf(CustomerCode,ClientNo,CouponID,CouponName,CouponState,DeadLine,UseTicketCode) values
(@p0,'CB01',@p1,'C满50减5','有效','2099-01-01',null),(@p0,'CB01',@p2,'C满200减30','有效','2099-01-01',null),(@p0,'CB01',@p1,'C满50减5','有效','2020-01-01',null),(@p0,'CB01',@p1,'C满50减5','已使用','2099-01-01','XSCB1')", T, small, big);
            // For an amount of 80, only the valid small coupon qualifies. The big one needs 200,
            // the expired one is out, and the used one belongs to another ticket.
            Assert.Single(Rows(Call(bll.GetCouponReceiveUseList(U, P, "CB01", 80m, ""))));
            // With XSCB1 given, the coupon that ticket used is offered again, making 2.
            Assert.Equal(2, Rows(Call(bll.GetCouponReceiveUseList(U, P, "CB01", 80m, "XSCB1"))).Count);

            // The order's 80 discount amount is split into 45 still due, 30 paid from balance and
            // 5 from a coupon, since 45 + 30 + 5 = 80.
            Sql("insert into WareHouseOrderTicket(CustomerCode,TicketCode,ClientNo,State,TotalDiscountAmount,TotalServiceCharge,TotalMoney,BalanceOffsetMoney,DeductionVolumeMoney) values(@p0,'XSCB1','CB01','未处理',80,0,45,30,5)", T);
            // Revoking as 商家 rolls back all three parts, and msg reports each one.
            var revoke = Call(bll.Post_CouponTikcketUseRevoke(U, P, "商家", U, "XSCB1"));
            Assert.Equal("【订单修改成功】【余额修改成功】【折扣卷修改成功】", (string)revoke["msg"]);
            // After revoking, the order total is back to 80 and the client balance is back to 150.
            Assert.Equal("80|150.00", One("select CONVERT(int,TotalMoney) from WareHouseOrderTicket where TicketCode='XSCB1'") + "|" + (string)Call(bll.GetClientCapitalTotalMoney(U, P, "CB01", ""))["result"]);
            // At an amount of 300, three coupons qualify: both unexpired originals and the
            // released one. The expired coupon is still excluded.
            Assert.Equal(3, Rows(Call(bll.GetCouponReceiveUseList(U, P, "CB01", 300m, ""))).Count);
            // Once the order is marked paid, a second revoke changes nothing and says so.
            Sql("update WareHouseOrderTicket set PayState='已支付',BalanceOffsetMoney=30 where TicketCode='XSCB1'");
            Assert.Equal("未进行任何撤回", (string)Call(bll.Post_CouponTikcketUseRevoke(U, P, "商家", U, "XSCB1"))["msg"]);
        }

        [Fact]
        public void Stores_CreateAuditAddSubAccountsAndManageThem()
        {
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea) values(@p0,'CS01','C门店商家','C东区')", T);
            // cs_boss is the master account (主) of client CS01, and it owns the store created
            // below.
            Sql("insert into ClientAccountInfo(AccountNo,CustomerCode,ClientNo,MajorSub,IsLocked,AccountName) values('cs_boss',@p0,'CS01','主','启用','老板')", T);
            var bll = new CustomerBLL();
            // StoreNo is left empty, and the later steps find the new store as CS01S001. It starts
            // unaudited.
            Assert.Equal("添加门店成功，请等待审核", (string)Call(bll.Post_ClientStoreInsert(U, P, "{\"ClientNo\":\"\",\"StoreNo\":\"\",\"StoreName\":\"C一店\",\"Address\":\"a\",\"ClientArea\":\"C东区\",\"TelNo\":\"1\",\"StoreUser\":\"u\"}", "cs_boss"))["msg"]);
            // Sub-accounts cannot be created while the store's audit is pending.
            Assert.Equal("当前门店未通过审核，不能创建新的账号", (string)Call(bll.Post_ClientStoreAccountInsert(U, P, "cs_sub1", "店员1", "pw", "CS01S001", "cs_boss"))["msg"]);
            // Approves the store and sets AccountNumner to 1, which acts as the sub-account cap
            // checked next.
            Sql("update ClientStore set AuditorState='已通过',AccountNumner=1 where StoreNo='CS01S001' and CustomerCode=@p0", T);

            Assert.Equal("创建账号成功", (string)Call(bll.Post_ClientStoreAccountInsert(U, P, "cs_sub1", "店员1", "pw", "CS01S001", "cs_boss"))["msg"]);
            // The second sub-account exceeds the cap of 1, and the message names the limit.
            Assert.Contains("已达上限【1】", (string)Call(bll.Post_ClientStoreAccountInsert(U, P, "cs_sub2", "店员2", "pw", "CS01S001", "cs_boss"))["msg"]);
            // The store list for the master account includes the owning client's name.
            var stores = Rows(Call(bll.Get_ClientStoreList(U, P, "账号", "否", "cs_boss")));
            Assert.Equal("C一店|C门店商家", (string)stores.Single()["StoreName"] + "|" + (string)stores.Single()["ClientName"]);

            // Binding WeChat is simulated by writing Openid and UnionID straight into the row.
            Sql("update ClientAccountInfo set Openid='oC1',UnionID='uC1' where AccountNo='cs_sub1'");
            Assert.Equal("已绑定", (string)Rows(Call(bll.Get_ClientStoreAccountNoList(U, P, "cs_boss", "CS01S001"))).Single()["IsBindWx"]);
            Assert.Equal("该账号微信解绑成功", (string)Call(bll.Post_ClientStoreAccountNoUpdate(U, P, "cs_boss", "cs_sub1", "微信解绑", "", ""))["msg"]);
            Assert.Equal("该账号锁定成功", (string)Call(bll.Post_ClientStoreAccountNoUpdate(U, P, "cs_boss", "cs_sub1", "账号锁定", "", ""))["msg"]);
            var acc = Rows(Call(bll.Get_ClientStoreAccountNoList(U, P, "cs_boss", "CS01S001"))).Single();
            Assert.Equal("未绑定|锁定", (string)acc["IsBindWx"] + "|" + (string)acc["IsLocked"]);
            // A sub-account trying to lock its master is refused.
            Assert.Equal("当前账号无权限操作", (string)Call(bll.Post_ClientStoreAccountNoUpdate(U, P, "cs_sub1", "cs_boss", "账号锁定", "", ""))["msg"]);
        }

        [Fact]
        public void Home_ModulesAndTheirGoodsByConfigurationType()
        {
            Sql("insert into AreaInf(CustomerCode,Area,IsEnable) values(@p0,'C南区','是')", T);
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea) values(@p0,'CH01','C首页店','C南区')", T);
            Sql("insert into ClientAccountInfo(AccountNo,CustomerCode,ClientNo,MajorSub,IsLocked,AccountName) values('ch_acc',@p0,'CH01','主','启用','首页店')", T);
            // Three goods: tomato and eggplant share category CHC1, and banana is in CHC2.
            Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,SaleNewPrice,ProportionValue,IsEnable,ParentCagegoryID,ParentCagegoryName,CagegoryID,CategoryName,DictCode,DictContent,keyWord)
values(@p0,'CH1','C西红柿',3,1,'是','CP1','C蔬菜','CHC1','C茄果','1','斤','xhs'),(@p0,'CH2','C茄子',2,1,'是','CP1','C蔬菜','CHC1','C茄果','1','斤',''),(@p0,'CH3','C香蕉',5,1,'是','CP2','C水果','CHC2','C蕉','1','斤','')", T);
            // Builds the home layout chain: layout type 通用 leads to module CM1, then assembly CA1,
            // then control CT1 of type 自定义, which holds goods CH1 and CH3.
            Sql("insert into PhoneHomeLayoutType(CustomerCode,LayoutType) values(@p0,'通用')", T);
            Sql("insert into PhoneHomeLayoutTypePar(CustomerCode,LayoutType,LayoutParameter,ModuleNo) values(@p0,'通用','通用','CM1')", T);
            Sql("insert into PhoneHomeLayoutAssembly(CustomerCode,ModuleNo,AssemblyNo,AssemblyName,AssemblyType,IsShowName,[Rows],[Columns],Sort) values(@p0,'CM1','CA1','C推荐','货物[列表]','是',1,2,1)", T);
            Sql("insert into PhoneHomeAssemblyDetail(CustomerCode,AssemblyNo,ControlID,ControlName,ConSystemType,ConValueID,GoodsNum,Sort) values(@p0,'CA1','CT1','C精选','自定义','',5,1)", T);
            Sql("insert into PhoneHomeControlGoods(CustomerCode,ControlID,GoodsCode,Sort) values(@p0,'CT1','CH1',1),(@p0,'CT1','CH3',2)", T);
            var bll = new CustomerBLL();

            // With no module number given, the module is resolved through the layout and its
            // number comes back in msg.
            var home = Call(bll.Get_PhomeModuleJson(U, P, "ch_acc", ""));
            Assert.Equal("CM1", (string)home["msg"]);
            var option = Rows(home).Single()["OptionList"].Single();
            Assert.Equal("CT1|C精选", (string)option["ConValueID"] + "|" + (string)option["ControlName"]);
            // Names are sorted ordinally, so the check does not depend on the order the goods are
            // returned in.
            Assert.Equal(new[] { "C西红柿", "C香蕉" }, option["GoodsList"].Select(x => (string)x["GoodsName"]).OrderBy(x => x, StringComparer.Ordinal));
            Sql("insert into PhoneHomeLayoutAssembly(CustomerCode,ModuleNo,AssemblyNo,AssemblyName,AssemblyType,IsShowName,[Rows],[Columns],Sort) values(@p0,'CM2','CA2','C搜','Tab列表','是',1,2,1)", T);
            // The 搜索 control uses ConValueID as a search term. Only 茄子 contains C茄, so it is the
            // single match on the next lines.
            Sql("insert into PhoneHomeAssemblyDetail(CustomerCode,AssemblyNo,ControlID,ControlName,ConSystemType,ConValueID,GoodsNum,Sort) values(@p0,'CA2','CT2','C搜茄','搜索','C茄',5,1)", T);
            var searchOption = Rows(Call(bll.Get_PhomeModuleJson(U, P, "ch_acc", "CM2"))).Single()["OptionList"].Single();
            Assert.Equal(new[] { "C茄子" }, searchOption["GoodsList"].Select(x => (string)x["GoodsName"]));

            // The result is a JSON string holding Item1, the matching categories, and Item2, the
            // matching goods.
            var search = JObject.Parse((string)Call(bll.Get_ModuleHomeGoodsGroup_List(U, P, "ch_acc", "搜索", "C茄"))["result"]);
            Assert.Equal("CHC1", (string)search["Item1"].Single()["CagegoryID"]);
            Assert.Equal(new[] { "C茄子" }, search["Item2"].Select(x => (string)x["GoodsName"]));
            // With page size 1, pages 0 and 1 each return one good, and together they cover both
            // goods of CT1.
            var pages = new[] { 0, 1 }.Select(i => (string)Rows(Call(bll.Get_ModuleHomeGoods_List(U, P, "ch_acc", "自定义", "CT1", i, 1, ""))).Single()["GoodsName"]);
            Assert.Equal(new[] { "C西红柿", "C香蕉" }, pages.OrderBy(x => x, StringComparer.Ordinal));
            // The last argument filters by category. CHC2 keeps only the banana, and an unknown
            // category yields 未查询到相关数据.
            Assert.Equal("C香蕉", (string)Rows(Call(bll.Get_ModuleHomeGoods_List(U, P, "ch_acc", "自定义", "CT1", 0, 5, "CHC2"))).Single()["GoodsName"]);
            Assert.Equal("未查询到相关数据", (string)Call(bll.Get_ModuleHomeGoods_List(U, P, "ch_acc", "自定义", "CT1", 0, 5, "CHC9"))["msg"]);
        }

        [Fact]
        public void WxIdentity_OpenidPhoneNumberAndJsSdkSignature()
        {
            var wx = new WxHelpBLL();
            // Exchanges a login code for a session whose openid starts with "o". Repeating the
            // same code must give the same openid.
            var session = JObject.Parse((string)Call(wx.GetWxOpenid(U, P, "code1"))["result"]);
            Assert.StartsWith("o", (string)session["openid"]);
            Assert.Equal(session["openid"], JObject.Parse((string)Call(wx.GetWxOpenid(U, P, "code1"))["result"])["openid"]);

            // The key comes from a seeded Random so runs repeat, and the IV is all zero bytes. The
            // default .NET AES is CBC with PKCS7 padding.
            byte[] key = new byte[16], iv = new byte[16];
            new Random(1).NextBytes(key);
            using (var aes = Aes.Create())
            {
                byte[] plain = Encoding.UTF8.GetBytes("{\"phoneNumber\":\"13800001111\"}");
                byte[] enc = aes.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);
                // Encrypts a JSON body and passes ciphertext, IV and key in Base64, as the
                // mini-program phone API does. The decrypted phoneNumber must come back.
                Assert.Equal("13800001111", (string)Call(wx.GetPhoneNumber(U, P, Convert.ToBase64String(enc), Convert.ToBase64String(iv), Convert.ToBase64String(key)))["result"]);
            }

            // The ticket is read from the settings row after the call, so the call must have
            // stored it there.
            var sign = JObject.Parse((string)Call(wx.GetWxH5SignToPay(U, P, "http://c.test/p"))["result"]);
            string ticket = One("select JSApiTicket from CompanyWxSettingTable where CustomerCode=@p0", T);
            // Recomputes the JS-SDK signature: SHA-1 over the sorted query string, as uppercase
            // hex with the dashes removed.
            string expected = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("jsapi_ticket=" + ticket + "&noncestr=" + sign["noncestr"] + "&timestamp=" + sign["timestamp"] + "&url=http://c.test/p"))).Replace("-", "");
            Assert.Equal("gzhC|" + expected, (string)sign["appId"] + "|" + (string)sign["signature"]);
            Assert.Equal("接口账号密码有错", (string)Call(wx.GetWxOpenid(U, "x", "code1"))["msg"]);
        }

        [Fact]
        public void Payment_PullsPayInfoThenBooksItOnceTheGatewaySaysPaid()
        {
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,TelNo) values(@p0,'CP01','C付款店','C东区','139')", T);
            Sql("insert into ClientAccountInfo(AccountNo,CustomerCode,ClientNo,MajorSub,IsLocked) values('cp_acc',@p0,'CP01','主','启用')", T);
            // An unpaid order of 60, while the client's balance (next line) is only 20.
            Sql("insert into WareHouseOrderTicket(CustomerCode,TicketCode,ClientNo,ClientName,State,TotalSaleAmount,TotalMoney,AddTime) values(@p0,'XSCP0001','CP01','C付款店','未处理',60,60,'2026-12-01')", T);
            Sql("insert into ClientCapitalDetail(CustomerCode,ClientNo,InoutType,Accounttype,Money,Recdate,Isenable) values(@p0,'CP01','收入','充值',20,'2026-11-01','是')", T);
            var wx = new WxHelpBLL();
            // Claiming 30 from a balance of 20 is refused.
            Assert.Equal("当前单据或余额账户发生了变化，支付失败", (string)Call(wx.GetWxPayInfo(U, P, "cp_acc", "oCP", "XSCP0001", "T_MINIAPP", "{\"OrderMoney\":60,\"PayMoney\":30,\"YeDkMoney\":30,\"ZkjDkMoney\":0,\"ZkjDkIDList\":\"\"}"))["msg"]);
            // A 20 coupon deduction with no coupon IDs is refused with the same message.
            Assert.Equal("当前单据或余额账户发生了变化，支付失败", (string)Call(wx.GetWxPayInfo(U, P, "cp_acc", "oCP", "XSCP0001", "T_MINIAPP", "{\"OrderMoney\":60,\"PayMoney\":40,\"YeDkMoney\":0,\"ZkjDkMoney\":20,\"ZkjDkIDList\":\"\"}"))["msg"]);

            // 40 paid plus 20 from balance equals the order's 60, so the request is accepted.
            var pay = Call(wx.GetWxPayInfo(U, P, "cp_acc", "oCP", "XSCP0001", "T_MINIAPP", "{\"OrderMoney\":60,\"PayMoney\":40,\"YeDkMoney\":20,\"ZkjDkMoney\":0,\"ZkjDkIDList\":\"\"}"));
            Assert.Equal("ok", (string)pay["isok"]);
            var info = JObject.Parse((string)pay["result"]);
            string lsh = (string)info["req_seq_id"], date = (string)info["req_date"];
            // The gateway amount is 40.00, and the 20 balance offset is already written to the
            // order before payment succeeds.
            Assert.Equal("40.00|20", (string)info["trans_amt"] + "|" + One("select CONVERT(int,BalanceOffsetMoney) from WareHouseOrderTicket where TicketCode='XSCP0001'"));

            // Before the gateway reports payment, the query only reports 单据未支付 and books nothing.
            Assert.Equal("单据未支付", (string)Call(wx.QueryOrder(U, P, "cp_acc", date, lsh, "XSCP0001"))["result"]);
            // MarkPaid makes the payment SDK report this serial as paid, and returns true when it
            // found it.
            Assert.True(BasePaySdk.NetUtils.MarkPaid(lsh));
            Assert.Equal("ok", (string)Call(wx.QueryOrder(U, P, "cp_acc", date, lsh, "XSCP0001"))["isok"]);
            Assert.Equal("已支付|已使用", One("select PayState from WareHouseOrderTicket where TicketCode='XSCP0001'") + "|" + One("select UseState from CompanyOnlinePayRecord where PayTransaction_id=@p0", lsh));
            // The fee totals show 40 received and 0 outstanding, with one detail row of 40.
            Assert.Equal("40|0|40", One("select CONVERT(nvarchar(10),CONVERT(int,TotalTrueMoney))+'|'+CONVERT(nvarchar(10),CONVERT(int,BalanceMoney)) from DeliverTicketCodeTotalFee where OrderTicket='XSCP0001'") + "|" + One("select CONVERT(int,TrueMoney) from DeliverTicketCodeDetailFee where OrderTicket='XSCP0001'"));
            // An order already processed cannot be paid again.
            Assert.Equal("当前单据已处理，不能支付", (string)Call(wx.GetWxPayInfo(U, P, "cp_acc", "oCP", "XSCP0001", "T_MINIAPP"))["msg"]);
            // A serial number never issued is rejected.
            Assert.Equal("当前支付流水号在系统中不存在", (string)Call(wx.QueryOrder(U, P, "cp_acc", date, "nope", "XSCP0001"))["msg"]);
        }

        [Fact]
        public void Payment_OfADeliveryNoteTakesAndBooksItsOutstandingBalance()
        {
            Sql("insert into WarehouseOutTicket(CustomerCode,TicketCode,ClientNo,ClientName) values(@p0,'PSCP0002','CP02','C配送店')", T);
            // The delivery note has 5 already received and 25 outstanding.
            Sql("insert into DeliverTicketCodeTotalFee(CustomerCode,TicketCode,ClientNo,TotalTrueMoney,BalanceMoney) values(@p0,'PSCP0002','CP02',5,25)", T);
            var wx = new WxHelpBLL();
            // No payment split is passed, and the amount taken is the note's outstanding 25.
            var info = JObject.Parse((string)Call(wx.GetWxPayInfo(U, P, "cp_acc2", "oCP2", "PSCP0002", "T_MINIAPP"))["result"]);
            Assert.Equal("25.00", (string)info["trans_amt"]);
            Assert.True(BasePaySdk.NetUtils.MarkPaid((string)info["req_seq_id"]));
            Assert.Equal("ok", (string)Call(wx.QueryOrder(U, P, "cp_acc2", (string)info["req_date"], (string)info["req_seq_id"], "PSCP0002"))["isok"]);
            // After booking, 5 + 25 = 30 have been received and 0 is outstanding, and the detail
            // row records 25.
            Assert.Equal("30|0|25", One("select CONVERT(nvarchar(10),CONVERT(int,TotalTrueMoney))+'|'+CONVERT(nvarchar(10),CONVERT(int,BalanceMoney)) from DeliverTicketCodeTotalFee where TicketCode='PSCP0002'") + "|" + One("select CONVERT(int,TrueMoney) from DeliverTicketCodeDetailFee where TicketCode='PSCP0002'"));
            // With nothing outstanding, the note is no longer offered for payment.
            Assert.Equal("未找到相关单据信息", (string)Call(wx.GetWxPayInfo(U, P, "cp_acc2", "oCP2", "PSCP0002", "T_MINIAPP"))["msg"]);
        }

        [Fact]
        public void Push_OrderNoticeIsFilledFromTheTemplateSentAndLogged()
        {
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ResponsiblePersonName) values(@p0,'CM01','C推送店','C王')", T);
            // The salesperson's TrueName is C王, the same as the client's ResponsiblePersonName,
            // and the salesperson has an openid.
            Sql("insert into SysUser(CustomerCode,UserName,TrueName,Openid) values(@p0,'cm_sales','C王','oSales')", T);
            Sql("insert into ClientAccountInfo(AccountNo,CustomerCode,ClientNo,ClientName,MajorSub,IsLocked,Openid) values('cm_acc',@p0,'CM01','C推送店','主','启用','oShop')", T);
            Sql("insert into WareHouseOrderTicket(CustomerCode,TicketCode,ClientNo) values(@p0,'XSCM0001','CM01')", T);
            Sql("insert into WareHouseOrderTicketDetail(TicketCode,GoodsName,Quantity) values('XSCM0001','C米',2),('XSCM0001','C面',3)");
            // The template text contains OrderNumber and OrderContent placeholders, and
            // MouldValueCn is the readable form that gets logged.
            Sql("insert into CompanyWxMsgPushMouldTable(CustomerCode,MouldName,MouldValue,MouldValueCn) values(@p0,'订单提交通知','{\"touser\":\"UserOpenIDONE\",\"template_id\":\"TPL1\",\"data\":\"OrderContent\"}','订单OrderNumber:OrderContent')", T);
            var wx = new WxHelpBLL();
            // The reply carries no isok value at all, which the test asserts as null.
            Assert.Null((string)Call(wx.SendMsgWx_AfterPurchaseGoods(U, P, "XSCM0001", "cm_acc", "商家", "下单"))["isok"]);
            var sent = new MySqlHelper().GetDataTable("select PushOpenid,PushResult,MouldValueCn from CompanyWxMsgPushResultTable where CustomerCode=@p0 order by ID", CommandType.Text, new[] { new SqlParameter("@p0", T) });
            // Two pushes are logged in ID order, first to the shop account and then to the
            // salesperson, and both succeed.
            Assert.Equal(new[] { "oShop|ok", "oSales|ok" }, sent.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1]));
            // OrderNumber becomes the ticket code. OrderContent lists the goods names and the
            // total quantity 2 + 3 = 5, shown as 5.00.
            Assert.Equal("订单XSCM0001:C米,C面,等5.00件货", (string)sent.Rows[0][2]);
        }

        [Fact]
        public void WxMedia_MiniProgramQrCodeIsMadeOnceAndCached()
        {
            Web();
            var wx = new WxHelpBLL();
            // Arguments are the user, the page JSON, and the folder CQR under the tenant's upload
            // directory.
            var first = Call(wx.GetQrCodeXcx_Common(U, P, "cq_user", "{\"path\":\"pages/a?x=1\"}", "CQR"));
            Assert.Equal("ok", (string)first["isok"]);
            string url = (string)first["result"];
            Assert.StartsWith("http://127.0.0.1/UploadFile/TC/CQR/cq_user", url);
            // Maps the URL path back to a file under the application base directory.
            string file = AppDomain.CurrentDomain.BaseDirectory + url.Substring("http://127.0.0.1".Length);
            // The file must begin with the PNG signature bytes.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(file).Take(4));
            // A repeated request returns the same URL, so the image is reused rather than made
            // again.
            Assert.Equal(url, (string)Call(wx.GetQrCodeXcx_Common(U, P, "cq_user", "{\"path\":\"pages/a?x=1\"}", "CQR"))["result"]);

            var pic = Call(wx.DownWxPicToLocal(U, P, "cq_user", "media1", "Pics", "p_"));
            // The saved name is the prefix plus the media ID, with a .png extension.
            Assert.Equal("http://127.0.0.1/UploadFile/TC/Pics/p_media1.png", (string)pic["result"]);
            // A folder containing .. segments is refused with 上传失败.
            Assert.Equal("上传失败", (string)Call(wx.DownWxPicToLocal(U, P, "cq_user", "media1", "../../x", "p_"))["msg"]);
        }
    }
}
