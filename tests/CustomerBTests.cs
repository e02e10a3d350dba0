/*
 * Drives CustomerBLL's customer-facing entry methods against the database and checks the JSON they
 * return. The static constructor seeds one tenant area with a client and two goods: G1 has an area
 * price of 3.5 against its base 4 and a picture, and G2 keeps its base 5. Each test creates its
 * own account of that client through Account and adds the rows it needs. Tests share the seeded
 * goods but not per-account state such as favourites or carts.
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
    /// <summary>Customer side, part B (CustomerBLL.AccountsAndGoodsInfo, CustomerBLL.HomeNoticeAndCart) through CustomerBLL's entry methods, tenant TB, interface account userB.</summary>
    public class CustomerBTests
    {
        /// <summary>
        /// U and P go first in every BLL call; T is the tenant code stamped into each seeded row.
        /// </summary>
        const string U = "TB", P = "<interface-password>", T = "TB";

        // Codes end in a per-run number, so runs sharing one database don't see each other's rows.
        static readonly string R = (DateTime.Now.Ticks / 10000 % 100000000).ToString("00000000");
        /// <summary>
        /// Ticks/10000 is milliseconds, and the modulus keeps the last eight digits, zero-padded,
        /// so R cycles every 100,000,000 ms, about 28 hours.
        /// </summary>
        static readonly string Area = "TB东区" + R, Client = "TBK" + R, G1 = "TBG1" + R, G2 = "TBG2" + R;

        /// <summary>
        /// Runs once before the class is first used, so every test relies on these rows.
        /// </summary>
        static CustomerBTests()
        {
            Sql("insert into Customer(CustomerCode) values(@p0)", T);
            Sql("insert into AreaInf(CustomerCode,Area,IsEnable) values(@p0,@p1,'是')", T, Area);
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea,TelNo) values(@p0,@p1,'TB客户',@p2,'13900000000')", T, Client, Area);
            Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,DictCode,DictContent,SaleNewPrice,ProportionValue,Note,IsEnable,CagegoryID,CategoryName,KeyWord)
values(@p0,@p1,@p2,'S1','斤',4,1,'新鲜白菜','是','TBC1','TB叶菜',@p3)", T, G1, "TB白菜" + R, "baicai" + R);
            Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,DictCode,DictContent,SaleNewPrice,ProportionValue,Note,IsEnable,CagegoryID,CategoryName,KeyWord)
values(@p0,@p1,@p2,'S2','斤',5,1,'','是','TBC1','TB叶菜','')", T, G2, "TB菠菜" + R);
            // This area override is the price an account of Client sees for G1: 3.5 instead of
            // SaleNewPrice 4.
            Sql("insert into GoodsChangePriceInf(CustomerCode,GoodsCode,Area,UnitPrice) values(@p0,@p1,@p2,3.5)", T, G1, Area);
            // G2 has no picture, so picture assertions single out G1.
            Sql("insert into GoodsPictureInf(CustomerCode,GoodsCode,GoodsName,PictureUrl,VideoUrl,PictureNum,IsEnable) values(@p0,@p1,'TB白菜','/p/1.jpg','',1,'启用')", T, G1);
        }

        /// <summary>A merchant account of the test client (the client's area gives its prices).</summary>
        static string Account(string name)
        {
            // The per-test name keeps accounts apart within a run, since all tests share Client.
            string no = "tb_" + name + R;
            // Tying the account to Client puts it in Area, which decides the prices it sees.
            Sql("insert into ClientAccountInfo(AccountNo,CustomerCode,ClientNo,MajorSub,IsLocked,AccountName,ClientName) values(@p0,@p1,@p2,'主','启用',@p0,'TB客户')", no, T, Client);
            return no;
        }

        [Fact]
        public void HomeNotice_ListsUnseenTemplates_AndMarksOneSeenOnce()
        {
            string acct = Account("n");
            // Both notices are enabled and of the same type, so both start unseen for the new
            // account.
            Sql("insert into PhomeMainEditHtmlTable(CustomerCode,Type,htmlName,EditHtml,Sort,IsEnable) values(@p0,'公告',@p1,'<p>1</p>',1,'是')", T, "n1" + R);
            Sql("insert into PhomeMainEditHtmlTable(CustomerCode,Type,htmlName,EditHtml,Sort,IsEnable) values(@p0,'公告',@p1,'<p>2</p>',2,'是')", T, "n2" + R);
            var bll = new CustomerBLL();
            var names = Rows(Call(bll.Get_HomeNotice(U, P, acct))).Select(x => (string)x["htmlName"]).ToList();
            Assert.Contains("n1" + R, names);
            Assert.Contains("n2" + R, names);
            string id1 = One("select ID from PhomeMainEditHtmlTable where htmlName=@p0", "n1" + R);
            Assert.Equal("ok", (string)Call(bll.PhomeMainEditHtmlReadlyTable_insert(U, P, acct, id1))["isok"]);
            // Marking the same notice seen twice still answers ok but leaves one read row, as the
            // count below checks.
            Assert.Equal("ok", (string)Call(bll.PhomeMainEditHtmlReadlyTable_insert(U, P, acct, id1))["isok"]);
            Assert.Equal("1", One("select count(*) from PhomeMainEditHtmlReadlyTable where userid=@p0", acct));
            names = Rows(Call(bll.Get_HomeNotice(U, P, acct))).Select(x => (string)x["htmlName"]).ToList();
            Assert.DoesNotContain("n1" + R, names);
            Assert.Contains("n2" + R, names);
        }

        [Fact]
        public void PhoneHomeBatch_ListsThemeGoodsAtAreaPrice_UpToItsGoodsNum()
        {
            string acct = Account("h"), theme = "TB热卖" + R;
            // GoodsNum 1 caps the batch at one item although two goods are attached.
            Sql("insert into PhoneHomeBatchTable(CustomerCode,ActivityTheme,Colour,GoodsNum,Sort,IsEnable) values(@p0,@p1,'#f00',1,1,'是')", T, theme);
            Sql("insert into PhoneHomeBatchGoods(CustomerCode,ActivityTheme,GoodsCode,Sort) values(@p0,@p1,@p2,1)", T, theme, G1);
            Sql("insert into PhoneHomeBatchGoods(CustomerCode,ActivityTheme,GoodsCode,Sort) values(@p0,@p1,@p2,2)", T, theme, G2);
            var bll = new CustomerBLL();
            // The batch listing carries the theme in SupplierName and its colour in SupplierNo;
            // filtering on the theme ignores any other themes.
            var batch = Rows(Call(bll.Get_Phome_List_Batch(U, P, acct))).Where(x => (string)x["SupplierName"] == theme).ToList();
            Assert.Single(batch);
            Assert.Equal(G1, (string)batch[0]["GoodsCode"]);
            Assert.Equal(3.5m, (decimal)batch[0]["SalePrice"]);
            Assert.Equal("#f00", (string)batch[0]["SupplierNo"]);
            Assert.Equal("/p/1.jpg", (string)batch[0]["PictureUrl"]);
            // Asking for 2 lists both goods in Sort order; G2, with no area override, keeps its
            // base price 5.
            var list = Rows(Call(bll.Get_PhoneHome_List(U, P, acct, theme, 2)));
            Assert.Equal(new[] { G1, G2 }, list.Select(x => (string)x["GoodsCode"]));
            Assert.Equal(5m, (decimal)list[1]["SalePrice"]);
        }

        [Fact]
        public void Search_FindsByNameOrKeyword_AndKeepsPersonAndCompanyHistory()
        {
            string acct = Account("s");
            var bll = new CustomerBLL();
            // "菠菜"+R matches part of G2's name "TB菠菜"+R, and "baicai"+R matches only G1's keyword.
            var byName = Rows(Call(bll.Get_GoodsBy_Serach(U, P, acct, "菠菜" + R)));
            Assert.Equal(G2, (string)byName.Single()["GoodsCode"]);
            var byKey = Rows(Call(bll.Get_GoodsBy_Serach(U, P, acct, "baicai" + R)));
            Assert.Equal(3.5m, (decimal)byKey.Single()["SalePrice"]);
            // Both searches were recorded: personal history holds exactly the two terms, sorted
            // here so order does not matter, and the tenant-wide list includes the keyword.
            var hist = JObject.Parse((string)Call(bll.Get_History_SerachKeyWord(U, P, acct))["result"]);
            Assert.Equal(new[] { "baicai" + R, "菠菜" + R }, hist["person"].Select(x => (string)x["KeyWord"]).OrderBy(x => x));
            Assert.Contains("baicai" + R, hist["company"].Select(x => (string)x["KeyWord"]));
        }

        [Fact]
        public void GoodsDetail_ShowsAreaPriceCollectStatePicturesAndIntroduction()
        {
            string acct = Account("d");
            var bll = new CustomerBLL();
            // A fresh account has no favourites, so the goods starts uncollected.
            Assert.Equal("未收藏", (string)Rows(Call(bll.Get_GoodsDetail_list_Page(U, P, acct, G1)))[0]["CollectState"]);
            Assert.Equal("ok", (string)Call(bll.Post_ClientCommonGoods_Insert(U, P, G1, "TB白菜", acct))["isok"]);
            var detail = Rows(Call(bll.Get_GoodsDetail_list_Page(U, P, acct, G1))).Single();
            Assert.Equal("已收藏", (string)detail["CollectState"]);
            Assert.Equal(3.5m, (decimal)detail["SalePrice"]);
            Assert.Equal("baicai" + R, (string)detail["keyWord"]);
            Assert.Equal("/p/1.jpg", (string)Rows(Call(bll.Get_GoodsImgList(U, P, G1, acct))).Single()["WebUrl"]);
            // The introduction is the goods' Note; G2's empty Note comes back as a placeholder.
            Assert.Equal("新鲜白菜", (string)Call(bll.Get_GoodsIntroduce(U, P, G1, acct))["result"]);
            Assert.Equal("暂无", (string)Call(bll.Get_GoodsIntroduce(U, P, G2, acct))["result"]);
            // The full picture list may include other goods, so only G1's row is checked.
            var all = Rows(Call(bll.Get_GoodsAllPicture(U, P, acct)));
            Assert.Equal("/p/1.jpg", (string)all.Single(x => (string)x["GoodsCode"] == G1)["PictureUrl"]);
        }

        [Fact]
        public void Favourites_AddOnce_ListTheRest_AndDelete()
        {
            string acct = Account("f");
            var bll = new CustomerBLL();
            // This recomputes the non-favourite goods on each call, sorted so the comparison
            // doesn't depend on query order.
            Func<string[]> notIn = () => Rows(Call(bll.Get_AllGoodsNotInCommonGoods_byAccountNo(U, P, acct))).Select(x => (string)x["GoodsCode"]).OrderBy(x => x).ToArray();
            Assert.Equal(new[] { G1, G2 }, notIn());
            Assert.Equal("ok", (string)Call(bll.Post_ClientCommonGoods_Insert(U, P, G1, "TB白菜", acct))["isok"]);
            Assert.Equal("fail", (string)Call(bll.Post_ClientCommonGoods_Insert(U, P, G1, "TB白菜", acct))["isok"]);
            Assert.Equal(new[] { G2 }, notIn());
            Assert.Equal("ok", (string)Call(bll.Post_ClientCommonGoods_delete(U, P, acct, G1))["isok"]);
            // Deleting an absent favourite fails with a message instead of ok.
            Assert.Equal("删除失败", (string)Call(bll.Post_ClientCommonGoods_delete(U, P, acct, G1))["msg"]);
            Assert.Equal(2, notIn().Length);
        }

        [Fact]
        public void Cart_AddsUpdatesAndRemovesAtZero()
        {
            string acct = Account("c");
            var bll = new CustomerBLL();
            // DictCode follows the seeded unit of each goods; the JSON posts SalePrice 4 for both.
            Func<string, int, string> put = (code, n) => (string)Call(bll.Post_ClientPurchaseCarTable_insertOrUpdate(U, P, acct,
                "{'GoodsCode':'" + code + "','GoodsName':'x','DictCode':'" + (code == G1 ? "S1" : "S2") + "','DictContent':'斤','SalePrice':4,'BuyNumber':" + n + "}"))["msg"];
            Assert.Equal("购物车操作成功", put(G1, 2));
            Assert.Equal("购物车操作成功", put(G2, 1));
            // Putting G1 again sets its quantity to 5 instead of adding to 2.
            Assert.Equal("购物车操作成功", put(G1, 5));
            var cart = Rows(Call(bll.Get_ClientPurchaseCarTable_SingleCustomerInfo(U, P, acct)));
            // G1 keeps one row with quantity 5, listed before G2.
            Assert.Equal(new[] { 5, 1 }, cart.Select(x => (int)x["BuyNumber"]));
            // The listed price is not the posted one: G1 shows its area price 3.5, not the 4 sent.
            Assert.Equal(3.5m, (decimal)cart[0]["SalePrice"]);
            Assert.Equal("购物车操作成功", put(G1, 0));
            Assert.Equal(G2, (string)Rows(Call(bll.Get_ClientPurchaseCarTable_SingleCustomerInfo(U, P, acct))).Single()["GoodsCode"]);
            // An account with no ClientAccountInfo row gets the no-data message.
            Assert.Equal("没有数据", (string)Call(bll.Get_ClientPurchaseCarTable_SingleCustomerInfo(U, P, "tb_none" + R))["msg"]);
        }

        [Fact]
        public void Ledger_AddsByMonth_ListsPayees_AndDeletesOnce()
        {
            string acct = Account("l");
            var bll = new CustomerBLL();
            // Two records fall in the month queried below and one in the next month.
            Assert.Equal("ok", (string)Call(bll.Post_ClientMoneyRecord_insert(U, P, "2024-05-03", "张三", "12.5", acct))["isok"]);
            Assert.Equal("ok", (string)Call(bll.Post_ClientMoneyRecord_insert(U, P, "2024-05-20", "李四", "8", acct))["isok"]);
            Assert.Equal("ok", (string)Call(bll.Post_ClientMoneyRecord_insert(U, P, "2024-06-01", "张三", "1", acct))["isok"]);
            var may = Rows(Call(bll.ClientPurchaseMoneyRecordBySignleDay(U, P, "2024-05", acct)));
            // This gives per-payee rows for that month in the order asserted. The payee in may[1]
            // totals 12.5, not 13.5, because the next month's 1 is left out.
            Assert.Equal(new[] { "李四", "张三" }, may.Select(x => (string)x["CustomerName"]));
            Assert.Equal(12.5m, (decimal)may[1]["AllMoney"]);
            // The payee list counts names across all months: two, though three records exist.
            Assert.Equal(2, Rows(Call(bll.Get_ClientRecordCustomerList(U, P, acct))).Count);
            string id = (string)may[0]["ID"];
            Assert.Equal("ok", (string)Call(bll.Post_clientRecord_Delete(U, P, acct, id))["isok"]);
            // A second delete of the same ID reports the record as already gone.
            Assert.Equal("当前记录已被删除，请重新查询", (string)Call(bll.Post_clientRecord_Delete(U, P, acct, id))["msg"]);
            // This is an account of another client, whose ClientNo has no ClientInfo row.
            Sql("insert into ClientAccountInfo(AccountNo,CustomerCode,ClientNo,MajorSub,IsLocked) values(@p0,@p1,@p2,'主','启用')", "tb_o" + R, T, "TBO" + R);
            // That account cannot delete the first client's remaining record and gets the same
            // already-deleted message.
            Assert.Equal("当前记录已被删除，请重新查询", (string)Call(bll.Post_clientRecord_Delete(U, P, "tb_o" + R, (string)may[1]["ID"]))["msg"]);
            Assert.Equal("账号未查询到商家信息", (string)Call(bll.Post_ClientMoneyRecord_insert(U, P, "2024-05-03", "张三", "1", "tb_none" + R))["msg"]);
        }

        [Fact]
        public void Registration_InsertsOncePerOpenid_LooksUpAndUpdates()
        {
            string openid = "oTB" + R;
            // A worker assigned to Area, who becomes the application's notification target.
            Sql("insert into WorkerAreaInf(CustomerCode,Area,woId) values(@p0,@p1,@p2)", T, Area, "tb_w" + R);
            Sql("insert into SysUser(CustomerCode,UserName,TrueName,Openid) values(@p0,@p1,'TB业务员',@p2)", T, "tb_w" + R, "oW" + R);
            var bll = new CustomerBLL();
            Func<string, string, string, string> json = (id, name, tel) => "{'ID':'" + id + "','ClientName':'" + name + "','ClientArea':'" + Area + "','ClientTel':'" + tel +
                "','ApplayOpenid':'" + openid + "','UnionID':'u" + openid + "','CheckState':'未审核','ApplayTime':'2024-05-01 10:00'}";
            // A ten-digit phone is rejected before anything is stored.
            Assert.Equal("请输入正确的手机号，方便客服联系您！", (string)Call(bll.Post_ClientApplay_Insert(U, P, json("", "TB新店", "1380000000")))["msg"]);
            // An empty ID inserts, and the new ID comes back in result.
            var added = Call(bll.Post_ClientApplay_Insert(U, P, json("", "TB新店", "13800000000")));
            Assert.Equal("ok", (string)added["isok"]);
            Assert.Equal("当前微信号已存在申请记录，请刷新页面查询", (string)Call(bll.Post_ClientApplay_Insert(U, P, json("", "TB新店", "13800000000")))["msg"]);
            string id = (string)added["result"];
            // Passing the returned ID updates the name and phone instead.
            Assert.Equal("ok", (string)Call(bll.Post_ClientApplay_Insert(U, P, json(id, "TB新店2", "13800000001")))["isok"]);
            // The first argument is matched as openid or ID, the second as UnionID, per the
            // lookups below.
            Func<string, string, JObject> info = (o, u) => JObject.Parse((string)Call(bll.Get_ClientApplayInfo(U, P, o, u))["result"]);
            Assert.Equal("TB新店2", (string)info(openid, "")["ClientName"]);
            Assert.Equal("13800000001", (string)info(id, "")["ClientTel"]);
            Assert.Equal(id, (string)info("", "u" + openid)["ID"]);
            Assert.Equal("无信息", (string)Call(bll.Get_ClientApplayInfo(U, P, "oNone" + R, ""))["msg"]);
            // The applicant's area leads to the worker of that area, returned with name and
            // openid.
            var aim = Rows(Call(bll.Get_ClientApplySendMsg_AimUser(U, P, openid))).Single();
            Assert.Equal("TB业务员", (string)aim["woname"]);
            Assert.Equal("oW" + R, (string)aim["Openid"]);
        }

        [Fact]
        public void Menus_ListAndCheckOne_AndPreferencesKeepTheLatest()
        {
            string acct = Account("m");
            Sql("insert into Tb_MobileMenu(MenuName,ParentSort,ChildSort) values(@p0,1,1)", "TB菜单A" + R);
            Sql("insert into Tb_MobileMenu(MenuName,ParentSort,ChildSort) values(@p0,1,2)", "TB菜单B" + R);
            // Only menu A is assigned to the account.
            Sql("insert into Tb_MobileUserMenu(CustomerCode,UserID,MenuID) select @p0,@p1,ID from Tb_MobileMenu where MenuName=@p2", T, acct, "TB菜单A" + R);
            var bll = new CustomerBLL();
            // An empty menu name lists the account's menus; a name checks whether that menu is
            // assigned.
            Assert.Equal("TB菜单A" + R, (string)Rows(Call(bll.Get_menu_byUserID(U, P, acct, ""))).Single()["MenuName"]);
            Assert.Equal("ok", (string)Call(bll.Get_menu_byUserID(U, P, acct, "TB菜单A" + R))["isok"]);
            Assert.Equal("fail", (string)Call(bll.Get_menu_byUserID(U, P, acct, "TB菜单B" + R))["isok"]);
            // No preference is stored yet for this type, account and page.
            Assert.Equal("fail", (string)Call(bll.Get_UserLikeTable(U, P, "2", acct, "首页"))["isok"]);
            Assert.Equal("ok", (string)Call(bll.Post_UserLikeTable_Modifity(U, P, "2", acct, "TB", "首页", "a"))["isok"]);
            // A second modify overwrites the first: the get returns b and one row remains.
            Assert.Equal("ok", (string)Call(bll.Post_UserLikeTable_Modifity(U, P, "2", acct, "TB", "首页", "b"))["isok"]);
            Assert.Equal("b", (string)Call(bll.Get_UserLikeTable(U, P, "2", acct, "首页"))["result"]);
            Assert.Equal("1", One("select count(*) from UserLikeTable where Userid=@p0", acct));
        }
    }
}
