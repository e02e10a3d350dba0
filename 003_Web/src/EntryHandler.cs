/*
 * Dispatches /{class}/{method} requests to a string-returning public instance method of a listed
 * BLL class, binds request fields to its parameters by name, and writes the result as JSON. The
 * gateway's payment notification path is handled before routing. Among overloads, the one with the
 * most parameters present in the request wins, and each call gets a fresh service instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using BLL.ralsario_huifuHelp.BasePaySdk;
using MySqlDAL;

namespace Web
{
    /// <summary>
    /// 接口入口：/{类名}/{方法名}，表单或查询字段按参数名传入 BLL 的公开方法，原样返回其字符串
    /// </summary>
    public class EntryHandler : IHttpHandler
    {
        private static readonly string[] Services = { "MysqlBLL", "CustomerBLL", "GoodBLL", "WxHelpBLL" };

        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            // "/CustomerBLL/Get_HomeNotice" gives two parts; any other segment count ends in 404.
            string[] parts = context.Request.Path.Trim('/').Split('/');
            // This is checked first because this path would otherwise fail the class lookup and
            // return 404.
            if (context.Request.Path.EndsWith("/OpenWebservice.asmx/ZsAndHfPayNotifty"))
            {
                context.Response.Write(PayNotify(context));
                return;
            }
            Type service = parts.Length == 2 && Services.Contains(parts[0]) ? Type.GetType("BLL." + parts[0] + ", BLL") : null;
            // Ties keep reflection order, since OrderByDescending is stable.
            MethodInfo method = service == null ? null : service.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == parts[1] && m.ReturnType == typeof(string))
                .OrderByDescending(m => m.GetParameters().Count(p => Field(context, p) != null))
                .FirstOrDefault();
            if (method == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            // Absent fields become the parameter's default, for example 0 for an int without one.
            object[] args = method.GetParameters().Select(p => Bind(p, Field(context, p))).ToArray();
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.Write((string)method.Invoke(Activator.CreateInstance(service), args));
        }

        /// <summary>
        /// 支付网关异步通知：按商户私有域（下单时的 mer_priv）向网关查询该流水，已支付则入账
        /// </summary>
        private static string PayNotify(HttpContext context)
        {
            GraspPayData data = new Notify(new HttpContextWrapper(context)).GetNotifyData();
            var priv = data.getDic(DataHelper.ToStringNew(data.GetValue("mer_priv")));
            // The outcome of this order query is the body returned to the gateway.
            return new BLL.WxHelpBLL().QueryOrder(priv["CustomerCode"], BLL.Tools.InterfacePassword, "",
                DataHelper.ToStringNew(data.GetValue("req_date")), priv["lsh"], priv["TicketCode"], "通知");
        }

        /// <summary>
        /// 表单或查询字段；字段名不分大小写，同名的参数（如 username 与 UserName）按参数顺序依次取值
        /// </summary>
        private static string Field(HttpContext context, ParameterInfo p)
        {
            // Counts earlier parameters with the same name, ignoring case: for (username,
            // UserName) the second reads value index 1. Form values shadow the query string.
            int index = p.Member is MethodBase m ? m.GetParameters().Take(p.Position).Count(x => string.Equals(x.Name, p.Name, StringComparison.OrdinalIgnoreCase)) : 0;
            string[] values = context.Request.Unvalidated.Form.GetValues(p.Name) ?? context.Request.Unvalidated.QueryString.GetValues(p.Name);
            return values != null && index < values.Length ? values[index] : null;
        }

        private static object Bind(ParameterInfo p, string value)
        {
            if (value == null)
            {
                return p.HasDefaultValue ? p.DefaultValue : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
            }
            // Non-convertible text, such as "abc" for an int, throws.
            return Convert.ChangeType(value, p.ParameterType, CultureInfo.InvariantCulture);
        }
    }
}
