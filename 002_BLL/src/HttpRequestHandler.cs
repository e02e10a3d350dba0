/*
 * Sends HTTP requests to a URL and returns the response body as a UTF-8 string: GetUrl issues a
 * plain GET, GetUrlPost issues a POST with no body, and SendPostHttpRequest posts form-encoded
 * data.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace BLL
{
    public class HttpRequestHandler
    {
        public static string GetUrl(string url)
        {
            string strresult = "";//是一个String类型用来存返回值
            // A malformed url throws UriFormatException here, before any request is made.
            Uri httpURL = new Uri(url);
            HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(httpURL);
            // GetResponse throws WebException for error statuses, so an empty result means the
            // body itself was empty.
            using (HttpWebResponse HttpWResp = (HttpWebResponse)httpReq.GetResponse())
            {
                Stream respStream = HttpWResp.GetResponseStream();
                // The body is always decoded as UTF-8, whatever charset the server declares;
                // disposing the reader also closes respStream.
                using (StreamReader streamReader = new StreamReader(respStream, Encoding.UTF8))
                {
                    strresult = streamReader.ReadToEnd();
                }
            }
            return strresult;
        }

        public static string GetUrlPost(string url)
        {
            string strresult = "";//是一个String类型用来存返回值
            Uri httpURL = new Uri(url);
            HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(httpURL);
            // Only the method differs from GetUrl; no request body is written.
            httpReq.Method = "POST";
            using (HttpWebResponse HttpWResp = (HttpWebResponse)httpReq.GetResponse())
            {
                Stream respStream = HttpWResp.GetResponseStream();
                using (StreamReader streamReader = new StreamReader(respStream, Encoding.UTF8))
                {
                    strresult = streamReader.ReadToEnd();
                }
            }
            return strresult;
        }

        /// <summary>
        /// 向指定Url通过Post方式发送Http请求
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="requestData">The request data.</param>
        /// <returns>返回请求响应数据</returns>
        public static string SendPostHttpRequest(string url,string requestData)
        {
            WebRequest request = WebRequest.Create(url);
            request.Method = "POST";
            byte[] data = null;
            request.ContentType = "application/x-www-form-urlencoded";
            data = Encoding.UTF8.GetBytes(requestData);
            // ContentLength is the byte count, not the character count, and must be set before
            // GetRequestStream: "a=中" has 3 characters but 5 UTF-8 bytes.
            request.ContentLength = data.Length;
            // The body stream is closed before GetResponse, so the full payload is written before
            // the response is read.
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            string result = string.Empty;
            //发送请求并获取返回数据
            using (WebResponse response = request.GetResponse())
            {
                if (response != null)
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }

            return result;
        }
    }
}
