// 替换品（replacement）：O2S PDFRender4NET 的打印设置，只有 PDFHelper 用到的成员。
using System.Drawing.Printing;

namespace O2S.Components.PDFRender4NET.Printing
{
    /// <summary>页面缩放方式：PDFFile.Print 总是按比例缩放到页边距以内</summary>
    public enum PageScaling
    {
        FitToPrinterMarginsProportional
    }

    public class PDFPrintSettings
    {
        public PDFPrintSettings(PrinterSettings printerSettings)
        {
            PrinterSettings = printerSettings;
        }

        public PrinterSettings PrinterSettings { get; }
        public PageScaling PageScaling { get; set; }
        public string DocumentName { get; set; }
        public PaperSize PaperSize { get; set; }
    }
}
