/*
 * Prints a sales document by filling an XML layout template with JSON data and drawing it onto
 * pages sent to a named printer. Print parses the template and builds a NotBody for the header and
 * footer sections and a Body for the detail table. It then starts a PrintDocument whose PrintPage
 * handler draws one page per call. Body works out the page count from the number of data rows and
 * the template's row limits. It draws the header only on page one, and the sum row and footer only
 * on the last page, while currentPage tracks which page comes next.
 */
using CefSharp;
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Xml;

namespace OrderShell.Print
{
    /// <summary>
    /// 销售单打印
    /// </summary>
    public class PrintInvoice
    {
        #region var
        /// <summary>
        /// Raw XML layout with a printer root holding header, footer, margin and body elements; it
        /// is parsed only when Print runs, so a malformed template fails there rather than in the
        /// constructor.
        /// </summary>
        private string _xmlTemplate;
        /// <summary>
        /// Parsed JSON expected to hold header and footer objects and a body object with data,
        /// titles and sum arrays; each section goes to its own renderer in Print.
        /// </summary>
        private JObject _jsonData;
        private string _printerName;
        private short _copies;

        /// <summary>
        /// Section renderers created in Print and read by every PrintPage call; the header is drawn
        /// only on page one, the footer only right after the sum row.
        /// </summary>
        private NotBody _header;
        private NotBody _footer;
        private Body _body;

        /// <summary>
        /// One-based number of the page the next PrintPage call draws; it starts at 1 and only the
        /// page handler increments it.
        /// </summary>
        private int currentPage = 1;
        #endregion

        #region construct
        public PrintInvoice(string xmlTemplate, string jsonData, string printerName, short copies = 1)
        {
            _xmlTemplate = xmlTemplate;
            // Deserializing here makes invalid JSON throw from the constructor, before any printer
            // work starts.
            _jsonData = JsonConvert.DeserializeObject<JObject>(jsonData);
            _printerName = printerName;
            _copies = copies;
        }
        #endregion

        /// <summary>
        /// Order matters: the section renderers must exist before printdocument.Print raises the
        /// first PrintPage event, since the handler uses them without checks.
        /// </summary>
        public void Print()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(this._xmlTemplate);

            var headerNode = xml.SelectSingleNode("/printer/header");
            _header = new NotBody(headerNode, _jsonData["header"] as JObject);

            var footerNode = xml.SelectSingleNode("/printer/footer");
            _footer = new NotBody(footerNode, _jsonData["footer"] as JObject);

            // The margin text is four comma-separated integers that Body reads in the order top,
            // right, bottom, left, e.g. "20,10,20,10"; a missing margin element throws here.
            var margins = xml.SelectSingleNode("/printer/margin").InnerText.Split(new char[] { ',' });

            var bodyNode = xml.SelectSingleNode("/printer/body");
            // The body JSON must carry data, titles and sum arrays, because Body dereferences all
            // three in its constructor.
            _body = new Body(bodyNode, _jsonData["body"] as JObject, margins);

            var printdocument = new PrintDocument
            {
                PrinterSettings = { PrinterName = _printerName }
            };

            printdocument.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
            printdocument.PrinterSettings.Copies = this._copies;
            // Page margins are zeroed, and the template margins are applied by Body when it
            // positions content.
            printdocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            // Raises PrintPage once per page until the handler sets HasMorePages to false.
            printdocument.Print();
        }

        /// <summary>
        /// Draws the page numbered currentPage and decides whether another follows; currentPage is
        /// the only state carried from one page event to the next.
        /// </summary>
        private void PrintDocument_PrintPage(Object sender, PrintPageEventArgs e)
        {
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

            //设置背景色
            g.Clear(InvoiceHelper.PrintBackgroundColor);

            // Body picks the layout by page number: page one gets the header, the last page gets
            // the sum row and footer, and middle pages get table rows and a page label.
            _body.Render(g, currentPage, _header, _footer);

            // The increment happens before the comparison: with TotalPages 3, drawing page 1
            // leaves currentPage 2 and printing goes on, while drawing page 3 leaves 4 and 4 <= 3
            // stops it.
            e.HasMorePages = (++currentPage <= _body.TotalPages);
        }

