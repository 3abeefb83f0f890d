/*
 * Prints a caller-supplied list of images as one print job on a named printer, one image per page.
 * The constructor checks the list, applies the optional page settings and hooks the print events.
 * Calling Print then drives the PrintPage handler once per page, and _currentIndex, shared between
 * calls of that handler, picks the next image.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Drawing;
using System.Drawing.Imaging;
using OrderShell.Properties;
using System.Drawing.Printing;
using System.Windows;
using System.Drawing.Text;

namespace OrderShell.Print
{
    public class PrintImage
    {
        private PrintDocument _printDocument;
        /// <summary>
        /// Page order follows list order, and each image is disposed once its page is drawn.
        /// </summary>
        private List<Image> _images;
        private int _currentIndex;
        /// <param name="printerName">打印机名称</param>
        /// <param name="documentName">文档名称</param>
        /// <param name="images">待打印的图片</param>
        /// <param name="copies">打印份数</param>
        /// <param name="landscape">打印方向，true=横向，false=纵向</param>
        /// <param name="paperSize">打印纸张大小</param>
        /// <param name="margins">打印边距</param>
        public PrintImage(string printerName, string documentName, List<Image> images, short copies = 1,
            bool? landscape = null, PaperSize paperSize = null, Margins margins = null)
        {
            // Both checks mean every page request has at least one image to draw.
            if (images == null)
            {
                throw new ArgumentNullException("images");
            }
            if (images.Count < 1)
            {
                throw new ArgumentException("待打印图片数量至少为1", "images");
            }
            _images = images;
            _printDocument = new PrintDocument();
            _printDocument.PrinterSettings.PrinterName = printerName;
            _printDocument.DocumentName = documentName;
            _printDocument.PrinterSettings.Copies = copies;
            // A null argument leaves the printer's own default page setting in place.
            if (landscape != null)
            {
                _printDocument.DefaultPageSettings.Landscape = landscape.Value;
            }
            if (paperSize != null)
            {
                _printDocument.DefaultPageSettings.PaperSize = paperSize;
            }
            if (margins != null)
            {
                _printDocument.DefaultPageSettings.Margins = margins;
            }
            _printDocument.BeginPrint += _printDocument_BeginPrint;
            _printDocument.PrintPage += _printDocument_PrintPage;
            _printDocument.EndPrint += _printDocument_EndPrint;
        }

        private void _printDocument_BeginPrint(object sender, PrintEventArgs e)
        {

        }
        private void _printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            var g = e.Graphics;
            var image = _images[_currentIndex];
            // Scales the whole image to fill the printable area's width and height, so the aspect
            // ratio is not kept.
            g.DrawImage(image, new Rectangle(0, 0, (int)g.VisibleClipBounds.Width, (int)g.VisibleClipBounds.Height),
                new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
            // After this, the caller's image objects can no longer be used.
            image.Dispose();
            // For three images, the first two pages set HasMorePages true and the third sets it
            // false.
            e.HasMorePages = ++_currentIndex < _images.Count;
        }
        private void _printDocument_EndPrint(object sender, PrintEventArgs e)
        {
        }
        public void Print()
        {
            _printDocument.Print();
        }

        /// <summary>
        /// Result is in hundredths of an inch, truncated: 2.54 cm gives 100 and 1 cm gives 39.
        /// </summary>
        private int CmToInch(double cm)
        {
            return (int)((cm / 2.54) * 100);
        }
    }
}
