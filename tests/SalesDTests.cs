using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BLL;
using MySqlDAL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Sales side, part D (MysqlBLL.cs, .2, .3) through MysqlBLL's entry methods, tenant TD, interface account userD.</summary>
    public class SalesDTests
    {
        const string U = "userD", P = "<interface-password>", T = "TD";

        static SalesDTests()
        {
            Sql("insert into ClientAccountInfo(AccountNo,CustomerCode,MajorSub,IsLocked) values(@p0,@p1,'主','启用')", U, T);
        }

        static void Sql(string sql, params object[] values)
        {
            var ps = values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).ToArray();
            Assert.True(new MySqlHelper().ExcuteNonQuery(sql, CommandType.Text, ps) > 0, sql);
        }

        static JObject Call(string json) => JObject.Parse(json);

        static JArray Rows(JObject r) => JArray.Parse((string)r["result"]);

        [Fact]
        public void TenantConfig_AnswersTheTenantItsAreasAndChannels()
        {
            Sql("insert into AreaInf(CustomerCode,Area,IsEnable) values(@p0,'D东区','是'),(@p0,'D西区','否')", T);
            Sql("insert into ParentGoodsCategory(CustomerCode,ParentCagegoryID,ParentCagegoryName,IsEnable,FirstSort) values(@p0,'DP1','D餐饮','是',1),(@p0,'DP2','D商超','是',2),(@p0,'DP3','D停用','否',3)", T);
            var bll = new MysqlBLL();
            Assert.Equal("TD", (string)Call(bll.Get_CompanyCode(U, P, "u"))["result"]);
            var areas = Rows(Call(bll.Get_CustomerArea(U, P, "u"))).Select(x => (string)x["Area"]).ToList();
            Assert.Contains("D东区", areas);
            Assert.Contains("D西区", areas);
            var channels = Rows(Call(bll.Get_Channel_list(U, P, "D", "u")));
            Assert.Equal(new[] { "D餐饮", "D商超" }, channels.Select(x => (string)x["ChannelName"]));
            Assert.Equal("DP2", (string)Rows(Call(bll.Get_Channel_list(U, P, "商超", "u")))[0]["ChannelID"]);
        }

        [Fact]
        public void WrongPasswordOrUnknownAccount_IsRefused()
        {
            var bll = new MysqlBLL();
            Assert.Equal("接口账号密码有错", (string)Call(bll.Get_CompanyCode(U, "x", "u"))["msg"]);
            Assert.Equal("fail", (string)Call(bll.Get_CustomerArea("nobodyD", P, "u"))["isok"]);
        }

        [Fact]
        public void Catalogue_ListsGoodsWithTheAreaPriceAndCategories()
        {
            Sql("insert into AreaInf(CustomerCode,Area,IsEnable) values(@p0,'D北区','是')", T);
            Sql(@"insert into Goods(CustomerCode,GoodsCode,GoodsName,SaleNewPrice,ProportionValue,IsEnable,ParentCagegoryID,ParentCagegoryName,CagegoryID,CategoryName,DictCode,DictContent,keyWord)
values(@p0,'DG1','D白菜',2.50,1,'是','DP9','D蔬菜','DC1','D叶菜','1','斤','baicai'),(@p0,'DG2','D菠菜',3.00,1,'是','DP9','D蔬菜','DC1','D叶菜','1','斤',''),
(@p0,'DG3','D苹果',5.00,1,'是','DP8','D水果','DC2','D果','1','斤',''),(@p0,'DG4','D旧菜',1.00,1,'否','DP9','D蔬菜','DC1','D叶菜','1','斤','')", T);
            Sql("insert into GoodsChangePriceInf(CustomerCode,GoodsCode,Area,UnitPrice) values(@p0,'DG1','D北区',2.20)", T);
            Sql("insert into GoodsCategory(CustomerCode,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,IsEnable,SecondSort) values(@p0,'DC1','D叶菜','DP9','D蔬菜','是',1)", T);
            Sql("insert into ThirdGoodsCategory(CustomerCode,ThirdCagegoryID,ThirdCategoryName,CagegoryID,IsEnable,ThirdSort) values(@p0,'DT1','D小白菜','DC1','是',1)", T);
            var bll = new MysqlBLL();
            var goods = Rows(Call(bll.Get_GoodsDetail_list(U, P, "D蔬菜", "u", "D北区", "")));
            Assert.Equal(new[] { "D白菜", "D菠菜" }, goods.Select(x => (string)x["GoodsName"]).OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal(2.2m, (decimal)goods.First(x => (string)x["GoodsCode"] == "DG1")["SalePrice"]);
            Assert.Equal("D北区_DG1_1_2.2", (string)goods.First(x => (string)x["GoodsCode"] == "DG1")["SignID"]);
            Assert.Equal("DG1", (string)Rows(Call(bll.Get_GoodsDetail_list(U, P, "", "u", "D北区", "baicai"))).Single()["GoodsCode"]);
            Assert.Equal("D叶菜", (string)Rows(Call(bll.Get_GoodsCategory_list(U, P, "D蔬菜", "")))[0]["CategoryName"]);
            Assert.Equal("D小白菜", (string)Rows(Call(bll.Get_ThirdGoodsCategory_list(U, P, "DC1", "")))[0]["ThirdCategoryName"]);
            Assert.Equal("无数据", (string)Call(bll.Get_GoodsCategory_list(U, P, "D没有", ""))["msg"]);
        }

        [Fact]
        public void Coupons_AreGrantedUntilTheStockRunsOutAndCounted()
        {
            Sql(@"insert into CouponAnnounce(CustomerCode,ActiveType,Isenable,CouponName,CouponType,EffectTimeType,BegDate,EndDate,DayNum,HourNum,MinuteNum,CouponNum)
values(@p0,'销售发放','是','D满减券','满金额减','时间段','2020-01-01','2099-01-01',0,0,0,1)", T);
            Sql("insert into ClientInfo(CustomerCode,ClientNo,ClientName,ClientArea) values(@p0,'DK1','D一号店','D南区'),(@p0,'DK2','D二号店','D南区')", T);
            var bll = new MysqlBLL();
            var coupon = Rows(Call(bll.Get_CouponAnnounce_List(U, P, "u"))).Single(x => (string)x["CouponName"] == "D满减券");
            string clients = "[{\"ClientNo\":\"DK1\",\"ClientName\":\"D一号店\"},{\"ClientNo\":\"DK2\",\"ClientName\":\"D二号店\"}]";
            var granted = Call(bll.Post_GrantCouponAnnounce(U, P, "u", "销售甲", (string)coupon["ID"], clients));
            Assert.Equal("DK1", (string)granted["result"]);
            var list = Call(bll.Get_CouponAnnounceGrant_List(U, P, "", "销售发放", DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Now.ToString("yyyy-MM-dd"), "D南区", "", 0, 10));
            Assert.Equal("已使用0/未使用1", (string)list["msg"]);
            Assert.Equal("DK1", (string)Rows(list).Single()["ClientNo"]);
            Assert.Empty(Rows(Call(bll.Get_CouponAnnounceGrant_List(U, P, "", "", "", "", "D北区", "", 0, 10))));
        }
    }
}
