/*
 * Holds the five string parameters that a WeChat in-page payment call takes, named to match its
 * keys.
 */
namespace MySqlDAL.CommonModel
{
    public class OnLinePayModel
    {
        public string timeStamp { get; set; }  //时间戳（单位：秒）
        public string nonceStr { get; set; }   //随机串，长度为32个字符以下
        public string package { get; set; }    //统一下单接口返回的 prepay_id 参数值，提交格式如：prepay_id=***
        public string signType { get; set; }   //签名方式
        public string paySign { get; set; }    //签名，具体签名方案参见微信公众号支付帮助文档
    }
}