        /// <summary>
        /// Renders a free-form section from its XML element: positioned text items, rectangles,
        /// lines and boxed labels, with text filled from a JSON object keyed by element name.
        /// </summary>
        public class NotBody
        {
            #region construct
            public NotBody(XmlNode xmlNode, JObject data)
            {
                _xmlNode = xmlNode;
                _data = data;
            }
            #endregion

            #region var
            private XmlNode _xmlNode;
            private JObject _data;
            #endregion

            /// <summary>
            /// Draws everything in the section relative to (locationX, locationY) and returns the
            /// section's declared height, which Body adds to its running Y to place the table below
            /// the header.
            /// </summary>
            public int Render(Graphics g, int locationX, int locationY)
            {
                // Selects every direct child that has its own location child, so any element name
                // can be a text item, and that name is the key looked up in the section data.
                var nodes = _xmlNode.SelectNodes("*[location]");
                foreach (XmlNode node in nodes)
                {
                    DrawNode(node, g, locationX, locationY);
                }
                // Each rectangle's text is x,y,width,height,penWidth; only x and y are shifted by
                // the section origin, because width and height are sizes.
                foreach (XmlNode node in _xmlNode.SelectNodes("rectangles/rectangle"))
                {
                    var values = node.InnerText.Split(new char[] { ',' });
                    using (Brush brush = new SolidBrush(InvoiceHelper.BrushColor))
                    using (Pen pen = new Pen(brush, Convert.ToSingle(values[4])))
                    {
                        g.DrawRectangle(pen,
                        locationX + Convert.ToSingle(values[0]),
                        locationY + Convert.ToSingle(values[1]),
                        Convert.ToSingle(values[2]),
                        Convert.ToSingle(values[3]));
                    }
                }
                // Each line's text is x1,y1,x2,y2,penWidth, and both end points are shifted by the
                // section origin.
                foreach (XmlNode node in _xmlNode.SelectNodes("lines/line"))
                {
                    var values = node.InnerText.Split(new char[] { ',' });
                    using (Brush brush = new SolidBrush(InvoiceHelper.BrushColor))
                    using (Pen pen = new Pen(brush, Convert.ToSingle(values[4])))
                    {
                        g.DrawLine(pen,
                        locationX + Convert.ToSingle(values[0]),
                        locationY + Convert.ToSingle(values[1]),
                        locationX + Convert.ToSingle(values[2]),
                        locationY + Convert.ToSingle(values[3]));
                    }
                }

                foreach (XmlNode node in _xmlNode.SelectNodes("logos/logo"))
                {
                    DrawLogo(node, g, locationX, locationY);
                }

                // The height element is required; its integer value is the vertical space Body
                // reserves for this section.
                return Convert.ToInt32(_xmlNode.SelectSingleNode("height").InnerText);
            }

