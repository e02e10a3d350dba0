using System;

namespace BLL
{
    /// <summary>
    /// 微信token结构体
    /// </summary>
    public class Token
    {
        /// <summary>
        /// AccessToken
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// AccessToken有效截止时间
        /// </summary>
        public DateTime AccessTokenTimeOut { get; set; }

        /// <summary>
        /// 全局唯一票据
        /// </summary>
        public string JSApiTicket { get; set; }

        /// <summary>
        /// JSApiTicket有效截止时间
        /// </summary>
        public DateTime JSApiTicketTimeOut { get; set; }
    }
}
