/*
 * Exercises the sales entry points of MysqlBLL for tenant TD against the database. Each test seeds
 * rows with Sql, calls MysqlBLL methods with the account and password, and reads the answer
 * through Call and Rows. The static constructor inserts the tenant's Customer row once, before any
 * test of the class. Because every test shares that tenant, their data keeps distinct D-prefixed
 * codes and names. Expectations cover tenant lookup, client paging, the goods catalogue, coupon
 * grants, new clients with accounts and stores, favourites, proxy orders and store audits.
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
    /// <summary>Sales side, part D (MysqlBLL.cs, .Clients, .SalesOrders) through MysqlBLL's entry methods, tenant TD, interface account userD.</summary>
    public class SalesDTests
    {
        /// <summary>
        /// U goes in as the interface account and T is written into seeded rows as the tenant code;
        /// both hold the same code, which Get_CompanyCode is expected to answer.
        /// </summary>
        const string U = "TD", P = "<interface-password>", T = "TD";

        /// <summary>
        /// Runs once for the class before its first test, so every test can rely on the TD Customer
        /// row.
        /// </summary>
        static SalesDTests()
        {
            Sql("insert into Customer(CustomerCode) values(@p0)", T);
        }

        [Fact]
        public void TenantConfig_AnswersTheTenantItsAreasAndChannels()
        {
            // One of the two areas has IsEnable 否, yet both are expected back from
            // Get_CustomerArea, so the area list is not filtered by that flag.
            Sql("insert into AreaInf(CustomerCode,Area,IsEnable) values(@p0,'D东区','是'),(@p0,'D西区','否')", T);
            // DP3 is disabled and must not appear; the two enabled channels are expected in the
            // order DP1, DP2.
            Sql("insert into ParentGoodsCategory(CustomerCode,ParentCagegoryID,ParentCagegoryName,IsEnable,FirstSort) values(@p0,'DP1','D餐饮','是',1),(@p0,'DP2','D商超','是',2),(@p0,'DP3','D停用','否',3)", T);
            var bll = new MysqlBLL();
            Assert.Equal("TD", (string)Call(bll.Get_CompanyCode(U, P, "u"))["result"]);
            var areas = Rows(Call(bll.Get_CustomerArea(U, P, "u"))).Select(x => (string)x["Area"]).ToList();
            Assert.Contains("D东区", areas);
            Assert.Contains("D西区", areas);
            // The third argument is a name search: 'D' matches both enabled channels, and the
            // later search '商超' narrows the list to DP2 alone.
            var channels = Rows(Call(bll.Get_Channel_list(U, P, "D", "u")));
            Assert.Equal(new[] { "D餐饮", "D商超" }, channels.Select(x => (string)x["ChannelName"]));
            Assert.Equal("DP2", (string)Rows(Call(bll.Get_Channel_list(U, P, "商超", "u")))[0]["ChannelID"]);
        }

        [Fact]
        public void ClientPages_AreCachedForEachPageSize()
        {
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,IsEnable) values(@p0,'DPG1','D甲','D页区','启用'),(@p0,'DPG2','D乙','D页区','启用')", T);
            var bll = new MysqlBLL();
            // Both D页区 clients fit on a page of size 2. Asking again with PageSize 1 must give one
            // row and TotalPage 2 (2 clients at 1 per page), so a result kept for one page size is
            // not reused for another.
            Assert.Equal(2, Rows(Call(bll.Get_ClientInfo_list_ByArea_Paged(U, P, "{'Area':'D页区','PageRow':0,'PageSize':2}"))).Count);
            var page = Call(bll.Get_ClientInfo_list_ByArea_Paged(U, P, "{'Area':'D页区','PageRow':0,'PageSize':1}"));
            Assert.Single(Rows(page));
            Assert.Equal(2, (int)page["TotalPage"]);
        }

        [Fact]
        public void WrongPasswordOrUnknownAccount_IsRefused()
        {
            var bll = new MysqlBLL();
            // A wrong password is checked by its refusal message, an unknown account only by isok
            // being fail.
            Assert.Equal("接口账号密码有错", (string)Call(bll.Get_CompanyCode(U, "x", "u"))["msg"]);
            Assert.Equal("fail", (string)Call(bll.Get_CustomerArea("nobodyD", P, "u"))["isok"]);
        }

        [Fact]
        public void Catalogue_ListsGoodsWithTheAreaPriceAndCategories()
        {
            Sql("insert into AreaInf(CustomerCode,Area,IsEnable) values(@p0,'D北区','是')", T);
            // DG1 and DG2 are enabled under DP9, DG3 sits under another parent and DG4 is
            // disabled, so only DG1 and DG2 are expected for the parent name D蔬菜.
            Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,SaleNewPrice,ProportionValue,IsEnable,ParentCagegoryID,ParentCagegoryName,CagegoryID,CategoryName,DictCode,DictContent,keyWord)
values(@p0,'DG1','D白菜',2.50,1,'是','DP9','D蔬菜','DC1','D叶菜','1','斤','baicai'),(@p0,'DG2','D菠菜',3.00,1,'是','DP9','D蔬菜','DC1','D叶菜','1','斤',''),
(@p0,'DG3','D苹果',5.00,1,'是','DP8','D水果','DC2','D果','1','斤',''),(@p0,'DG4','D旧菜',1.00,1,'否','DP9','D蔬菜','DC1','D叶菜','1','斤','')", T);
            // DG1 gets an area price of 2.20 in D北区, which the listing is expected to show instead
            // of its SaleNewPrice 2.50.
            Sql("insert into GoodsChangePriceInf(CustomerCode,GoodsCode,Area,UnitPrice) values(@p0,'DG1','D北区',2.20)", T);
            Sql("insert into GoodsCategory(CustomerCode,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,IsEnable,SecondSort) values(@p0,'DC1','D叶菜','DP9','D蔬菜','是',1)", T);
            Sql("insert into ThirdGoodsCategory(CustomerCode,ThirdCagegoryID,ThirdCategoryName,CagegoryID,IsEnable,ThirdSort) values(@p0,'DT1','D小白菜','DC1','是',1)", T);
            var bll = new MysqlBLL();
            var goods = Rows(Call(bll.Get_GoodsDetail_list(U, P, "D蔬菜", "u", "D北区", "")));
            Assert.Equal(new[] { "D白菜", "D菠菜" }, goods.Select(x => (string)x["GoodsName"]).OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal(2.2m, (decimal)goods.First(x => (string)x["GoodsCode"] == "DG1")["SalePrice"]);
            // SignID joins area, goods code, a 1 (DictCode and ProportionValue are both 1 here)
            // and the area price: D北区_DG1_1_2.2.
            Assert.Equal("D北区_DG1_1_2.2", (string)goods.First(x => (string)x["GoodsCode"] == "DG1")["SignID"]);
            // With an empty parent name, the keyword baicai finds DG1 only, the one row whose
            // keyWord holds it.
            Assert.Equal("DG1", (string)Rows(Call(bll.Get_GoodsDetail_list(U, P, "", "u", "D北区", "baicai"))).Single()["GoodsCode"]);
            Assert.Equal("D叶菜", (string)Rows(Call(bll.Get_GoodsCategory_list(U, P, "D蔬菜", "")))[0]["CategoryName"]);
            Assert.Equal("D小白菜", (string)Rows(Call(bll.Get_ThirdGoodsCategory_list(U, P, "DC1", "")))[0]["ThirdCategoryName"]);
            // A parent with no categories answers the msg 无数据 instead of an empty list.
            Assert.Equal("无数据", (string)Call(bll.Get_GoodsCategory_list(U, P, "D没有", ""))["msg"]);
        }

        [Fact]
        public void Coupons_AreGrantedUntilTheStockRunsOutAndCounted()
        {
            // CouponNum 1 leaves stock for a single grant, and the time range runs from 2020 to
            // 2099.
            Sql(@"insert into CouponAnnounce(CustomerCode,ActiveType,Isenable,CouponName,CouponType,EffectTimeType,BegDate,EndDate,DayNum,HourNum,MinuteNum,CouponNum)
values(@p0,'销售发放','是','D满减券','满金额减','时间段','2020-01-01','2099-01-01',0,0,0,1)", T);
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea) values(@p0,'DK1','D一号店','D南区'),(@p0,'DK2','D二号店','D南区')", T);
            var bll = new MysqlBLL();
            var coupon = Rows(Call(bll.Get_CouponAnnounce_List(U, P, "u"))).Single(x => (string)x["CouponName"] == "D满减券");
            string clients = "[{\"ClientNo\":\"DK1\",\"ClientName\":\"D一号店\"},{\"ClientNo\":\"DK2\",\"ClientName\":\"D二号店\"}]";
            // Two clients are sent, but only DK1, first in the array, receives the coupon, and the
            // result names it.
            var granted = Call(bll.Post_GrantCouponAnnounce(U, P, "u", "销售甲", (string)coupon["ID"], clients));
            Assert.Equal("DK1", (string)granted["result"]);
            var list = Call(bll.Get_CouponAnnounceGrant_List(U, P, "", "销售发放", DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Now.ToString("yyyy-MM-dd"), "D南区", "", 0, 10));
            // The summary message counts the day's grants in D南区: 0 used and 1 unused.
            Assert.Equal("已使用0/未使用1", (string)list["msg"]);
            Assert.Equal("DK1", (string)Rows(list).Single()["ClientNo"]);
            // Both clients sit in D南区, so filtering by D北区 with no dates finds no grant.
            Assert.Empty(Rows(Call(bll.Get_CouponAnnounceGrant_List(U, P, "", "", "", "", "D北区", "", 0, 10))));
        }

        [Fact]
        public void ClientMaster_NewClientGetsAccountStoreAndChannel_AndNamesAndPhonesStayUnique()
        {
            // The sales user xsD supplies TrueName 销售丁 as the new client's responsible person, and
            // the Customer row supplies the company name.
            Sql("insert into SysUser(CustomerCode,UserName,TrueName) values(@p0,'xsD','销售丁')", T);
            Sql("update Customer set CustomerName='丁公司' where CustomerCode=@p0", T);
            var bll = new MysqlBLL();
            string json = "{\"ClientName\":\"D新店\",\"ClientArea\":\"D东区\",\"Address\":\"D路1号\",\"TelPerson\":\"王五\",\"TelNo\":\"13800138111\",\"ChannelID\":\"DP1\",\"ChannelName\":\"D餐饮\",\"PayType\":\"货到付款\"}";
            // On success, msg carries the new ClientNo, which is expected to start with TDGK.
            var r = Call(bll.Post_ClientInfo_Insert(U, P, json, "xsD"));
            Assert.Equal("ok", (string)r["isok"]);
            string clientNo = (string)r["msg"];
            Assert.StartsWith("TDGK", clientNo);
            var client = Rows(Call(bll.Get_ClientInfo_Single(U, P, clientNo))).Single();
            Assert.Equal("销售丁", (string)client["ResponsiblePersonName"]);
            Assert.Equal("丁公司", (string)client["CustomerName"]);
            var account = Rows(Call(bll.GetAllAccountInClient(U, P, "xsD", clientNo))).Single();
            Assert.Equal("13800138111", (string)account["AccountNo"]);
            Assert.Equal("启用", (string)Call(bll.Get_ClientAccountNo_ByClientNo(U, P, "13800138111"))["result"]);
            var cdal = new CommonDAL();
            // The account number is the client's phone, and its initial password is the last six
            // digits: 13800138111 gives 138111.
            Assert.Equal("138111", cdal.CommonSingleTableSingleColums("ClientAccountInfo", "Password", new System.Collections.Hashtable { ["AccountNo"] = "13800138111" }));
            string storeNo = cdal.CommonSingleTableSingleColums("ClientStore", "StoreNo", new System.Collections.Hashtable { ["ClientNo"] = clientNo });
            // A client's first store is numbered ClientNo + S001, and that store is bound to the
            // same phone account.
            Assert.Equal(clientNo + "S001", storeNo);
            Assert.Equal("13800138111", cdal.CommonSingleTableSingleColums("ClientStoreAccountNo", "AccountNo", new System.Collections.Hashtable { ["StoreNo"] = storeNo }));
            // The ChannelID and ChannelName from the JSON are copied to ClientParentGoodsCategory.
            Assert.Equal("D餐饮", cdal.CommonSingleTableSingleColums("ClientParentGoodsCategory", "ParentCagegoryName", new System.Collections.Hashtable { ["ClientNo"] = clientNo }));

            // Posting the same JSON again is refused on the duplicate name. With a new name but
            // the same phone, the message names D新店, the client already holding that number.
            Assert.Equal("新建商家失败,商家名称已存在", (string)Call(bll.Post_ClientInfo_Insert(U, P, json, "xsD"))["msg"]);
            Assert.Contains("D新店", (string)Call(bll.Post_ClientInfo_Insert(U, P, json.Replace("D新店", "D另一店"), "xsD"))["msg"]);
        }

        [Fact]
        public void ClientAccounts_LockResetAndReopenOnAnExistingStore()
        {
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,Address,TelNo,TelPerson) values(@p0,'DK7','D七号店','D东区','D路7号','13900000777','赵六')", T);
            Sql("insert into ClientStore(CustomerCode,ClientNo,StoreNo,StoreName,Area,Address) values(@p0,'DK7','DK7S001','D七号店','D东区','D路7号')", T);
            var bll = new MysqlBLL();
            // DK7 has a store but no account yet, so the lookup by phone answers an empty result.
            Assert.Equal("", (string)Call(bll.Get_ClientAccountNo_ByClientNo(U, P, "13900000777"))["result"]);
            // 开通 creates the account and binds it to the existing store DK7S001.
            Assert.Equal("ok", (string)Call(bll.Post_ClientAccountNo_UpdateIsLock(U, P, "DK7", "13900000777", "xsD", "开通"))["isok"]);
            var cdal = new CommonDAL();
            Assert.Equal("13900000777", cdal.CommonSingleTableSingleColums("ClientStoreAccountNo", "AccountNo", new System.Collections.Hashtable { ["StoreNo"] = "DK7S001" }));
            bll.Post_ClientAccountNo_UpdateIsLock(U, P, "DK7", "13900000777", "xsD", "锁定");
            Assert.Equal("锁定", (string)Call(bll.Get_ClientAccountNo_ByClientNo(U, P, "13900000777"))["result"]);
            // The password is overwritten first, so the reset is seen to restore the default: the
            // last six digits of 13900000777, which is 000777.
            Sql("update ClientAccountInfo set Password='x' where AccountNo='13900000777'");
            Assert.Equal("ok", (string)Call(bll.ResetAccountInfo(U, P, "xsD", "13900000777", "PASSWORD"))["isok"]);
            Assert.Equal("000777", cdal.CommonSingleTableSingleColums("ClientAccountInfo", "Password", new System.Collections.Hashtable { ["AccountNo"] = "13900000777" }));
            // An account number with no row makes the reset fail.
            Assert.Equal("重置密码失败", (string)Call(bll.ResetAccountInfo(U, P, "xsD", "nosuchD", "PASSWORD"))["msg"]);
        }

        [Fact]
        public void Favourites_SalesRepAddsAndRemovesForAStore()
        {
            // Store DS9 has two accounts, and the favourite lands on the one with IsDefault 是,
            // D主账号, as GoodDAL confirms.
            Sql("insert into ClientStoreAccountNo(CustomerCode,StoreNo,AccountNo,IsDefault) values(@p0,'DS9','D子账号','否'),(@p0,'DS9','D主账号','是')", T);
            var bll = new MysqlBLL();
            Assert.Equal("收藏成功", (string)Call(bll.Post_ClientCommonMod(U, P, "DG1", "D白菜", "DS9", "xsD", "新增"))["msg"]);
            // A second add of the same goods for the store is refused instead of being stored
            // twice.
            Assert.Equal("当前商家已收藏该货物", (string)Call(bll.Post_ClientCommonMod(U, P, "DG1", "D白菜", "DS9", "xsD", "新增"))["msg"]);
            Assert.True(new GoodDAL { _CustomerCode = T }.GoodsIsExistInCommGoods("D主账号", "DG1"));
            Assert.Equal("移除收藏成功", (string)Call(bll.Post_ClientCommonMod(U, P, "DG1", "D白菜", "DS9", "xsD", "删除"))["msg"]);
            // DS0 has no account rows, so adding a favourite there fails.
            Assert.Equal("当前门店未查询到账号", (string)Call(bll.Post_ClientCommonMod(U, P, "DG1", "D白菜", "DS0", "xsD", "新增"))["msg"]);
        }

        [Fact]
        public void CommonGoodsTab_ListsTheClientsFavouritesForTheSalesRep()
        {
            Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,SaleNewPrice,ProportionValue,IsEnable,CagegoryID,CategoryName,DictCode,DictContent)
values(@p0,'DGC1','D冬瓜',2.50,1,'是','DC7','D瓜类','1','斤'),(@p0,'DGC2','D南瓜',3.00,2,'是','DC7','D瓜类','1','斤'),(@p0,'DGC3','D丝瓜',4.00,1,'是','DC7','D瓜类','1','斤')", T);
            // DKC1 has main account DAC1 and sub account DAC2, while DAC3 belongs to DKC2. Only
            // DAC1's favourites DGC1 and DGC2 are expected on DKC1's 常用货物 tab; DGC3 is not.
            Sql("insert into ClientAccountInfo(CustomerCode,AccountNo,ClientNo,MajorSub) values(@p0,'DAC1','DKC1','主'),(@p0,'DAC2','DKC1','子'),(@p0,'DAC3','DKC2','主')", T);
            Sql("insert into ClientCommonGoods(CustomerCode,AccountNo,GoodsCode) values(@p0,'DAC1','DGC1'),(@p0,'DAC1','DGC2'),(@p0,'DAC3','DGC3')", T);
            var goods = Rows(Call(new MysqlBLL().Get_GoodsDetail_list_xcx(U, P, "常用货物", "", "xsD", "D东区", "DKC1")));
            Assert.Equal(new[] { "DGC1", "DGC2" }, goods.Select(x => (string)x["GoodsCode"]).OrderBy(x => x));
            var g = goods.Single(x => (string)x["GoodsCode"] == "DGC2");
            // For DGC2, SignID is D东区_DGC2_1_3.00: the middle 1 matches DictCode rather than
            // ProportionValue 2, and the price is SaleNewPrice with two decimals. keyWord, unset
            // in the seed, and sortName are both expected as "0".
            Assert.Equal(("D东区_DGC2_1_3.00", 3m, 2, "0", "0"), ((string)g["SignID"], (decimal)g["SalePrice"], (int)g["ProportionValue"], (string)g["keyWord"], (string)g["sortName"]));
        }

        [Fact]
        public void ProxyOrder_SavesHeaderDetailsFeeAndFavourites_ThenListsAndCancels()
        {
            Sql("insert into ClientStore(CustomerCode,ClientNo,StoreNo,StoreName,Area,Address) values(@p0,'DK5','DK5S001','D五号店','D中区','D路5号')", T);
            Sql("insert into ClientStoreAccountNo(CustomerCode,StoreNo,AccountNo,IsDefault) values(@p0,'DK5S001','D五号账号','是')", T);
            Sql("insert into GoodsCategory(CustomerCode,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,IsEnable) values(@p0,'DC5','D根茎','DP5','D蔬菜类','是')", T);
            // The fee bands are 0.5 for 0 to 10 and 0.2 for 10 to 1000. The order holds 2 + 3 = 5
            // units, and the expected TotalServiceCharge 2.5 equals 5 × 0.5.
            Sql("insert into ServiceStandardInf(CustomerCode,BeginNumber,EndNumber,StandardValue) values(@p0,0,10,0.5),(@p0,10,1000,0.2)", T);
            string json = "[{\"GoodsCode\":\"DG51\",\"GoodsName\":\"D土豆\",\"CagegoryID\":\"DC5\",\"CategoryName\":\"D根茎\",\"DictCode\":\"1\",\"DictContent\":\"斤\",\"SalePrice\":2.5,\"BuyNumber\":2,\"ProportionValue\":1},"
                + "{\"GoodsCode\":\"DG52\",\"GoodsName\":\"D萝卜\",\"CagegoryID\":\"DC5\",\"CategoryName\":\"D根茎\",\"DictCode\":\"1\",\"DictContent\":\"斤\",\"SalePrice\":3,\"BuyNumber\":3,\"ProportionValue\":1}]";
            var bll = new MysqlBLL();
            // The goods lines sum to 2.5×2 + 3×3 = 14, while msg is expected to carry 11.5.
            var r = Call(bll.Post_UploadOrder(U, P, "DK5", "D五号店", "DK5S001", "备注", "xsD", json, "0"));
            Assert.Equal("ok", (string)r["isok"]);
            Assert.Equal(11.5m, decimal.Parse((string)r["msg"]));
            // The ticket code is the text after the last colon of result.
            string ticket = ((string)r["result"]).Split(':').Last();
            var head = Rows(Call(bll.Get_WareHouseOrderTicket_ByTicketCode(U, P, ticket))).Single();
            Assert.Equal("销售代下单", (string)head["TicketType"]);
            Assert.Equal(2.5m, (decimal)head["TotalServiceCharge"]);
            Assert.Equal("D中区", (string)head["ClientArea"]);
            var lines = Rows(Call(bll.Get_WareHouseOrderTicketDetail_ByTicketCode(U, P, ticket)));
            Assert.Equal(2, lines.Count);
            // ClientArea comes from store DK5S001 (D中区), and each line's parent category comes
            // from GoodsCategory DC5.
            Assert.All(lines, l => Assert.Equal("D蔬菜类", (string)l["ParentCagegoryName"]));
            // Ordering also adds the goods to the favourites of the store's default account, so
            // DG52 is found for D五号账号.
            Assert.True(new GoodDAL { _CustomerCode = T }.GoodsIsExistInCommGoods("D五号账号", "DG52"));
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // The list filters on goods names inside the ticket: D萝卜 finds it, and D白菜 finds
            // nothing.
            Assert.Equal(ticket, (string)Rows(Call(bll.Get_WareHouseOrderTicket_List_New(U, P, "", "D中区", "DK5", today, today, "销售代下单", 0, 10, "D萝卜"))).Single()["TicketCode"]);
            Assert.Empty(Rows(Call(bll.Get_WareHouseOrderTicket_List_New(U, P, "", "D中区", "DK5", today, today, "", 0, 10, "D白菜"))));

            // Posting the same goods for the same store again, with last argument 1, is refused as
            // a repeat submission.
            Assert.StartsWith("提交失败【重复提交】", (string)Call(bll.Post_UploadOrder(U, P, "DK5", "D五号店", "DK5S001", "", "xsD", json, "1"))["msg"]);
            // A void works once; a second void with the same state reports that the status has
            // already changed.
            Assert.Equal("ok", (string)Call(bll.Post_WareHouseOrderTicket_UpdateState(U, P, ticket, "已作废"))["isok"]);
            Assert.Equal("单据状态已变更", (string)Call(bll.Post_WareHouseOrderTicket_UpdateState(U, P, ticket, "已作废"))["msg"]);
        }

        [Fact]
        public void ProxyOrder_RefusesEmptyGoodsAndUnknownStores()
        {
            var bll = new MysqlBLL();
            // DK6S001 has no store row either, yet the empty-goods message wins, so the empty
            // array is refused first. A store number with no ClientStore row gets the message
            // pointing to the mini program.
            Assert.Equal("提交数据为空", (string)Call(bll.Post_UploadOrder(U, P, "DK6", "D六号店", "DK6S001", "", "xsD", "[]", "0"))["msg"]);
            string json = "[{\"GoodsCode\":\"DG51\",\"GoodsName\":\"D土豆\",\"SalePrice\":2.5,\"BuyNumber\":2,\"ProportionValue\":1}]";
            Assert.Equal("下单失败，未找到相关门店信息，请至小程序中下单", (string)Call(bll.Post_UploadOrder(U, P, "DK6", "D六号店", "DK6S404", "", "xsD", json, "0"))["msg"]);
        }

        [Fact]
        public void Stores_StaffAuditMovesAStoreOutOfThePendingList()
        {
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName) values(@p0,'DK8','D八号店')", T);
            Sql("insert into ClientStore(CustomerCode,ClientNo,StoreNo,StoreName,AuditorState) values(@p0,'DK8','DK8S001','D八号店','待审批')", T);
            var bll = new MysqlBLL();
            // The pending row joins the client's name and gives the store row ID that the audit
            // call needs.
            var pending = Rows(Call(bll.Post_ClientStoreList(U, P, "xsD", "待审批", ""))).Single(x => (string)x["StoreNo"] == "DK8S001");
            Assert.Equal("D八号店", (string)pending["ClientName"]);
            // After approval the store must leave the 待审批 list.
            Assert.Equal("ok", (string)Call(bll.Post_ClientStoreAudit_Upload(U, P, "xsD", (string)pending["ID"], "已通过", "好"))["isok"]);
            Assert.DoesNotContain(Rows(Call(bll.Post_ClientStoreList(U, P, "xsD", "待审批", ""))), x => (string)x["StoreNo"] == "DK8S001");
            // An ID with no store row answers 提交失败.
            Assert.Equal("提交失败", (string)Call(bll.Post_ClientStoreAudit_Upload(U, P, "xsD", "999999", "已通过", ""))["msg"]);
        }
    }
}
