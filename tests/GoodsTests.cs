/*
 * Integration tests for GoodBLL. The static constructor seeds one tenant's catalogue once, and the
 * tests read it back through the BLL's JSON answers. Every seeded code carries the per-run suffix
 * R. Each test also creates its own store account through Account, so that favourites and collect
 * state stay separate between tests. Answers are unwrapped with Db.Call and Db.Rows, and the
 * assertions compare goods codes, prices and labels against the seeded rows.
 */
using System;
using System.Linq;
using BLL;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Db;

namespace Tests
{
    /// <summary>Catalogue, goods detail and favourites through GoodBLL's entry methods, tenant TK, interface account TK.</summary>
    public class GoodsTests
    {
        /// <summary>
        /// U and P sign each BLL call here, and T is the tenant code that the seeded rows carry.
        /// </summary>
        const string U = "TK", P = "<interface-password>", T = "TK";

        // Codes end in a per-run number, so runs sharing one database don't see each other's rows.
        static readonly string R = (DateTime.Now.Ticks / 10000 % 100000000).ToString("00000000");
        /// <summary>
        /// R is elapsed milliseconds (ticks / 10000) modulo 10^8, padded to eight digits, so it
        /// repeats only after 10^8 ms, about 27.8 hours.
        /// </summary>
        static readonly string Area = "TK东区" + R, Parent = "TK蔬菜" + R, Cat = "TK叶菜" + R,
            G1 = "TKG1" + R, G2 = "TKG2" + R, G3 = "TKG3" + R, G4 = "TKG4" + R;

