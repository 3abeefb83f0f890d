/*
 * Exposes printing, preview, printer queries and PDF conversion to the page, mostly by forwarding
 * calls to PrinterHelper, PDFHelper, InvoiceHelper and the print classes. Images cross between
 * page and program as base64 strings in both directions. Print calls pass their printer name
 * through GetPrinter before printing, and SetPrinters stores the page's chosen list in
 * LocalConfig.
 */
using CefSharp.WinForms;
using OrderShell.Print;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;

namespace OrderShell
{
    /// <summary>
    /// 注册为 _browser，网页通过它调用打印功能
    /// </summary>
    public class JSCallManager
    {
        private readonly MainForm _mainForm;
        private readonly ChromiumWebBrowser _browser;

        public JSCallManager(MainForm mainForm, ChromiumWebBrowser browser)
        {
            _mainForm = mainForm;
            _browser = browser;
        }

        public List<string> GetLocalPrinters()
        {
            return PrinterHelper.GetLocalPrinters();
        }

        public string GetPrinterStatus(string printerName)
        {
            return PrinterHelper.GetPrinterStatus(printerName).ToString();
        }

        public string GetSuitablePrinter(string[] printerNames)
        {
            return PrinterHelper.GetSuitablePrinter(printerNames);
        }

        public void SetPrinters(string[] printerNames)
        {
            // Replaces the stored list rather than merging into it, then saves at once; a null
            // array throws in ToList.
            LocalConfig.Current.Printers = printerNames.ToList();
            LocalConfig.Current.Save();
        }

        public void PrintInvoice(string xmlTemplate, string jsonData, string printerName, short copies)
        {
            new PrintInvoice(xmlTemplate, jsonData, GetPrinter(printerName), copies).Print();
        }

        /// <summary>
        /// 返回每页图片的 base64
        /// </summary>
        public string[] PreviewInvoice(string xmlTemplate, string jsonData)
        {
            // Pages are converted to base64 in the order they are generated, so index 0 is the
            // first page.
            return new PreviewInvoice(xmlTemplate, jsonData).Generate().Select(InvoiceHelper.ImageToBase64).ToArray();
        }

        public void PrintImage(string printerName, string documentName, string[] base64Images, short copies, bool landscape)
        {
            // ToList decodes every string up front, before any printing starts.
            var images = base64Images.Select(InvoiceHelper.Base64ToImage).ToList();
            new PrintImage(GetPrinter(printerName), documentName, images, copies, landscape).Print();
        }

        public void PrintPDF(string printerName, string documentName, string pdfPath, short copies)
        {
            PDFHelper.Print(GetPrinter(printerName), documentName, pdfPath, copies);
        }

        public void ConvertPDF2Image(string pdfPath, string outputPath, string imageName, Definition definition)
        {
            // The output is always PNG; definition picks a sharpness from One to Ten.
            PDFHelper.ConvertPDF2Image(pdfPath, outputPath, imageName, ImageFormat.Png, definition);
        }

        /// <summary>
        /// 未指定打印机时依次使用配置的打印机
        /// </summary>
        private string GetPrinter(string printerName)
        {
            // Null and empty names both fall back, but a name of only spaces is passed on as a
            // printer name.
            return string.IsNullOrEmpty(printerName) ? PrinterHelper.GetSuitablePrinter() : printerName;
        }
    }
}