            /// <summary>
            /// Draws one text item: its text element is a format string filled from the data entry
            /// named like the element, or printed as it is when no entry exists, optionally with a
            /// picture under it.
            /// </summary>
            private void DrawNode(XmlNode xmlNode, Graphics g, float locationX, float locationY)
            {
                var name = xmlNode.Name;
                var local = xmlNode.SelectSingleNode("location").InnerText.Split(new char[] { ',' });
                var size = xmlNode.SelectSingleNode("fontsize").InnerText;
                var bold = xmlNode.SelectSingleNode("fontbold")?.InnerText;
                var value = xmlNode.SelectSingleNode("text").InnerText;
                var fontFamily = xmlNode.SelectSingleNode("fontFamily")?.InnerText;
                var qrText = xmlNode.SelectSingleNode("qr")?.InnerText;
                var imagePath = xmlNode.SelectSingleNode("image")?.InnerText;
                // Example: text "{0} x {1}" with data value "3|5" prints "3 x 5"; the split parts
                // become the format arguments, so a placeholder beyond the number of parts throws
                // a FormatException.
                var text = _data[name] == null ? value : string.Format(value, _data[name].ToString().Split('|'));

                // Bold applies whenever fontbold is present and not exactly "false"; without
                // fontFamily the shared InvoiceHelper font is used, and fontsize must parse as a
                // number.
                using (Font font = new Font(fontFamily == null ? InvoiceHelper.FontFamily : fontFamily, Convert.ToSingle(size), bold == null || bold == "false" ? FontStyle.Regular : FontStyle.Bold))
                using (Brush brush = new SolidBrush(InvoiceHelper.BrushColor))
                {
                    Console.WriteLine(qrText);
                    // A qr element takes priority over an image element; its format string
                    // receives the whole data value as a single argument, not the split parts.
                    if (!string.IsNullOrWhiteSpace(qrText))
                    {
                        using (Image image = Qr.TextToImage(_data[name] == null ? qrText : string.Format(qrText, _data[name].ToString()), 3))
                        {
                            // In both picture branches the label sits 7 units right of the
                            // location and the picture starts 20 units below it.
                            g.DrawString(text, font, brush, Convert.ToSingle(local[0]) + 7, Convert.ToSingle(local[1]));
                            g.DrawImage(image, Convert.ToSingle(local[0]), Convert.ToSingle(local[1]) + 20);
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(imagePath))
                    {
                        // The image element holds a file path that is loaded on each render and
                        // drawn scaled to 70 by 70.
                        using (Image image = Image.FromFile(imagePath))
                        {
                            g.DrawString(text, font, brush, Convert.ToSingle(local[0]) + 7, Convert.ToSingle(local[1]));
                            g.DrawImage(image, Convert.ToSingle(local[0]), Convert.ToSingle(local[1]) + 20, 70, 70);
                        }
                    }
                    else
                    {
                        // Plain text items are offset by the section origin passed in from Render.
                        g.DrawString(text, font, brush, locationX + Convert.ToSingle(local[0]), locationY + Convert.ToSingle(local[1]));
                    }
                }
            }

            /// <summary>
            /// Draws a bordered box and centers one label inside it; the box text is
            /// x,y,width,height,borderWidth as integers, placed relative to the section origin.
            /// </summary>
            private void DrawLogo(XmlNode xmlNode, Graphics g, float locationX, float locationY)
            {
                var rect = xmlNode.SelectSingleNode("rectangle").InnerText.Split(new char[] { ',' });
                var x = Convert.ToInt32(rect[0]);
                var y = Convert.ToInt32(rect[1]);
                var width = Convert.ToInt32(rect[2]);
                var height = Convert.ToInt32(rect[3]);
                var borderWidth = Convert.ToInt32(rect[4]);

                // The label is the first child element that has a text child; its name is the data
                // key, and the same split-and-format rule as in DrawNode applies.
                var tagNode = xmlNode.SelectSingleNode("*[text]");
                var name = tagNode.Name;
                var size = tagNode.SelectSingleNode("fontsize").InnerText;
                var bold = tagNode.SelectSingleNode("fontbold")?.InnerText;
                var value = tagNode.SelectSingleNode("text").InnerText;
                var fontFamily = xmlNode.SelectSingleNode("fontFamily")?.InnerText;

                // As in DrawNode, each part of the split value fills one placeholder.
                var text = _data[name] == null ? value : string.Format(value, _data[name].ToString().Split('|'));

                using (var brush = new SolidBrush(InvoiceHelper.BrushColor))
                using (var font = new Font(fontFamily == null ? InvoiceHelper.FontFamily : fontFamily, Convert.ToSingle(size), bold == null || bold == "false" ? FontStyle.Regular : FontStyle.Bold))
                using (var pen = new Pen(brush, borderWidth))
                {
                    //矩形
                    g.DrawRectangle(pen, locationX + x, locationY + y, width, height);

                    //文字
                    var fontHeight = font.GetHeight(g);
                    var textWidth = g.MeasureString(text, font).Width;
                    // Centering example: box x 10, width 100 and measured text width 40 give textX
                    // 10 + 30 = 40; the vertical position uses the font's line height in the same
                    // way.
                    var textX = x + (width - textWidth) / 2;
                    var textY = y + (height - fontHeight) / 2;
                    g.DrawString(text, font, brush, locationX + textX, locationY + textY);
                }
            }
        }

