/*
 * Wraps the PDFRender4NET library to render every page of a PDF file to separate image files and
 * to send a PDF to a named printer. Both methods open the file in a using block, so it is closed
 * once rendering or printing finishes or throws.
 */
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using O2S.Components.PDFRender4NET.Printing;

namespace OrderShell.Print
{
    public class PDFHelper
    {
        /// <summary>
        /// 将PDF文件转为图片
        /// </summary>
        /// <param name="pdfInputPath">PDF文件路径</param>
        /// <param name="imageOutputPath">图片输出路径</param>
        /// <param name="imageName">图片名</param>
        /// <param name="imageFormat">图片格式</param>
        /// <param name="definition">清晰度</param>
        public static void ConvertPDF2Image(
            string pdfInputPath,
            string imageOutputPath,
            string imageName,
            ImageFormat imageFormat,
            Definition definition
            )
        {
            using (var file = O2S.Components.PDFRender4NET.PDFFile.Open(pdfInputPath))
            {
                // CreateDirectory also creates missing parent folders; the check only skips the
                // call when the folder exists.
                if (!Directory.Exists(imageOutputPath))
                {
                    Directory.CreateDirectory(imageOutputPath);
                }

                for (int i = 0; i < file.PageCount; i++)
                {
                    // The resolution is the numeric value of definition times 56, so a value of 2
                    // renders each page at 112.
                    using (var bitmap = file.GetPageImage(i, (double)definition * 56))
                    {
                        // Pages are numbered from 1 in file names, and the extension is the
                        // ImageFormat's text, e.g. "receipt-1.Png" for page index 0 in PNG.
                        var path = Path.Combine(imageOutputPath, string.Format("{0}-{1}.{2}", imageName, i + 1, imageFormat));
                        bitmap.Save(path, imageFormat);
                    }
                }
            }
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="printerName">打印机名字</param>
        /// <param name="path">pdf文件路径</param>
        /// <param name="copies">打印份数</param>
        /// <param name="paperSize">纸张</param>
        /// <param name="margins">页边距</param>
        public static void Print(string printerName, string documentName, string path, short copies = 1, PaperSize paperSize = null, Margins margins = null)
        {
            using (var file = O2S.Components.PDFRender4NET.PDFFile.Open(path))
            {
                PrinterSettings printerSettings = new PrinterSettings();
                printerSettings.PrintToFile = false;
                printerSettings.PrinterName = printerName;
                printerSettings.Copies = copies;
                PDFPrintSettings printSettings = new PDFPrintSettings(printerSettings);
                // Each page is scaled up or down, keeping its aspect ratio, to fit inside the
                // printer margins.
                printSettings.PageScaling = PageScaling.FitToPrinterMarginsProportional;
                printSettings.DocumentName = documentName;

                // A null paper size or null margins leave the printer's defaults in place.
                if (paperSize != null)
                {
                    printSettings.PaperSize = paperSize;
                }
                if (margins != null)
                {
                    printerSettings.DefaultPageSettings.Margins = margins;
                }

                file.Print(printSettings);
            }
        }

    }
}
