/*
 * Checks the pay QR helper in both directions: a URL holding a query string and non-ASCII text is
 * written as a JPEG under the tenant, staff and ticket folders and decodes back unchanged with the
 * expiry stamp reformatted, while a null URL yields a failure result.
 */
using System.Drawing;
using System.IO;
using System.Web;
using BLL;
using BLL.OnlinePay;
using Xunit;
using ZXing;

namespace Tests
{
    public class OutsideTests
    {
        [Fact]
        public void PayQrcode_WritesAQrImageOfTheUrlAndFormatsTheExpiry()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1:8080/x", ""), new HttpResponse(TextWriter.Null));
            string url = "https://pay.invalid/HF01/20260101P1?amt=12.50&备注=收款";
            var md = new ReturnModel();

            PayQrcodeTools.GetQrCodeInfo(url, "C01", "XS01", "P1", "20260101123000", md);

            Assert.Equal(Returnkey.ok, md.isok);
            Assert.Equal("https://127.0.0.1/UploadFile/C01/QrcodePay/XS01/P1.jpg", md.result);
            Assert.Equal("2026-01-01 12:30:00", md.msg);
            using (var img = new Bitmap(System.AppDomain.CurrentDomain.BaseDirectory + "/UploadFile/C01/QrcodePay/XS01/P1.jpg"))
            {
                Assert.Equal(url, new BarcodeReader().Decode(img)?.Text);
            }
        }

        [Fact]
        public void PayQrcode_FailsWithoutAUrl()
        {
            var md = new ReturnModel();
            PayQrcodeTools.GetQrCodeInfo(null, "C01", "XS01", "P2", "", md);
            Assert.Equal(Returnkey.fail, md.isok);
            Assert.Equal("生成二维码失败", md.msg);
        }
    }
}