        /// <summary>
        /// Runs once, before the first test touches the class. G3 is the only disabled goods item.
        /// G1 alone has an area price (3.5 against its base 4), a picture and a goods label, and G2
        /// alone has outbound sales, 7 on a processed ticket. Category TKC2 sorts before TKC1, and
        /// TKC1 carries the label that the category test reads.
        /// </summary>
        static GoodsTests()
        {
            Sql("insert into Customer(CustomerCode) values('TK')");
            Sql("insert into AreaInf(CustomerCode,Area,IsEnable) values(@p0,@p1,'是'),(@p0,@p2,'是')", T, Area, "TK西区" + R);
            Sql("insert into ParentGoodsCategory(CustomerCode,ParentCagegoryID,ParentCagegoryName,IsEnable,FirstSort) values(@p0,@p1,@p2,'是',1),(@p0,@p3,'TK水果','是',2)", T, "TKP1" + R, Parent, "TKP2" + R);
            Sql("insert into GoodsCategory(CustomerCode,CagegoryID,CategoryName,SecondSort) values(@p0,@p1,@p2,2),(@p0,@p3,'TK根菜',1)", T, "TKC1" + R, Cat, "TKC2" + R);
            Sql("insert into ThirdGoodsCategory(CustomerCode,ThirdCagegoryID,ThirdCategoryName,CagegoryID) values(@p0,@p1,'TK小白菜',@p2)", T, "TKT1" + R, "TKC1" + R);
            // Builds one Goods parameter row. Goods in Cat go under TKC1 and third category TKT1,
            // goods in any other category go under TKC2 and TKT2, and all take parent Parent.
            Func<string, string, string, decimal, string, object[]> g = (code, name, cat, price, en) =>
                new object[] { T, code, name, cat == Cat ? "TKC1" + R : "TKC2" + R, cat, cat == Cat ? "TKT1" + R : "TKT2" + R, cat == Cat ? "TK小白菜" : "TK红萝卜", price, en, Parent };
            foreach (var v in new[] { g(G1, "TK白菜", Cat, 4, "是"), g(G2, "TK菠菜", Cat, 5, "是"), g(G3, "TK芹菜", Cat, 6, "否"), g(G4, "TK萝卜", "TK根菜", 2, "是") })
                Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,CagegoryID,CategoryName,ThirdCagegoryID,ThirdCategoryName,SaleNewPrice,IsEnable,ParentCagegoryName,DictCode,DictContent,ProportionValue,Note)
values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,'S1','斤',1,'')", v);
            Sql("insert into GoodsChangePriceInf(CustomerCode,GoodsCode,Area,UnitPrice) values(@p0,@p1,@p2,3.5)", T, G1, Area);
            Sql("insert into GoodsPictureInf(CustomerCode,GoodsCode,PictureUrl,IsEnable) values(@p0,@p1,'/p/1.jpg','启用')", T, G1);
            Sql("insert into WarehouseOutTrueTicket(CustomerCode,TicketCode,Auditor5Result) values(@p0,@p1,'已处理')", T, "TKO" + R);
            Sql("insert into WarehouseOutTrueTicketDetail(TicketCode,GoodsCode,DictContent,Quantity) values(@p0,@p1,'斤',7)", "TKO" + R, G2);
            Sql("insert into LabRelateInfo(RelateMod,CustomerCode,IsEnable,RelateID,LabType,LabName) values('货物名',@p0,'是',@p1,'促销','新品'),('二级类',@p0,'是',@p2,'促销','当季')", T, G1, "TKC1" + R);
        }

        /// <summary>A store account of its own client, whose store lies in the test area.</summary>
        static string Account(string name)
        {
            // Each test passes its own name, so account, store and client differ per test and per
            // run, and the store's Area makes the area price apply.
            string no = "tk_" + name + R;
            Sql("insert into ClientStore(CustomerCode,ClientNo,StoreNo,StoreName,Area,IsEnable) values(@p0,@p1,@p2,'TK店',@p3,'是')", T, "K" + no, "S" + no, Area);
            Sql("insert into ClientStoreAccountNo(CustomerCode,StoreNo,AccountNo,IsDefault) values(@p0,@p1,@p2,'是')", T, "S" + no, no);
            Sql("insert into ClientAccountInfo(CustomerCode,AccountNo,ClientNo,MajorSub,IsLocked) values(@p0,@p1,@p2,'主','启用')", T, no, "K" + no);
            return no;
        }

        static string[] Codes(JArray rows) => rows.Select(x => (string)x["GoodsCode"]).ToArray();

        [Fact]
        public void Catalogue_ListsEnabledGoodsAtTheStoreAreaPrice_ByCategoryOrThirdCategory()
        {
            string acct = Account("c");
            var bll = new GoodBLL();
            var list = Rows(Call(bll.GetGoodsListByCategoryName(U, P, Cat, acct)));
            Assert.Equal(new[] { G1, G2 }, Codes(list));
            // G1 shows its area price of 3.5 instead of its base 4, while G2, which has no area
            // price, keeps its base 5.
            Assert.Equal(3.5m, (decimal)list[0]["SalePrice"]);
            Assert.Equal(5m, (decimal)list[1]["SalePrice"]);
            Assert.Equal("/p/1.jpg", (string)list[0]["PictureUrl"]);
            Assert.Equal("新品", (string)list[0]["Labs"].Single()["LabName"]);
            // Sales volume: a base taken from the code's trailing digits (capped at 500) plus what went out.
            Assert.Equal(new[] { 500, 507 }, list.Select(x => (int)x["SaleNumber"]));
            // An empty category widens the list beyond Cat to include G4, while disabled G3 stays
            // out. OrderBy is used because the order is not part of the check.
            Assert.Equal(new[] { G1, G2, G4 }, Codes(Rows(Call(bll.GetGoodsListByCategoryName(U, P, "", acct)))).OrderBy(x => x));
            Assert.Equal(new[] { G1, G2 }, Codes(Rows(Call(bll.GetGoodsListByThirdCategoryName(U, P, "TKT1" + R, acct)))));
            Assert.Equal("接口账号密码有错", (string)Call(bll.GetGoodsListByCategoryName(U, "x", Cat, acct))["msg"]);
        }

        [Fact]
        public void Categories_FollowTheirSort_AndParentCustomSortReplacesTheOldOne()
        {
            string acct = Account("s");
            var bll = new GoodBLL();
            var cats = Rows(Call(bll.GetGoodsCategoryByArea(U, P, acct, Parent)));
            // Categories come back by SecondSort, so TKC2 (1) precedes TKC1 (2), and TKC1's label
            // appears only on TKC1.
            Assert.Equal(new[] { "TKC2" + R, "TKC1" + R }, cats.Select(x => (string)x["CagegoryID"]));
            Assert.Equal("当季", (string)cats[1]["Labs"].Single()["LabName"]);
            Assert.Equal("TK小白菜", (string)Rows(Call(bll.GetGoodsThirdCategoryByArea(U, P, acct, "TKC1" + R))).Single()["ThirdCategoryName"]);
            Func<string[]> sorted = () => Rows(Call(bll.GetParentGoodsCategoryCustomSortList(U, P, "{'MenuType':1}"))).Select(x => (string)x["ParentCagegoryID"]).ToArray();
            // Before any custom sort, the parents follow FirstSort 1 and 2. Posting a sort swaps
            // them. A later post that names only TKP1 replaces the earlier list instead of merging
            // with it, so the order returns to TKP1, TKP2.
            Assert.Equal(new[] { "TKP1" + R, "TKP2" + R }, sorted());
            Assert.Equal("ok", (string)Call(bll.PostParentGoodsCategorySort(U, P, "tk", "[{'ParentCagegoryID':'TKP2" + R + "','Sort':1,'MenuType':1},{'ParentCagegoryID':'TKP1" + R + "','Sort':2,'MenuType':1}]"))["isok"]);
            Assert.Equal(new[] { "TKP2" + R, "TKP1" + R }, sorted());
            Assert.Equal("ok", (string)Call(bll.PostParentGoodsCategorySort(U, P, "tk", "[{'ParentCagegoryID':'TKP1" + R + "','Sort':1,'MenuType':1}]"))["isok"]);
            Assert.Equal(new[] { "TKP1" + R, "TKP2" + R }, sorted());
            // The post is refused because its entries mix MenuType 1 and 2.
            Assert.Equal("一级类自定义排序菜单类型只能有一个值", (string)Call(bll.PostParentGoodsCategorySort(U, P, "tk", "[{'ParentCagegoryID':'a','Sort':1,'MenuType':1},{'ParentCagegoryID':'b','Sort':1,'MenuType':2}]"))["msg"]);
        }

        [Fact]
        public void GoodDetail_ShowsAreaPriceAndCollectState_AndRejectsAnUnknownCode()
        {
            string acct = Account("d");
            var bll = new GoodBLL();
            Func<JObject> detail = () => JObject.Parse((string)Call(bll.GetGoodDetail(U, P, acct, G1))["result"]);
            var d = detail();
            Assert.Equal(3.5m, (decimal)d["SalePrice"]);
            Assert.Equal("未收藏", (string)d["CollectState"]);
            Assert.Equal("新品", (string)d["Labs"].Single()["LabName"]);
            // The detail is re-read through the lambda after this insert, so the changed
            // CollectState comes from the new favourites row.
            Sql("insert into ClientCommonGoods(CustomerCode,AccountNo,GoodsCode) values(@p0,@p1,@p2)", T, acct, G1);
            Assert.Equal("已收藏", (string)detail()["CollectState"]);
            var none = Call(bll.GetGoodDetail(U, P, acct, "TKNONE" + R));
            Assert.Equal("fail", (string)none["isok"]);
            Assert.Equal("没有找到该商品", (string)none["msg"]);
        }

        [Fact]
        public void Favourites_ListTheEnabledOnes_ByAccountOrByClient()
        {
            string acct = Account("f");
            foreach (var code in new[] { G1, G2, G3 })
                Sql("insert into ClientCommonGoods(CustomerCode,AccountNo,GoodsCode) values(@p0,@p1,@p2)", T, acct, code);
            // A second G1 row with AddType set is added. The account's list still holds G1 once
            // and leaves out disabled G3, so the expected set is G1 and G2.
            Sql("insert into ClientCommonGoods(CustomerCode,AccountNo,GoodsCode,AddType) values(@p0,@p1,@p2,'购买')", T, acct, G1);
            var bll = new GoodBLL();
            var byAcct = Rows(Call(bll.GetUserCommonGoods(U, P, "", "", acct)));
            Assert.Equal(new[] { G1, G2 }, Codes(byAcct).OrderBy(x => x));
            Assert.All(byAcct, x => Assert.Equal("已收藏", (string)x["CollectState"]));
            // Passing only the client number (K plus the account) gives the same goods, and an
            // unknown client gives an empty result array.
            var byClient = Rows(Call(bll.GetUserCommonGoods(U, P, "", "K" + acct, "")));
            Assert.Equal(new[] { G1, G2 }, Codes(byClient).OrderBy(x => x));
            Assert.Equal("/p/1.jpg", (string)byClient.Single(x => (string)x["GoodsCode"] == G1)["PictureUrl"]);
            Assert.Empty(Rows(Call(bll.GetUserCommonGoods(U, P, "", "KNONE" + R, ""))));
        }
    }
}
