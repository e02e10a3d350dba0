using System;

namespace BLL.WeChat
{
    public class CreateUniqueCodeHelp
    {
        public CreateUniqueCodeHelp()
        {
        }

        private static object yasLock = new object();

        private static readonly Random yasRandom = new Random();

        /// <summary>
        /// 获取订单号   
        /// </summary>  
        /// <returns></returns>  
        public static string GetPayUniqueCode()
        {
            string code = "";
            // The lock only serializes callers in this process; uniqueness across servers is not
            // covered.
            lock (yasLock)
            {
                // One shared Random, used under the lock, so calls in the same tick draw
                // successive numbers from the same sequence.
                // Example: 20240101120000123 plus 0 to 99999, unpadded, so the length varies from
                // 18 to 22 characters.
                code = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ((int)(yasRandom.NextDouble() * 1000 * 100)).ToString();
            }
            return code;
        }
    }
}
