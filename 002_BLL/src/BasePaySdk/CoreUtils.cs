/*
 * Helpers for the payment SDK: an MD5 hex digest of UTF-8 text, reading a whole file into a byte
 * array, building a sorted key=value&key=value string from a parameter dictionary, and console
 * logging that prints only while BasePay.debug is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BasePaySdk
{
    public class CoreUtils
    {
        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetMD5Hash(string str)
        {
            StringBuilder sb = new StringBuilder();

            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                int count = hashBytes.Length;
                for (int i = 0; i < count; i++)
                {
                    // X2 gives two uppercase hex digits per byte, so the 16-byte digest becomes a
                    // 32-character uppercase string.
                    sb.Append(hashBytes[i].ToString("X2"));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// 将Filestream流转换未字节
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static byte[] File2Bytes(string FilePath)
        {
            if (!File.Exists(FilePath))
            {
                // A missing file yields an empty array rather than an exception, so callers can't
                // tell it apart from an empty file.
                return new byte[0];
            }

            FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
            byte[] binary_data = new Byte[fs.Length];
            fs.Read(binary_data, 0, Convert.ToInt32(fs.Length));

            fs.Close();

            return binary_data;
        }

        /// <summary>
        /// 将字典的key按照ascii码排序，拼接成key=value&amp;key=value的串返回。
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        public static string getOrignalString(Dictionary<string, Object> dict)
        {
            // Ordinal ordering compares character codes, so uppercase keys sort before lowercase:
            // {b=1, A=2, a=3} becomes "A=2&a=3&b=1". Values are appended with ToString, so a null
            // value gives "key=".
            Dictionary<string, Object> sortParams = dict.OrderBy(p => p.Key, StringComparer.Ordinal).ToDictionary(o => o.Key, o => o.Value);
            StringBuilder sBuilder = new StringBuilder("");
            foreach (var param in sortParams)
            {
                sBuilder.Append(param.Key).Append("=").Append(param.Value).Append("&");
            }

            string str;
            //获取排序后的串
            if (sBuilder.Length == 0)
            {
                str = "";
            }
            else
            {
                //主串需要在回调验签中使用，需要去除末尾的&
                sBuilder.Remove(sBuilder.Length - 1, 1);
                str = sBuilder.ToString();
            }

            return str;
        }

        public static void Log(string message)
        {
            if (BasePaySdk.BasePay.debug)
            {
                Console.WriteLine(message);
            }
        }
    }
}
