/*
 * Exercises preview and printing through the JSCallManager that MainForm registers with CefSharp
 * as "_browser", calling it the way the web page would. One Page fixture starts the shell once for
 * the whole class and answers the quit question when the class is done. Previews are checked by
 * decoding the returned base64 images and measuring the share of dark pixels in fixed regions.
 * Prints go to the CUPS printer PDF, and Printed waits for the new file in ~/PDF before pdfinfo,
 * pdftotext or pdftoppm inspect it. Data pads the sample invoice to a chosen row count so that
 * page breaks can be tested.
 */
using Newtonsoft.Json.Linq;
using OrderShell;
using OrderShell.Print;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>网页的一方：调用 MainForm 注册的 _browser 对象，打印到 CUPS-PDF 打印机 PDF</summary>
    public class PrintTests : IClassFixture<PrintTests.Page>
    {
        /// <summary>
        /// xUnit creates a single Page for all tests of this class and disposes it after the last
        /// one, so every test shares one running MainForm.
        /// </summary>
        public class Page : IDisposable
        {
            public readonly Shell Shell = Shell.Start();

            /// <summary>
            /// Looks the object up by name in CefSharp's JavascriptObjectRepository. The cast
            /// requires that MainForm registered a JSCallManager under "_browser".
            /// </summary>
            public JSCallManager Browser => (JSCallManager)Shell.Browser.JavascriptObjectRepository.Objects["_browser"];

            public void Dispose()
            {
                // Answering "退出程序" closes the form, which lets the shell's UI thread end.
                Shell.Close("退出程序");
            }
        }

        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// This is the folder where the tests expect CUPS-PDF to write each printed job. Printed
        /// watches it for new files.
        /// </summary>
        static readonly string PdfFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        /// <summary>
        /// The template is read once. Tests that need a variant edit a copy with string replacement
        /// and leave this one untouched.
        /// </summary>
        static readonly string Template = File.ReadAllText(Path.Combine(Bin, "data", "invoice.xml"));
        readonly JSCallManager _browser;

        public PrintTests(Page page)
        {
            _browser = page.Browser;
        }

        /// <summary>发票数据，明细补足到 rows 行</summary>
        static string Data(int rows)
        {
            // The file is parsed again on every call, so rows added for one call never carry over
            // to the next. If the file already has at least rows lines, nothing is added or
            // removed. For example, with 2 rows in the file and rows = 4, rows "3" and "4" are
            // appended.
            var json = JObject.Parse(File.ReadAllText(Path.Combine(Bin, "data", "invoice.json")));
            var data = (JArray)json["body"]["data"];
            while (data.Count < rows)
            {
                // The number and name come from data.Count + 1, read before the Add. This means
                // numbering continues after the rows already in the file.
                data.Add(new JObject { ["no"] = (data.Count + 1).ToString(), ["name"] = "Item" + (data.Count + 1), ["qty"] = "1", ["amount"] = "1.00" });
            }
            return json.ToString();
        }

        /// <summary>执行 print，等到 CUPS-PDF 写出新的 PDF，返回其路径</summary>
        static string Printed(Action print)
        {
            Directory.CreateDirectory(PdfFolder);
            // The snapshot taken before printing ensures that only files created by this print are
            // counted.
            var before = Directory.GetFiles(PdfFolder);
            print();
            // This polls up to 300 times at 100 ms, about 30 seconds. A new file is not enough by
            // itself, because the loop also waits until `lpstat -o PDF` prints nothing, meaning no
            // job is still queued. Single() throws if more than one file appeared.
            for (int i = 0; i < 300; i++)
            {
                Thread.Sleep(100);
                var added = Directory.GetFiles(PdfFolder).Except(before).ToArray();
                if (added.Length > 0 && Shell.Run("lpstat", "-o PDF").Trim() == "") return added.Single();
            }
            throw new TimeoutException("no PDF printed");
        }

        static int Pages(string pdf)
        {
            // pdfinfo prints a line such as "Pages:          3". Substring(6) skips the six
            // characters of "Pages:", and Trim leaves "3".
            var line = Shell.Run("pdfinfo", "\"" + pdf + "\"").Split('\n').First(l => l.StartsWith("Pages:"));
            return int.Parse(line.Substring(6).Trim());
        }

        static Bitmap[] Preview(JSCallManager browser, string template, string data)
        {
            // PreviewInvoice returns one base64 image per page, decoded here in order. Each
            // MemoryStream stays open because a GDI+ Bitmap needs its stream for as long as it
            // lives.
            return browser.PreviewInvoice(template, data).Select(s => new Bitmap(new MemoryStream(Convert.FromBase64String(s)))).ToArray();
        }

        /// <summary>区域内深色像素的比例</summary>
        static double Dark(Bitmap image, int x, int y, int width, int height)
        {
            // This counts pixels whose HSB brightness is below 0.5 in the half-open rectangle [x,
            // x+width) × [y, y+height) and returns that count over the area. For example, 2000
            // dark pixels in 75×75 gives about 0.36. The rectangle must lie inside the image, or
            // GetPixel throws. A zero-sized rectangle gives 0/0, which is NaN.
            int dark = 0;
            for (int i = x; i < x + width; i++)
                for (int j = y; j < y + height; j++)
                    if (image.GetPixel(i, j).GetBrightness() < 0.5) dark++;
            return (double)dark / (width * height);
        }

        static string Png(Color color, bool dataUri)
        {
            // The image is a single-colour 40×30 PNG. With dataUri it carries the
            // "data:image/png;base64," prefix, so tests can feed both forms.
            using (var bitmap = new Bitmap(40, 30))
            using (var g = Graphics.FromImage(bitmap))
            using (var memory = new MemoryStream())
            {
                g.Clear(color);
                bitmap.Save(memory, ImageFormat.Png);
                return (dataUri ? "data:image/png;base64," : "") + Convert.ToBase64String(memory.ToArray());
            }
        }

        /// <summary>
        /// Single() already requires a 3-row invoice to preview as exactly one 800×1100 page. The
        /// regions below are then sampled for content, and 50 rows must make three pages.
        /// </summary>
        [Fact]
        public void PreviewInvoice_DrawsOnePage_LongInvoiceThreePages()
        {
            var page = Preview(_browser, Template, Data(3)).Single();
            Assert.Equal(new Size(800, 1100), page.Size);
            // 页边距 20：页眉标题、二维码、表头、第一行明细、合计行、页脚
            Assert.True(Dark(page, 260, 35, 200, 25) > 0.02);
            // The 75×75 square at x 660 needs over 30% dark pixels, a far higher threshold than
            // the text regions.
            Assert.True(Dark(page, 660, 45, 75, 75) > 0.3);
            Assert.True(Dark(page, 85, 188, 100, 15) > 0.02);
            Assert.True(Dark(page, 85, 213, 100, 15) > 0.02);
            Assert.True(Dark(page, 21, 643, 58, 17) > 0.02);
            Assert.True(Dark(page, 30, 677, 100, 15) > 0.02);
            Assert.Equal(3, Preview(_browser, Template, Data(50)).Length);
        }

        [Fact]
        public void PrintInvoice_PrintsOnePdfPage_LongInvoiceThreePages()
        {
            var pdf = Printed(() => _browser.PrintInvoice(Template, Data(3), "PDF", 1));
            Assert.Equal(1, Pages(pdf));
            // The "-" argument makes pdftotext write to standard output, which Run returns.
            var text = Shell.Run("pdftotext", "\"" + pdf + "\" -");
            // Mono 打印时文字位置按 100/72 放大（线条不变），右侧几列的文字落在纸外
            foreach (var expected in new[] { "销售单 XS0001", "Apple", "Cherry", "合计" }) Assert.Contains(expected, text);
            // Going through CUPS-PDF, 50 rows must make a three-page PDF, matching the preview
            // count.
            Assert.Equal(3, Pages(Printed(() => _browser.PrintInvoice(Template, Data(50), "PDF", 1))));
        }

        [Fact]
        public void EmptyPrinterName_TakesConfiguredPrinter_ErrorWithoutOne()
        {
            _browser.SetPrinters(new[] { "PDF" });
            // _current is a private static field of LocalConfig. It is set to null by reflection,
            // so that LocalConfig.Current is read after the field has been emptied, not from an
            // object already held there.
            var current = typeof(LocalConfig).GetField("_current", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            current.SetValue(null, null);
            Assert.Equal(new[] { "PDF" }, LocalConfig.Current.Printers);
            // An empty printer name falls back to the configured printer PDF, which must produce a
            // one-page PDF.
            Assert.Equal(1, Pages(Printed(() => _browser.PrintInvoice(Template, Data(3), "", 1))));

            // After the list is emptied, an empty name has no printer to fall back on. The call
            // must throw a plain Exception with this message.
            _browser.SetPrinters(new string[0]);
            var error = Assert.Throws<Exception>(() => _browser.PrintInvoice(Template, Data(3), "", 1));
            Assert.Equal("请先配置打印机", error.Message);
        }

        [Fact]
        public void PrintImage_PrintsAPageAnImage_RefusesNone()
        {
            // One image is passed with a data URI prefix and one without. Two pages are expected,
            // one per image.
            var pdf = Printed(() => _browser.PrintImage("PDF", "images", new[] { Png(Color.Red, true), Png(Color.Blue, false) }, 1, false));
            Assert.Equal(2, Pages(pdf));
            // An empty image array is refused with an ArgumentException before anything is
            // printed.
            var error = Assert.Throws<ArgumentException>(() => _browser.PrintImage("PDF", "images", new string[0], 1, false));
            Assert.StartsWith("待打印图片数量至少为1", error.Message);
        }

        [Fact]
        public void PrintPDF_FitsPagesToMargins_ConvertPDF2Image_WritesAPngAPage()
        {
            var source = Path.Combine(Bin, "data", "two-pages.pdf");
            var pdf = Printed(() => _browser.PrintPDF("PDF", "two-pages", source, 1));
            Assert.Equal(2, Pages(pdf));
            // 源文件每页整页涂黑。每英寸 10 像素：A4 纸宽 83，默认页边距 1 英寸（10 像素），按比例缩放后
            // 黑色恰好占满页边距以内的宽度（10..73），高度按比例到 99 为止
            var prefix = Path.Combine(Path.GetTempPath(), "printed-" + Guid.NewGuid().ToString("N"));
            // pdftoppm renders only page 1 at 10 dpi to PNG. The Guid in the prefix makes the glob
            // below match this run's file alone.
            Shell.Run("pdftoppm", "-r 10 -f 1 -l 1 -png \"" + pdf + "\" " + prefix);
            var png = Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(prefix) + "*.png").Single();
            using (var page = new Bitmap(png))
            {
                // The interior 12..70 × 12..95 must be almost all black. The checks leave one to
                // two pixels of slack around the edges at 10, 73 and 99 for rounding.
                Assert.True(Dark(page, 12, 12, 59, 84) > 0.95);
                // The top 9 rows and left 9 columns, inside the 10-pixel margin, must hold no dark
                // pixel at all.
                Assert.Equal(0, Dark(page, 0, 0, page.Width, 9) + Dark(page, 0, 0, 9, page.Height));
                // Everything from x 75 rightward and from y 101 downward must be empty.
                Assert.Equal(0, Dark(page, 75, 0, page.Width - 75, page.Height) + Dark(page, 0, 101, page.Width, page.Height - 101));
            }
            File.Delete(png);

            var output = Path.Combine(Path.GetTempPath(), "pdf2image-" + Guid.NewGuid().ToString("N"));
            // The assertion below fixes the output names as the given name plus "-" and a page
            // number from 1, with the extension spelled "Png". The output folder is removed
            // afterwards.
            _browser.ConvertPDF2Image(source, output, "doc", Definition.Two);
            Assert.Equal(new[] { "doc-1.Png", "doc-2.Png" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f));
            Directory.Delete(output, true);
        }

        [Fact]
        public void Printers_ListedWithStatus()
        {
            // A name CUPS does not know reports "Unknown". GetSuitablePrinter skips "nope" and
            // returns the idle PDF.
            Assert.Contains("PDF", _browser.GetLocalPrinters());
            Assert.Equal("Idle", _browser.GetPrinterStatus("PDF"));
            Assert.Equal("Unknown", _browser.GetPrinterStatus("nope"));
            Assert.Equal("PDF", _browser.GetSuitablePrinter(new[] { "nope", "PDF" }));
        }

        [Fact]
        public void LongInvoice_PageCountAndBorrowedRow()
        {
            var body = new XmlDocument();
            body.LoadXml(Template);
            // The tuples are (rows, pages, borrow): 18 rows fit on one page, 19 need two, and 43
            // need three with a borrowed row. Each case is checked both on PrintInvoice.Body and
            // on the preview.
            foreach (var (rows, pages, borrow) in new[] { (18, 1, false), (19, 2, false), (43, 3, true) })
            {
                // Body is built directly from the template's /printer/body node and the data's
                // body object, with four "20" strings, so that TotalPages and IsNeedBorrow can be
                // read without printing.
                var print = new PrintInvoice.Body(body.SelectSingleNode("/printer/body"), (JObject)JObject.Parse(Data(rows))["body"], new[] { "20", "20", "20", "20" });
                Assert.Equal(pages, print.TotalPages);
                Assert.Equal(borrow, print.IsNeedBorrow);
                var preview = Preview(_browser, Template, Data(rows));
                Assert.Equal(pages, preview.Length);
                if (borrow)
                {
                    // 43 行：第 1 页 14 行，第 2 页借出 1 行只印 28 行，最后一页印第 43 行
                    Assert.True(Dark(preview[2], 85, 83, 100, 15) > 0.02);
                }
            }
        }

        [Fact]
        public void PreviewInvoice_StarColumnsShareTheWidthLeft()
        {
            // Turning the 60-wide column and the 400-wide column into "*" leaves the two star
            // columns to split the width the fixed ones leave.
            var template = Template.Replace("<col>60,center</col>", "<col>*,center</col>").Replace("<col>400</col>", "<col>*</col>");
            var page = Preview(_browser, template, Data(3)).Single();
            // 宽 760，固定列 300，两个 * 列各 230：第二列的左边框在 x = 20 + 230
            Assert.True(Dark(page, 250, 168, 1, 18) > 0.9);
            // A 60-wide first column would have put a border at 20 + 60 = 80. That spot must now
            // be empty.
            Assert.Equal(0, Dark(page, 80, 168, 1, 18));
        }

        [Fact]
        public void GetSuitablePrinter_IdleThenPrintingElseFirst()
        {
            // 打印机 Busy 连到一个只接受连接、从不读数据的端口，作业一直处于正在打印
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port, which LocalEndpoint then reports to
            // lpadmin.
            listener.Start();
            // The -E flag enables the new queue Busy so it accepts the job.
            Shell.Run("lpadmin", "-p Busy -E -v socket://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                // 4 << 20 is 4,194,304 zero bytes. The job is large enough to stay in progress
                // while nothing reads the socket.
                File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "busy.bin"), new byte[4 << 20]);
                Shell.Run("lp", "-d Busy -o raw " + Path.Combine(Path.GetTempPath(), "busy.bin"));
                // This waits up to 100 × 100 ms for the status to become "Printing". If it never
                // does, the assertions below fail instead.
                for (int i = 0; i < 100 && _browser.GetPrinterStatus("Busy") != "Printing"; i++) Thread.Sleep(100);
                // The expected order is an idle printer first, then a printing one, then the first
                // name given. The missing "nope" is skipped for the printing Busy, the idle PDF
                // beats Busy, and with neither name known the first, "nope", is returned.
                Assert.Equal("Busy", _browser.GetSuitablePrinter(new[] { "nope", "Busy" }));
                Assert.Equal("PDF", _browser.GetSuitablePrinter(new[] { "Busy", "PDF" }));
                Assert.Equal("nope", _browser.GetSuitablePrinter(new[] { "nope", "other" }));
            }
            finally
            {
                // The finally block removes the queue and stops the listener even when an
                // assertion fails, so later tests do not see Busy.
                Shell.Run("lpadmin", "-x Busy");
                listener.Stop();
            }
        }

        [Fact]
        public void Base64ToImage_StripsPngJpgJpegPrefixes()
        {
            var bare = Png(Color.Red, false);
            // Each listed prefix, including "data:image/jgp;base64,", must be removed so that the
            // 40-pixel-wide PNG decodes.
            foreach (var prefix in new[] { "", "data:image/png;base64,", "data:image/jpg;base64,", "data:image/jpeg;base64,", "data:image/jgp;base64," })
            {
                Assert.Equal(40, InvoiceHelper.Base64ToImage(prefix + bare).Width);
            }
            // The gif prefix is not removed, so base64 decoding of the whole string fails with
            // FormatException.
            Assert.Throws<FormatException>(() => InvoiceHelper.Base64ToImage("data:image/gif;base64," + bare));
        }
    }
}