        /// <summary>
        /// Lays out the detail table across pages: a bold title row, data rows from the JSON array,
        /// blank filler rows, a bold sum row and page labels, using row limits from the template.
        /// </summary>
        public class Body
        {
            #region construct
            /// <summary>
            /// Reads everything up front: data, titles and sum must be JSON arrays and the margin
            /// array needs four numeric entries, or this constructor throws.
            /// </summary>
            public Body(XmlNode xmlNode, JObject body, string[] margin)
            {
                _xmlNode = xmlNode;
                _data = body["data"] as JArray;
                _titles = (body["titles"] as JArray).Select(t => t.ToString()).ToList();
                _sum = (body["sum"] as JArray).Select(t => t.ToString()).ToList();
                _marginTop = Convert.ToInt32(margin[0]);
                _marginRight = Convert.ToInt32(margin[1]);
                _marginBottom = Convert.ToInt32(margin[2]);
                _marginLeft = Convert.ToInt32(margin[3]);

                // The subtractions turn the template counts into data-row counts, so that a single
                // page draws title + (min-2) + sum = min table rows, page one draws title +
                // (start-1), a middle page draws title + (max-1), and the last page draws title +
                // (end-2) + sum.
                _pagelinemin = Convert.ToInt32(xmlNode.SelectSingleNode("pagelinemin").InnerText) - 2;
                _pagelinestart = Convert.ToInt32(xmlNode.SelectSingleNode("pagelinestart").InnerText) - 1;
                _pagelinemax = Convert.ToInt32(xmlNode.SelectSingleNode("pagelinemax").InnerText) - 1;
                _pagelineend = Convert.ToInt32(xmlNode.SelectSingleNode("pagelineend").InnerText) - 2;
                _top = Convert.ToInt32(xmlNode.SelectSingleNode("top").InnerText);
                _lineheight = Convert.ToInt32(xmlNode.SelectSingleNode("lineheight").InnerText);
                _fontsize = Convert.ToInt32(xmlNode.SelectSingleNode("fontsize").InnerText);
            }
            #endregion

            #region prop
            /// <summary>
            /// 内容数据
            /// </summary>
            private XmlNode _xmlNode;

            /// <summary>
            /// 数据
            /// </summary>
            private JArray _data;

            /// <summary>
            /// 标题
            /// </summary>
            private List<string> _titles;

            /// <summary>
            /// 汇总
            /// </summary>
            private List<string> _sum;

            /// <summary>
            /// 打印区宽度
            /// </summary>
            private int _width;

            /// <summary>
            /// 打印区高度（暂未使用）
            /// </summary>
            private int _height;

            /// <summary>
            /// 打印区上边距
            /// </summary>
            private int _marginTop;

            /// <summary>
            /// 打印区右边距
            /// </summary>
            private int _marginRight;

            /// <summary>
            /// 打印区下边距
            /// </summary>
            private int _marginBottom;

            /// <summary>
            /// 打印区左边距
            /// </summary>
            private int _marginLeft;

            /// <summary>
            /// 页最小行数
            /// </summary>
            private int _pagelinemin;
            /// <summary>
            /// 页起始行数
            /// </summary>
            private int _pagelinestart;
            /// <summary>
            /// 页最大行数
            /// </summary>
            private int _pagelinemax;
            /// <summary>
            /// 页结束行数
            /// </summary>
            private int _pagelineend;

            /// <summary>
            /// 内容区距上页眉
            /// </summary>
            private int _top;

            /// <summary>
            /// 行高
            /// </summary>
            private int _lineheight;

            /// <summary>
            /// 字体大小
            /// </summary>
            private int _fontsize;

            #endregion

