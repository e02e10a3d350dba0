/*
 * Translates a payment trade_type code into a Chinese label for display.
 */
namespace BLL.OnlinePay
{
    public static class PayEqTypeNote
    {
        /// <summary>
        /// 返回中文的支付方式
        /// </summary>
        /// <param name="trade_type"></param>
        /// <returns></returns>
        public static string HF_GetPayEqTypeCn(string trade_type)
        {
            // Any code not listed below, including null, keeps this default WeChat label; for
            // example "A_JSAPI" gives the Alipay JS label.
            string device_info_cn = "微信";
            switch (trade_type)
            {
                case "T_JSAPI":
                    device_info_cn = "微信公众号";
                    break;
                case "T_MINIAPP":
                    device_info_cn = "微信小程序";
                    break;
                case "A_JSAPI":
                    device_info_cn = "支付宝JS";
                    break;
            }
            return device_info_cn;
        }
    }
}
