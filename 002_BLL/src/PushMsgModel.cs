/*
 * Holds a push reply's errcode, errmsg and msgid, all as strings.
 */
namespace BLL
{
    // 推送模板消息返回类
    public class PushMsgModel
    {
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public string msgid { get; set; }
    }

}
