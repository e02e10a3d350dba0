/*
 * Runs the web entry handler in-process on tenant TW's seeded categories, checking the JSON
 * answers, a wrong-password reply, the stored sort creator and 404s for paths that are not
 * callable methods.
 */
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Db;

namespace Tests
{
    /// <summary>The start's entry (003_Web), as a request reaches it: tenant TW, whose code is its interface account.</summary>
    public class WebEntryTests
    {
        static string Request(string path, string query)
        {
            var writer = new StringWriter();
            // Only the path after the fixed host and the query vary, and the response body goes
            // into writer.
            var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/" + path, query), new HttpResponse(writer));
            new Web.EntryHandler().ProcessRequest(context);
            // A 404 status becomes the string "404" so tests can compare it directly.
            return context.Response.StatusCode == 404 ? "404" : writer.ToString();
        }

        [Fact]
        public void Entry_BindsFieldsByNameAndAnswersTheMethodsJson()
        {
            // Only W1 and W2 are enabled; W3 is disabled.
            Sql("insert into Customer(CustomerCode) values('TW');insert into ParentGoodsCategory(CustomerCode,ParentCagegoryID,ParentCagegoryName,IsEnable,FirstSort) values('TW','W2','水果','是',2),('TW','W1','蔬菜','是',1),('TW','W3','停用','否',3)");
            var ok = Call(Request("GoodBLL/GetParentGoodsCategoryList", "username=TW&password=%3Cinterface-password%3E&userid=u"));
            Assert.Equal("ok", (string)ok["isok"]);
            // W1 (FirstSort 1) comes before W2 (FirstSort 2), and W3 is left out.
            Assert.Equal(new[] { "蔬菜", "水果" }, JArray.Parse((string)ok["result"]).Select(x => (string)x["ParentCagegoryName"]));
            Assert.Equal("接口账号密码有错", (string)Call(Request("GoodBLL/GetParentGoodsCategoryList", "username=TW&password=x"))["msg"]);
            Assert.Equal("ok", (string)Call(Request("GoodBLL/PostParentGoodsCategorySort", "username=TW&password=%3Cinterface-password%3E&UserName=staff&PostJson=[{'ParentCagegoryID':'W2','Sort':1,'MenuType':1}]"))["isok"]);
            // The Creator is staff, the UserName value, not the login TW.
            Assert.Equal("staff", One("select Creator from ParentGoodsCategoryCustomSort where CustomerCode='TW'"));
            Assert.Equal("404", Request("GoodBLL/NoSuchMethod", ""));
            // A missing method and a helper class path both answer 404.
            Assert.Equal("404", Request("DataHelper/ToInt", ""));
        }
    }
}
