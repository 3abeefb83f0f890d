/*
 * Renders text as a QR code bitmap at error-correction level Q, with its size set by the pixels
 * per module.
 */
using QRCoder;
using System.Drawing;

namespace OrderShell.Print
{
    public class Qr
    {
        /// <summary>
        /// 生成二维码图片
        /// </summary>
        /// <param name="text">二维码内容</param>
        /// <param name="pixelsPerModule">每个模块的像素数</param>
        public static Image TextToImage(string text, int pixelsPerModule)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            using (var code = new QRCode(data))
            {
                // The caller owns the returned image and is responsible for disposing it.
                return code.GetGraphic(pixelsPerModule);
            }
        }
    }
}
