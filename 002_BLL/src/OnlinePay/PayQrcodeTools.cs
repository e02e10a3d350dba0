/*
 * Makes a payment QR code image for a URL and reports its public URL and a formatted expiry
 * through the ReturnModel. Images are stored under CustomerCode/QrcodePay/TicketCode/ and named
 * after lsh with a .jpg extension.
 */
using Newtonsoft.Json;

namespace BLL.OnlinePay
{
    public static class PayQrcodeTools
    {
        public static void GetQrCodeInfo(string url, string CustomerCode, string TicketCode, string lsh, string time_expire, ReturnModel md)
        {

            string lastFilePath = CustomerCode + "/QrcodePay/" + TicketCode + "/";
            string FileName = lsh + ".jpg";

            (bool flag, string src) = CreateQrCodeTools.CreateQrCode(url, lastFilePath, FileName);

            if (flag)
            {
                var QrPath = PathTools.GetHttpUrl(src);

                var expire_time = "";
                // time_expire is read as yyyyMMddHHmmss, so it needs at least 14 characters; it
                // becomes yyyy-MM-dd HH:mm:ss, and an empty string leaves the expiry blank.
                if (time_expire != "")
                {
                    expire_time = time_expire.Substring(0, 4) + "-" + time_expire.Substring(4, 2) + "-" + time_expire.Substring(6, 2)
                           + " " + time_expire.Substring(8, 2) + ":" + time_expire.Substring(10, 2) + ":" + time_expire.Substring(12, 2);
                }


                Tools.MD_OK(md, QrPath, expire_time);
            }
            else
            {
                Tools.MD_fail(md, "生成二维码失败", "");
            }
        }

    }
}
