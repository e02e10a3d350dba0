/*
 * Renders a URL as a black-on-white QR code bitmap and saves it under the upload folder, returning
 * the image's site-relative path. PathTools.GetFileSavePath builds and creates the folder first,
 * and the image is then written there under the given file name. A failure of the folder step, or
 * any exception while encoding or saving, yields (false, "").
 */
using System;
using System.Text;

namespace BLL.OnlinePay
{
    public class CreateQrCodeTools
    {
        /// <summary>
        /// 生成二维码
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static (bool flag, string src) CreateQrCode(string url, string lastFilePath, string FileName)
        {
            try
            {
                ThoughtWorks.QRCode.Codec.QRCodeEncoder encoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
                encoder.QRCodeEncodeMode = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ENCODE_MODE.BYTE;
                // Each QR module is drawn 4 pixels wide, and medium error correction lets a partly
                // damaged code still be read.
                encoder.QRCodeScale = 4;
                encoder.QRCodeVersion = 0;
                encoder.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.M;
                encoder.QRCodeBackgroundColor = System.Drawing.Color.White;
                encoder.QRCodeForegroundColor = System.Drawing.Color.Black;

                string data = url;
                System.Drawing.Bitmap img = encoder.Encode(data, Encoding.UTF8);

                (bool flag, string src, string fullSrc) = PathTools.GetFileSavePath(lastFilePath);

                if (flag)
                {
                    // The file name is appended directly, so lastFilePath must end with a slash
                    // for the file to land inside the folder.
                    string imgPath = fullSrc + FileName;
                    img.Save(imgPath);

                    // Example: "/UploadFile/" + lastFilePath + FileName, relative to the site root
                    // and ready for PathTools.GetHttpUrl.
                    return (true, src + FileName);
                }
                return (false, "");

            }
            catch (Exception)
            {
                return (false, "");
            }
        }

    }
}