            #region func
            /// <summary>
            /// 渲染指定页面
            /// </summary>
            /// <param name="g">绘图区域</param>
            /// <param name="pageNumber">当前页码</param>
            public void Render(Graphics g, int pageNumber, NotBody header, NotBody footer)
            {
                // The printable width must be set here, before any ColsSetting, SumSetting or
                // TitlesSetting access, because GetWidths sizes star-width columns from it.
                _width = (int)g.VisibleClipBounds.Width - _marginLeft - _marginRight;
                _height = (int)g.VisibleClipBounds.Height - _marginTop - _marginBottom;

                if (pageNumber == 1)//第一页
                {
                    int locationX = _marginLeft;
                    int locationY = _marginTop;

                    int offsetY = header.Render(g, locationX, locationY);

                    // The table starts 4 units below the header's declared height.
                    locationY += offsetY + 4;

                    DrawRow(g, _titles, TitlesSetting, locationX, locationY, _lineheight, _fontsize, true);
                    locationY += _lineheight;

                    // Single-page case: the data count is at most _pagelinemin, so every row fits
                    // and the filler count below is never negative.
                    if (TotalPages == 1) //只有一页肯定够打印明细和汇总
                    {

                        int y = 0;
                        for (int h = 0; h < _data.Count; h++)
                        {
                            var strs = _data[h].Select(t => (t as JProperty).Value.ToString()).ToList();
                            DrawRow(g, strs, ColsSetting, locationX, locationY + y, _lineheight, _fontsize);
                            y += _lineheight;
                        }
                        // Filler rows keep the table height fixed: for example, _pagelinemin 8
                        // with 5 data rows adds 3 blank rows before the sum.
                        int counts = _pagelinemin - _data.Count;
                        for (int j = 0; j < counts; j++)
                        {
                            //空行补齐
                            var strs = Enumerable.Repeat<string>("", ColsSetting.Count).ToList();
                            DrawRow(g, strs, ColsSetting, locationX, locationY + y, _lineheight, _fontsize);
                            y += _lineheight;
                        }
                        // The sum row uses its own column settings, so its cell count and widths
                        // can differ from the detail columns.
                        DrawRow(g, _sum, SumSetting, locationX, locationY + y, _lineheight, _fontsize, true);

                        y += _lineheight;

                        footer.Render(g, locationX, locationY + y + 2);
                    }
                    else //明细超过了页码最小行数
                    {
                        //继续打印一页剩余明细

                        var y = 0;
                        // A multi-page first page draws data rows from index 0 up to
                        // _pagelinestart-1.
                        int i = _pagelinestart;
                        // With TotalPages 2 this page is also the second-to-last, so when
                        // borrowing is needed it leaves one row for the last page.
                        if (pageNumber == TotalPages - 1 && IsNeedBorrow)//本页为倒数第二页且需要借行
                        {
                            i -= 1;
                        }
                        for (int j = 0; j < i; j++)
                        {
                            var strs = _data[j].Select(t => (t as JProperty).Value.ToString()).ToList();
                            DrawRow(g, strs, ColsSetting, locationX, locationY + y, _lineheight, _fontsize);
                            y += _lineheight;
                        }
                        // A multi-page first page ends with the pagebottom label right under its
                        // last row, with no sum row or footer.
                        DrawPage(g, _xmlNode.SelectSingleNode("pagebottom"), locationX, locationY + y, _width, pageNumber, TotalPages);
                    }
                }
                else if (pageNumber == TotalPages) //最后一页
                {
                    //从页面头部向下打印
                    int locationX = _marginLeft;
                    int locationY = _marginTop;

                    // Later pages have no header: the optional pagetop label sits at the top
                    // margin, and the table starts _top units lower.
                    DrawPage(g, _xmlNode.SelectSingleNode("pagetop"), locationX, locationY, _width, pageNumber, TotalPages);

                    locationY += _top;

                    DrawRow(g, _titles, TitlesSetting, locationX, locationY, _lineheight, _fontsize, true);
                    locationY += _lineheight;

                    //这是最后一页 打印的起始下标
                    int firstIndex = _pagelinestart + (pageNumber - 2) * _pagelinemax;
                    // The last page starts after page one and every middle page; with start 10,
                    // max 20 and 50 rows that is 10 + 2*20 = 50, equal to the row count, so
                    // borrowing moves it to 49 and this page gets the final row instead of none.
                    if (IsNeedBorrow)
                    {
                        firstIndex -= 1;
                    }
                    int rowIndex = _data.Count;
                    int offsetY = 0;
                    for (int j = firstIndex; j < rowIndex; j++)
                    {
                        var strs = _data[j].Select(t => (t as JProperty).Value.ToString()).ToList();
                        DrawRow(g, strs, ColsSetting, locationX, locationY + offsetY, _lineheight, _fontsize);
                        offsetY += _lineheight;
                    }
                    // Filler rows pad the page to _pagelineend; if more rows remain than that, the
                    // count is negative and no padding is drawn.
                    int countOff = _pagelineend - (rowIndex - firstIndex);
                    for (int i = 0; i < countOff; i++)
                    {
                        //补齐空行
                        var strs = Enumerable.Repeat<string>("", ColsSetting.Count).ToList();
                        DrawRow(g, strs, ColsSetting, locationX, locationY + offsetY, _lineheight, _fontsize);
                        offsetY += _lineheight;
                    }
                    DrawRow(g, _sum, SumSetting, locationX, locationY + offsetY, _lineheight, _fontsize, true);
                    offsetY += _lineheight;

                    footer.Render(g, locationX, locationY + offsetY + 2);
                }
                else //第二页 和 倒数第二页 ，主要区别是明细行数不同
                {
                    //从内容区域向下打印
                    int locationX = _marginLeft;
                    // Middle pages skip the pagetop label and start the title row _top units below
                    // the top margin.
                    int locationY = _marginTop + _top;

                    DrawRow(g, _titles, TitlesSetting, locationX, locationY, _lineheight, _fontsize, true);
                    locationY += _lineheight;

                    //这是第二页 至 倒数第二页 打印的起始下标
                    int firstIndex = _pagelinestart + (pageNumber - 2) * _pagelinemax;
                    //这是第二页 至 倒数第二页 打印的结束下标
                    int lastIndex = firstIndex + _pagelinemax;
                    // The page just before the last gives up its final row when borrowing, which
                    // matches the earlier start computed for the last page.
                    if (pageNumber == TotalPages - 1 && IsNeedBorrow)
                    {
                        lastIndex -= 1;
                    }

                    int offsetY = 0;
                    for (int i = firstIndex; i < lastIndex; i++)
                    {
                        var strs = _data[i].Select(t => (t as JProperty).Value.ToString()).ToList();
                        DrawRow(g, strs, ColsSetting, locationX, locationY + offsetY, _lineheight, _fontsize);
                        offsetY += _lineheight;
                    }

                    DrawPage(g, _xmlNode.SelectSingleNode("pagebottom"), locationX, locationY + offsetY, _width, pageNumber, TotalPages);
                }
            }

