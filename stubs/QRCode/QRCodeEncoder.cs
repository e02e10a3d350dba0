// Stands in for ThoughtWorks.QRCode's QRCodeEncoder (not served by NuGet): only the members
// BLL/OnlinePay/CreateQrCodeTools.cs calls; the QR encoding itself is done by NuGet QRCoder.
using System;
using System.Drawing;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { BYTE }
        public enum ERROR_CORRECTION { M }

        public ENCODE_MODE QRCodeEncodeMode { get; set; }
        /// <summary>Pixels per module.</summary>
        public int QRCodeScale { get; set; }
        /// <summary>QR version 1..40; 0 picks the smallest that fits.</summary>
        public int QRCodeVersion { get; set; }
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }
        public Color QRCodeBackgroundColor { get; set; }
        public Color QRCodeForegroundColor { get; set; }

        public Bitmap Encode(string content, Encoding encoding)
        {
            var ecc = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            // Byte mode: UTF-8 bytes when asked for, else QRCoder's ISO-8859-1.
            bool utf8 = QRCodeEncodeMode == ENCODE_MODE.BYTE && encoding is UTF8Encoding;
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, ecc, utf8, false, QRCodeGenerator.EciMode.Default, QRCodeVersion == 0 ? -1 : QRCodeVersion))
            using (var code = new QRCoder.QRCode(data))
            {
                return code.GetGraphic(QRCodeScale, QRCodeForegroundColor, QRCodeBackgroundColor, true);
            }
        }
    }
}
