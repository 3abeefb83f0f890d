/*
 * Shared drawing settings and helpers for receipt images: a configured Graphics over an image
 * cleared to a background color, JPEG encoder lookup and quality parameters, and conversion
 * between images and base64 text. ImageToBase64 chains GetEncoderParameters, GetImageCodecInfo and
 * DisposeEncoderParameters, saving the image as JPEG at quality 100 into memory and
 * base64-encoding the bytes. Base64ToImage strips a data-URL prefix, decodes the rest and leaves
 * the backing stream open with the returned image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace OrderShell.Print
{
    public class InvoiceHelper
    {
        public static readonly string FontFamily = "Microsoft YaHei";

        public static readonly Color BrushColor = Color.Black;

        public static readonly int BorderWidth = 1;

        /// <summary>
        /// 预览时小票背景色（鲜艳）
        /// </summary>
        public static readonly Color PreviewBackgroundColor = Color.FromArgb(255, 179, 238);

        /// <summary>
        /// 打印时小票背景色（白色）
        /// </summary>
        public static readonly Color PrintBackgroundColor = Color.White;

        /// <summary>
        /// Returns a Graphics the caller must dispose. The text, smoothing, compositing and
        /// interpolation modes apply to everything drawn with it later, and Clear fills the whole
        /// image first, typically with PreviewBackgroundColor or PrintBackgroundColor.
        /// </summary>
        public static Graphics GetGraphics(Image image, Color color)
        {
            Graphics graphic = Graphics.FromImage(image);
            graphic.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            graphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            graphic.Clear(color);

            return graphic;
        }

        /// <summary>
        /// Scans the installed GDI+ encoders for an exact match on the MIME string, such as
        /// "image/jpeg", and throws rather than returning null when none matches.
        /// </summary>
        public static ImageCodecInfo GetImageCodecInfo(string mimeType)
        {
            ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo ici in info)
            {
                if (ici.MimeType == mimeType)
                    return ici;
            }

            throw new Exception("未找到对应的编码器");
        }

        /// <summary>
        /// Builds a one-entry Quality parameter; ImageToBase64 passes 100, the top of the 0–100
        /// JPEG quality range.
        /// </summary>
        public static EncoderParameters GetEncoderParameters(long value)
        {
            EncoderParameters ep = new EncoderParameters(1);
            ep.Param[0] = new EncoderParameter(Encoder.Quality, value);

            return ep;
        }

        /// <summary>
        /// Disposes each parameter and then the container, swallowing any exception so that cleanup
        /// inside a finally block cannot replace the caller's own exception.
        /// </summary>
        public static void DisposeEncoderParameters(EncoderParameters parameters)
        {
            if (parameters == null)
                return;

            try
            {
                foreach (var item in parameters.Param)
                {
                    item.Dispose();
                }

                parameters.Dispose();
            }
            catch { }
        }


        public static Image Base64ToImage(string base64)
        {
            // Each Replace removes one known prefix wherever it occurs, and text without a prefix
            // passes through unchanged. Convert.FromBase64String throws FormatException on
            // anything that is not valid base64, before any stream is created.
            base64 = base64.Replace("data:image/png;base64,", "").Replace("data:image/jgp;base64,", "").Replace("data:image/jpg;base64,", "").Replace("data:image/jpeg;base64,", ""); //将base64头部信息替换
            byte[] bytes = Convert.FromBase64String(base64);

            MemoryStream memory = null;
            try
            {
                memory = new MemoryStream(bytes);
                return Image.FromStream(memory);
            }
            catch
            {
                // GDI+ expects the stream behind an image from FromStream to stay open while the
                // image is used, so the stream is disposed only when no image is made.
                memory?.Dispose();
                throw;
            }
        }

        public static string ImageToBase64(Image image)
        {
            EncoderParameters parameters = null;
            MemoryStream memory = null;
            try
            {
                memory = new MemoryStream();
                parameters = GetEncoderParameters(100);
                // The output is always JPEG, whatever the source format, so any transparency in
                // the image is not kept.
                image.Save(memory, GetImageCodecInfo("image/jpeg"), parameters);

                byte[] bytes = memory.ToArray();

                return Convert.ToBase64String(bytes);
            }
            finally
            {
                memory?.Dispose();
                DisposeEncoderParameters(parameters);
            }
        }
    }
}
