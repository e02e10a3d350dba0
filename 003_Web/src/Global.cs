/*
 * At application start, opens logging and calls CustomerBLL.InitReadis with an empty customer
 * code.
 */
using System;
using System.Web;

namespace Web
{
    /// <summary>
    /// 站点启动：日志只需加载一次；订阅 Redis 键过期事件（订单到期自动处理）
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            MySqlDAL.LogNet.LogNetAutoOpen();
            new BLL.CustomerBLL().InitReadis("");
        }
    }
}
