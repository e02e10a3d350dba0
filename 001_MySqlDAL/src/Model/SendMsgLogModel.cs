/*
 * Log row for one sent text message: type, text, phone and AddTime, the only DateTime field here.
 */
using System;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 短信发送记录表
    /// </summary>
    public class SendMsgLogModel
    {
        public int ID { get; set; }
        /// <summary>
        /// 短信类型：1活动异常订单短信、2陈列组货短信、3高危商品订单预警推送短信
        /// </summary>
        public string MsgType { get; set; }
        public string MsgText { get; set; }
        public string MsgPhone { get; set; }
        public DateTime AddTime { get; set; }

    }
}
