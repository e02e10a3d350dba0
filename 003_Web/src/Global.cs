using System;
using System.Web;

namespace Web
{
    /// <summary>
    /// 站点启动：日志只需加载一次
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            MySqlDAL.LogNet.LogNetAutoOpen();
        }
    }
}
