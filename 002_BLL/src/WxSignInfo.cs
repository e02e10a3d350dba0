/*
 * Carries the app id, nonce string, timestamp and signature as four settable strings.
 */
namespace BLL
{
    // 用于调用JS接口使用
    public class WxSignInfo
    {
        public string appId { get; set; }
        public string noncestr { get; set; }
        public string timestamp { get; set; }
        public string signature { get; set; }
    }
}
