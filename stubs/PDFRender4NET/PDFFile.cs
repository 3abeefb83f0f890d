// 替换品（replacement）：O2S PDFRender4NET 无法获得。这里只有 PDFHelper 用到的成员，
// 经由 Docnet.Core（pdfium）把页面渲染为位图，打印时用 PrintDocument 逐页按比例缩放到页边距以内。
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;
using O2S.Components.PDFRender4NET.Printing;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace O2S.Components.PDFRender4NET
{
    public class PDFFile : IDisposable
    {
        /// <summary>打印时渲染页面的分辨率</summary>
        private const double PrintDpi = 150;

        private readonly string _path;

        private PDFFile(string path)
        {
            _path = path;
            using (var reader = DocLib.Instance.GetDocReader(path, new PageDimensions(1)))
            {
                PageCount = reader.GetPageCount();
            }
        }

        public static PDFFile Open(string path)
        {
            return new PDFFile(path);
        }

        public int PageCount { get; }

        /// <summary>以 dpi 分辨率渲染第 pageIndex 页（从 0 开始），白色背景</summary>
        public Bitmap GetPageImage(int pageIndex, double dpi)
        {
            using (var reader = DocLib.Instance.GetDocReader(_path, new PageDimensions(dpi / 72)))
            using (var page = reader.GetPageReader(pageIndex))
            {
                int width = page.GetPageWidth();
                int height = page.GetPageHeight();
                byte[] bgra = page.GetImage(new NaiveTransparencyRemover());
                var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
                bitmap.UnlockBits(data);
                return bitmap;
            }
        }

        /// <summary>
        /// settings.PageScaling is never read here, so every page is scaled to fit the margins
        /// whatever mode is set. The library's PageScaling selects among scaling modes.
        /// </summary>
        public void Print(PDFPrintSettings settings)
        {
            int pageIndex = 0;
            using (var document = new PrintDocument())
            {
                document.PrinterSettings = settings.PrinterSettings;
                document.DocumentName = settings.DocumentName;
                if (settings.PaperSize != null)
                {
                    document.DefaultPageSettings.PaperSize = settings.PaperSize;
                }
                document.PrintPage += (sender, e) =>
                {
                    using (var image = GetPageImage(pageIndex, PrintDpi))
                    {
                        var bounds = e.MarginBounds;
                        float scale = Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height);
                        e.Graphics.DrawImage(image, bounds.X, bounds.Y, image.Width * scale, image.Height * scale);
                    }
                    e.HasMorePages = ++pageIndex < PageCount;
                };
                document.Print();
            }
        }

        public void Dispose()
        {
        }
    }
}
