/*
 * Fields of the WeChat web authorization token response, named as its JSON keys; only unionid
 * defaults to an empty string.
 */
namespace MySqlDAL.CommonModel
{
    public class WxH5InfoModel
    {
        /// <summary>
        /// 授权凭证
        /// </summary>
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public string openid { get; set; }
        public string scope { get; set; }
        public string unionid { get; set; } = "";
    }
}
