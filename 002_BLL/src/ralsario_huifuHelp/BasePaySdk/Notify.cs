using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace BLL.ralsario_huifuHelp.BasePaySdk
{
    /// <summary>
    /// 通用支付接口异步通知RQ/RS基类
    /// </summary>
    public class Notify
    {
        private HttpContextBase page { get; set; }

        /// <summary>
        /// 通知处理类构造函数
        /// </summary>
        /// <param name="page"></param>
        public Notify(HttpContextBase page)
        {
            this.page = page;
        }

        /// <summary>
        /// 接收从后台POST过来的数据
        /// </summary>
        public GraspPayData GetNotifyData()
        {
            // Rewinds first because the request stream may already have been read by the pipeline.
            Stream s = page.Request.InputStream;
            s.Seek(0, SeekOrigin.Begin);
            int count = 0;
            Byte[] buffer = new Byte[1024];
            StringBuilder builder = new StringBuilder();
            while ((count = s.Read(buffer, 0, 1024)) > 0)
            {
                // Decoding each 1024-byte chunk separately can split a multi-byte UTF-8 character
                // at a chunk edge.
                builder.Append(Encoding.UTF8.GetString(buffer, 0, count));
            }
            s.Flush();
            // Closes the request input stream, so later readers of this request cannot reread the
            // body.
            s.Close();
            s.Dispose();

            GraspPayData data = new GraspPayData();
            // An empty body deserializes to null and the foreach in FromJson then throws.
            data.FromJson(builder.ToString());

            return data;
        }
    }
}
