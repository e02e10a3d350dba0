/*
 * Record of one template message push: customer, template name and text, result and message, time,
 * pushing user, PushOpenid and receiving user. Every field is a string, PushTime included.
 */
namespace MySqlDAL.Model
{
    public class CompanyWxMsgPushResultTableModel
    {
        public string CustomerCode
        {
            get; set;
        }
        public string MouldName
        {
            get; set;
        }
        public string MouldValueCn
        {
            get; set;
        }

        public string PushResult
        {
            get; set;
        }
        public string PushMsg
        {
            get; set;
        }
        public string PushTime
        {
            get; set;
        }
        public string PushUser
        {
            get; set;
        }
        public string PushOpenid
        {
            get; set;
        }
        public string ReciverUser
        {
            get; set;
        }
    }
}