            /// <summary>
            /// 绘制一行指定列宽的表格
            /// </summary>
            /// <param name="g"></param>
            /// <param name="strs"></param>
            /// <param name="ColsSetting"></param>
            /// <param name="locationX"></param>
            /// <param name="locationY"></param>
            /// <param name="lineHeight"></param>
            /// <param name="fontSize"></param>
            /// <param name="isBold"></param>
            private void DrawRow(Graphics g, List<string> strs, List<dynamic> ColsSetting, int locationX, int locationY, int lineHeight, int fontSize, bool isBold = false)
            {
                // Fills in the shared InvoiceHelper font, colour and border width for the full
                // overload.
                DrawRow(g, strs, ColsSetting, locationX, locationY, lineHeight, fontSize, InvoiceHelper.FontFamily, InvoiceHelper.BrushColor, InvoiceHelper.BorderWidth, isBold);
            }

            /// <summary>
            /// 绘制一行指定列宽的表格
            /// </summary>
            /// <param name="g"></param>
            /// <param name="strs"></param>
            /// <param name="ColsSetting"></param>
            /// <param name="locationX"></param>
            /// <param name="locationY"></param>
            /// <param name="lineHeight"></param>
            /// <param name="fontSize"></param>
            private void DrawRow(Graphics g, List<string> strs, List<dynamic> ColsSetting, int locationX, int locationY, int lineHeight, int fontSize,
                string fontFamily, Color brushColor, int borderWidth, bool isBold = false, int paddingLeft = 5, int paddingRight = 5)
            {
                using (Brush brush = new SolidBrush(brushColor))
                using (Font font = new Font(fontFamily, fontSize, isBold ? FontStyle.Bold : FontStyle.Regular))
                using (Pen pen = new Pen(brush, borderWidth))

                {
                    var offsetX = 0;
                    var fontHeight = font.GetHeight(g);
                    // One cell per string: ColsSetting must hold at least strs.Count entries, and
                    // their widths accumulate in offsetX so each cell starts where the previous
                    // one ended.
                    for (int i = 0; i < strs.Count; i++)
                    {
                        var text = strs[i];
                        var txtWidth = g.MeasureString(text, font).Width;
                        var colWidth = ColsSetting[i].Width;

                        float stringX;
                        // Right alignment keeps paddingRight from the cell edge, center ignores
                        // padding, and anything else is left aligned with paddingLeft; e.g. width
                        // 80 and text 30 give offsets 45, 25 and 5.
                        if (ColsSetting[i].Align == "right")
                        {
                            stringX = locationX + offsetX + colWidth - paddingRight - txtWidth;
                        }
                        else if (ColsSetting[i].Align == "center")
                        {
                            stringX = locationX + offsetX + (colWidth - txtWidth) / 2;
                        }
                        else
                        {
                            stringX = locationX + offsetX + paddingLeft;
                        }

                        // Text is centered vertically with the font's line height; e.g. line
                        // height 30 and font height 16 put it 7 units below the row top.
                        var stringY = locationY + (lineHeight - fontHeight) / 2;
                        g.DrawString(text, font, brush, stringX, stringY);

                        //绘制单元格左边界
                        Point pr1 = new Point(locationX + offsetX, locationY);
                        Point pr2 = new Point(locationX + offsetX, locationY + lineHeight);
                        // The loop draws only the left border of each cell; the row's right edge
                        // is drawn once after it.
                        g.DrawLine(pen, pr1, pr2);

                        offsetX += ColsSetting[i].Width;
                    }
                    //绘制上边框
                    Point point1 = new Point(locationX, locationY);
                    // Top and bottom borders span the summed column widths, so row width follows
                    // the column settings rather than the page width.
                    Point point2 = new Point(locationX + offsetX, locationY);
                    g.DrawLine(pen, point1, point2);

                    //绘制下边框
                    Point point3 = new Point(locationX, locationY + lineHeight);
                    Point point4 = new Point(locationX + offsetX, locationY + lineHeight);
                    g.DrawLine(pen, point3, point4);

                    //绘制最右边框
                    Point point5 = new Point(locationX + offsetX - borderWidth, locationY);
                    Point point6 = new Point(locationX + offsetX - borderWidth, locationY + lineHeight);
                    g.DrawLine(pen, point5, point6);
                }
            }

