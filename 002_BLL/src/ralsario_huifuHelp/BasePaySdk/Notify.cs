/*
 * Reads the body of an incoming payment notification request and parses it as JSON into a
 * GraspPayData. The HTTP context passed to the constructor is kept for GetNotifyData.
 */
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
            Stream s = page.Request.InputStream;
            // Rewinds first so the whole body is read even if something earlier consumed the
            // stream.
            s.Seek(0, SeekOrigin.Begin);
            int count = 0;
            Byte[] buffer = new Byte[1024];
            Decoder decoder = Encoding.UTF8.GetDecoder();
            // Sized for the most characters 1024 bytes can decode to, so each decoded chunk fits.
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(1024)];
            StringBuilder builder = new StringBuilder();
            while ((count = s.Read(buffer, 0, 1024)) > 0)
            {
                // The decoder keeps partial multi-byte UTF-8 characters between 1024-byte chunks.
                builder.Append(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
            }
            s.Flush();
            // The request stream is closed here, so the body cannot be read again later in this
            // request.
            s.Close();
            s.Dispose();

            GraspPayData data = new GraspPayData();
            data.FromJson(builder.ToString());

            return data;
        }
    }
}