            /// <summary>
            /// 绘制页码
            /// </summary>
            /// <param name="g"></param>
            /// <param name="xmlNode"></param>
            /// <param name="locationX"></param>
            /// <param name="locationY"></param>
            /// <param name="width"></param>
            /// <param name="pageNumber"></param>
            /// <param name="totalPages"></param>
            /// <param name="paddingLeft"></param>
            /// <param name="paddingRight"></param>
            private void DrawPage(Graphics g, XmlNode xmlNode, int locationX, int locationY, int width, int pageNumber, int totalPages, int paddingLeft = 5, int paddingRight = 5)
            {
                // Templates may omit pagetop or pagebottom, and a missing node draws nothing.
                if (xmlNode == null) { return; }
                var top = Convert.ToSingle(xmlNode.SelectSingleNode("top").InnerText);
                string align = xmlNode.SelectSingleNode("align")?.InnerText;
                string value = xmlNode.SelectSingleNode("text").InnerText;
                var size = Convert.ToSingle(xmlNode.SelectSingleNode("fontsize").InnerText);
                // {0} becomes the page number and {1} the total, e.g. "{0}/{1}" on page 2 of 4
                // gives "2/4".
                var text = string.Format(value, pageNumber, totalPages);
                using (Font font = new Font(InvoiceHelper.FontFamily, size))
                using (Brush brush = new SolidBrush(InvoiceHelper.BrushColor))
                {
                    var textWidth = g.MeasureString(text, font).Width;
                    float textX;
                    // Alignment uses the width passed in, which is the printable width from
                    // Render; without an align element the label is left aligned with paddingLeft.
                    if (align == "center")
                    {
                        textX = locationX + (width - textWidth) / 2;
                    }
                    else if (align == "right")
                    {
                        textX = locationX + width - paddingRight - textWidth;
                    }
                    else
                    {
                        textX = locationX + paddingLeft;
                    }
                    // top moves the label down from the given Y, which is the top margin for
                    // pagetop and the row just under the table for pagebottom.
                    var tY = locationY + top;
                    g.DrawString(text, font, brush, textX, tY);
                }
            }

            /// <summary>
            /// 明细表格列宽
            /// </summary>
            private List<dynamic> ColsSetting
            {
                get
                {
                    return GetWidths("cols/col");
                }
            }

            /// <summary>
            /// 汇总表格列宽
            /// </summary>
            private List<dynamic> SumSetting
            {
                get
                {
                    return GetWidths("sum/col");
                }
            }

            /// <summary>
            /// 标题表格列宽
            /// </summary>
            private List<dynamic> TitlesSetting
            {
                get
                {
                    return GetWidths("titles/col");
                }
            }

            /// <summary>
            /// Turns column entries under the given path into width and alignment pairs; each entry
            /// is width or width,align, and a * width shares what the fixed widths leave of _width.
            /// </summary>
            private List<dynamic> GetWidths(string path)
            {
                List<dynamic> columns = new List<dynamic>();

                var nodes = _xmlNode.SelectNodes(path);

                foreach (XmlNode node in nodes)
                {
                    var innerArr = node.InnerText.Split(new char[] { ',' });
                    var align = "left";
                    // Only a two-part entry sets alignment; a single value or more than two parts
                    // stays left.
                    if (innerArr.Length == 2)
                    {
                        align = innerArr[1];
                    }
                    columns.Add(new { Width = innerArr[0], Align = align });
                }
                var starCount = columns.Count(t => t.Width == "*");
                var fixedWidth = columns.Where(t => t.Width != "*").Sum(t => Convert.ToInt32(t.Width));
                int average = 0;
                if (starCount > 0)
                {
                    // Star example: _width 700 with columns 100, *, * and 200 leaves 400, so each
                    // star column gets 200; integer division drops any remainder.
                    average = (_width - fixedWidth) / starCount;
                };
                var result = columns.Select(t => new { Width = t.Width == "*" ? average : Convert.ToInt32(t.Width), t.Align }).ToList();

                // Items are returned as objects so callers read Width and Align through dynamic,
                // and Width is now an int for every column.
                return result.Cast<object>().ToList();
            }

            /// <summary>
            /// 是否需要借行
            /// 适用于 存在第二页 或者 倒数第二页
            /// </summary>
            public bool IsNeedBorrow
            {
                get
                {
                    //计算（总行数 - 页起始行数）是否能被页最大行数整除
                    int totalCount = _data.Count;
                    // Nothing is borrowed when the whole table fits on one page.
                    if (totalCount <= _pagelinemin)//小于页码最小行数，肯定一页装得下
                    {
                        return false;
                    }
                    var count = totalCount - _pagelinestart;
                    // Borrowing is needed when the rows after page one exactly fill the middle
                    // pages; e.g. start 10, max 20 and 50 rows leave 40, 40 % 20 == 0, so without
                    // it the last page would get no rows.
                    return count % _pagelinemax == 0;
                }
            }

            /// <summary>
            /// 总页数
            /// </summary>
            public int TotalPages
            {
                get
                {
                    int totalCount = _data.Count;
                    if (totalCount <= _pagelinemin)//小于页码最小行数，肯定一页装得下
                    {
                        return 1;
                    }
                    // The count is page one, plus one page per full _pagelinemax of remaining
                    // rows, plus the last page: with start 10, max 20 and 35 rows, (35-10)/20 + 2
                    // = 3 pages, and the last page holds rows 30 to 34.
                    return (totalCount - _pagelinestart) / _pagelinemax + 2;
                }
            }
            #endregion
        }
    }
}
