/*
 * Renders an invoice preview as a list of page bitmaps from an XML layout template and a JSON data
 * object. Generate reads the page size and margins from the template and renders the header and
 * footer sections into their own bitmaps with NotBody. It then hands both bitmaps to Body, which
 * spreads the rows of body.data over as many pages as PageInfo reports, drawing the header on page
 * one and the footer on the last page. In every section, an XML element's name is looked up as a
 * key in that section's JSON object, and the value found there fills the element's format string.
 * The header and footer bitmaps are disposed only after Body.Render has finished drawing them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace OrderShell.Print
{
    public class PreviewInvoice
    {
        private string _xmlTemplate;
        private JObject _jsonData;

        /// <summary>
        /// The JSON is parsed here, so malformed data throws from the constructor rather than from
        /// Generate; Generate later reads the root's header, footer and body properties.
        /// </summary>
        public PreviewInvoice(string xmlTemplate, string jsonData)
        {
            this._xmlTemplate = xmlTemplate;
            this._jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(jsonData);
        }

        public List<Image> Generate()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(this._xmlTemplate);

            // size holds "width,height" and margin holds "top,right,bottom,left"; CalculateSize
            // and the Body constructor both index them in that order.
            string[] size = doc.SelectSingleNode("/printer/size").InnerText.Split(',');
            string[] margin = doc.SelectSingleNode("/printer/margin").InnerText.Split(',');

            // The header and footer are rendered before the body because Body draws them and uses
            // the header's height to place the first title row.
            var header = new NotBody(doc.SelectSingleNode("/printer/header"), _jsonData["header"] as JObject, size, margin);
            Image headerImage = header.Render(InvoiceHelper.PreviewBackgroundColor);


            var footer = new NotBody(doc.SelectSingleNode("/printer/footer"), _jsonData["footer"] as JObject, size, margin);
            Image footerImage = footer.Render(InvoiceHelper.PreviewBackgroundColor);

            var body = new Body(doc.SelectSingleNode("/printer/body"), _jsonData["body"] as JObject, size, margin, headerImage, footerImage);
            var pages = body.Render(InvoiceHelper.PreviewBackgroundColor);
            // Body keeps only references to these two images, so they can be disposed only after
            // body.Render returns; the page bitmaps in the returned list belong to the caller.
            headerImage.Dispose();
            footerImage.Dispose();
            return pages;
        }
        /// <summary>
        /// Draws one fixed-height section, header or footer, as wide as the page minus its left and
        /// right margins.
        /// </summary>
        public class NotBody
        {
            private XmlNode _xmlNode;
            private JObject _data;
            /// <summary>
            /// Only the width of this size is used; the bitmap height comes from the section's own
            /// height element.
            /// </summary>
            private Size _gSize;

            public NotBody(XmlNode xmlNode, JObject data, string[] size, string[] margin)
            {
                this._xmlNode = xmlNode;
                this._data = data;
                this._gSize = this.CalculateSize(size, margin);
            }

            /// <summary>
            /// Drawing order is text fields, then rectangles, then lines, then logos, so later
            /// items paint over earlier ones. The caller owns the returned bitmap; only the
            /// Graphics is disposed here.
            /// </summary>
            public Image Render(Color bgColor)
            {
                Bitmap bitmap = new Bitmap(_gSize.Width, Convert.ToInt32(_xmlNode.SelectSingleNode("height").InnerText));

                var g = InvoiceHelper.GetGraphics(bitmap, bgColor);

                // Selects every child element that has a location child; each such element is
                // drawn as one text field keyed by its element name.
                foreach (XmlNode node in _xmlNode.SelectNodes("*[location]"))
                {
                    DrawNode(node, g);
                }

                foreach (XmlNode rectangle in _xmlNode.SelectNodes("rectangles/rectangle"))
                {
                    // Each rectangle's text is "x,y,width,height,penWidth"; a value with fewer
                    // than five parts throws IndexOutOfRangeException.
                    var values = rectangle.InnerText.Split(',');
                    using (Brush brush = new SolidBrush(InvoiceHelper.BrushColor))
                    {
                        using (Pen pen = new Pen(brush, Convert.ToSingle(values[4])))
                        {
                            g.DrawRectangle(pen, Convert.ToSingle(values[0]), Convert.ToSingle(values[1]), Convert.ToSingle(values[2]), Convert.ToSingle(values[3]));
                        }
                    }
                }

                // Each line's text is "x1,y1,x2,y2,penWidth", parsed as floats.
                foreach (XmlNode line in _xmlNode.SelectNodes("lines/line"))
                {
                    var values = line.InnerText.Split(',');
                    using (Brush brush = new SolidBrush(InvoiceHelper.BrushColor))
                    {
                        using (Pen pen = new Pen(brush, Convert.ToSingle(values[4])))
                        {
                            g.DrawLine(pen, Convert.ToSingle(values[0]), Convert.ToSingle(values[1]), Convert.ToSingle(values[2]), Convert.ToSingle(values[3]));
                        }
                    }
                }

                // A logo is a bordered box whose rectangle text "x,y,width,height,borderWidth"
                // must be integers, with one text field centered inside it.
                foreach (XmlNode logo in _xmlNode.SelectNodes("logos/logo"))
                {
                    var rect = logo.SelectSingleNode("rectangle").InnerText.Split(',');

                    int x = Convert.ToInt32(rect[0]);
                    int y = Convert.ToInt32(rect[1]);
                    int width = Convert.ToInt32(rect[2]);
                    int height = Convert.ToInt32(rect[3]);
                    int borderWidth = Convert.ToInt32(rect[4]);

                    // The first child that has its own text child supplies the field; its element
                    // name is the data key. fontFamily is read from the logo element itself, not
                    // from this child.
                    var textNode = logo.SelectSingleNode("*[text]");

                    string name = textNode.Name;
                    string size = textNode.SelectSingleNode("fontsize").InnerText;
                    string bold = textNode.SelectSingleNode("fontbold")?.InnerText;
                    string value = textNode.SelectSingleNode("text").InnerText;
                    string fontFamily = logo.SelectSingleNode("fontFamily")?.InnerText;

                    // If the data has a value under this name, it is split on '|' into format
                    // arguments: the text "No. {0}-{1}" with the value "A|17" gives "No. A-17".
                    // Without a value, string.Format is not called and the text is printed with
                    // its braces unchanged.
                    var str = (_data[name] == null ? value : string.Format(value, _data[name].ToString().Split('|')));

                    using (Brush brush = new SolidBrush(InvoiceHelper.BrushColor))
                    {
                        // Bold applies whenever fontbold exists and is not exactly "false", so
                        // "true", "1" or "False" all give bold.
                        using (Font font = new Font(fontFamily ?? InvoiceHelper.FontFamily, Convert.ToSingle(size), (bold == null || bold == "false") ? FontStyle.Regular : FontStyle.Bold))
                        {
                            using (Pen pen = new Pen(brush, borderWidth))
                            {
                                g.DrawRectangle(pen, x, y, width, height);

                                var h = font.GetHeight(g);
                                var w = g.MeasureString(str, font).Width;
                                // Centers the text in the box: with x 10, width 200 and a measured
                                // text width of 80, cx is 10 + 60 = 70.
                                var cx = x + (width - w) / 2;
                                var cy = y + (height - h) / 2;

                                g.DrawString(str, font, brush, cx, cy);
                            }
                        }
                    }
                }
                g.Dispose();
                return bitmap;
            }

            /// <summary>
            /// Draws one text field at its location, with an image under the text when a qr or
            /// image element is present.
            /// </summary>
            private void DrawNode(XmlNode xmlNode, Graphics g)
            {
                var name = xmlNode.Name;
                var locationStr = xmlNode.SelectSingleNode("location").InnerText.Split(',');
                var size = xmlNode.SelectSingleNode("fontsize").InnerText;
                var bold = xmlNode.SelectSingleNode("fontbold")?.InnerText;
                var value = xmlNode.SelectSingleNode("text").InnerText;
                var fontFamily = xmlNode.SelectSingleNode("fontFamily")?.InnerText;
                var qrCode = xmlNode.SelectSingleNode("qr")?.InnerText;
                var image = xmlNode.SelectSingleNode("image")?.InnerText;

                // Uses the same placeholder rule as the logo text: the data value split on '|'
                // fills the text's format string.
                var txt = (_data[name] == null ? value : string.Format(value, _data[name].ToString().Split('|')));

                using (Font font = new Font(fontFamily ?? InvoiceHelper.FontFamily, Convert.ToSingle(size), (bold == null || bold == "false") ? FontStyle.Regular : FontStyle.Bold))
                {
                    using (Brush brush = new SolidBrush(InvoiceHelper.BrushColor))
                    {
                        // qr is checked before image, so an element with both draws only the qr
                        // output. In either case, the text moves 7 px right and the picture goes
                        // 20 px below the location.
                        if (!string.IsNullOrWhiteSpace(qrCode))
                        {
                            // Unlike the caption, the qr string is formatted with the whole data
                            // value as one argument, without splitting on '|'.
                            using (Image qrImage = Qr.TextToImage(_data[name] == null ? qrCode : string.Format(qrCode, _data[name].ToString()), 3))
                            {
                                g.DrawString(txt, font, brush, Convert.ToSingle(locationStr[0]) + 7, Convert.ToSingle(locationStr[1]));
                                g.DrawImage(qrImage, Convert.ToSingle(locationStr[0]), Convert.ToSingle(locationStr[1]) + 20);
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(image))
                        {
                            // image is a file path loaded on every draw; the picture is scaled to
                            // 70 by 70 px whatever its own size.
                            using (Image img = Image.FromFile(image))
                            {
                                g.DrawString(txt, font, brush, Convert.ToSingle(locationStr[0]) + 7, Convert.ToSingle(locationStr[1]));
                                g.DrawImage(img, Convert.ToSingle(locationStr[0]), Convert.ToSingle(locationStr[1]) + 20, 70, 70);
                            }
                        }
                        else
                        {
                            g.DrawString(txt, font, brush, Convert.ToSingle(locationStr[0]), Convert.ToSingle(locationStr[1]));
                        }
                    }
                }
            }

            /// <summary>
            /// Gives the printable area: a size of "800,1100" with margins "20,30,20,30" yields 740
            /// by 1060.
            /// </summary>
            private Size CalculateSize(string[] size, string[] margin)
            {
                var sizex = Convert.ToInt32(size[0]);
                var sizey = Convert.ToInt32(size[1]);
                var top = Convert.ToInt32(margin[0]);
                var right = Convert.ToInt32(margin[1]);
                var bottom = Convert.ToInt32(margin[2]);
                var left = Convert.ToInt32(margin[3]);
                return new Size(sizex - right - left, sizey - top - bottom);
            }
        }
        /// <summary>
        /// Draws the item table page by page, using the row counts from the template and the page
        /// plan from PageInfo.
        /// </summary>
        public class Body
        {
            private XmlNode _xmlNode;
            private JArray _data;
            private List<string> _titles;
            private List<string> _sum;
            private int _width;
            private int _height;
            private int _sizeX;
            private int _sizeY;
            private int _marginTop;
            private int _marginRight;
            private int _marginBottom;
            private int _marginLeft;

            /// <summary>
            /// Holds the values after the constructor's offsets. _pagelinemin is the most rows a
            /// one-page invoice takes and the slot count its empty rows pad up to. _pagelinestart
            /// is the row count on page one of a longer invoice, _pagelinemax is the count on each
            /// middle page, and _pagelineend is the slot count the last page pads up to.
            /// </summary>
            private int _pagelinemin;
            private int _pagelinestart;
            private int _pagelinemax;
            private int _pagelineend;
            /// <summary>
            /// _top is the y offset of the title row on every page after the first.
            /// </summary>
            private int _top;

            private int _lineheight;
            private int _fontsize;

            /// <summary>
            /// These are borrowed from Generate and are never disposed here.
            /// </summary>
            private Image _headerImage;
            private Image _footerImage;

            /// <summary>
            /// body must hold data, titles and sum arrays; a missing titles or sum makes the Select
            /// throw.
            /// </summary>
            public Body(XmlNode xmlNode, JObject body, string[] size, string[] margin, Image headerImage, Image footerImage)
            {
                _xmlNode = xmlNode;
                // Each data element is a JSON object whose property values, in property order,
                // fill the columns from left to right.
                _data = body["data"] as JArray;
                _titles = ((JArray)body["titles"]).Select(t => t.ToString()).ToList();
                _sum = ((JArray)body["sum"]).Select(t => t.ToString()).ToList();
                _sizeX = Convert.ToInt32(size[0]);
                _sizeY = Convert.ToInt32(size[1]);
                _marginTop = Convert.ToInt32(margin[0]);
                _marginRight = Convert.ToInt32(margin[1]);
                _marginBottom = Convert.ToInt32(margin[2]);
                _marginLeft = Convert.ToInt32(margin[3]);
                _width = _sizeX - _marginRight - _marginLeft;
                _height = _sizeY - _marginTop - _marginBottom;

                // The template values are reduced here, and every use below works with the reduced
                // numbers: a pagelinemin of 20 is stored as 18, and a pagelinestart of 15 as 14.
                _pagelinemin = Convert.ToInt32(xmlNode.SelectSingleNode("pagelinemin").InnerText) - 2;
                _pagelinestart = Convert.ToInt32(xmlNode.SelectSingleNode("pagelinestart").InnerText) - 1;
                _pagelinemax = Convert.ToInt32(xmlNode.SelectSingleNode("pagelinemax").InnerText) - 1;
                _pagelineend = Convert.ToInt32(xmlNode.SelectSingleNode("pagelineend").InnerText) - 2;
                _top = Convert.ToInt32(xmlNode.SelectSingleNode("top").InnerText);
                _lineheight = Convert.ToInt32(xmlNode.SelectSingleNode("lineheight").InnerText);
                _fontsize = Convert.ToInt32(xmlNode.SelectSingleNode("fontsize").InnerText);

                _headerImage = headerImage;
                _footerImage = footerImage;
            }

            /// <summary>
            /// Produces one full-page bitmap per page for pages 1 through PageInfo.TotalPages. Each
            /// page is drawn on a content-sized bitmap first and then copied inside the margins.
            /// </summary>
            public List<Image> Render(Color bgColor)
            {
                var imageList = new List<Image>();
                int page = 1;
                do
                {
                    var bitmap = new Bitmap(_width, _height);

                    var g = InvoiceHelper.GetGraphics(bitmap, bgColor);

                    if (page == 1)
                    {
                        // The header bitmap was built with the same width, size minus left and
                        // right margins, so this copies it at its own scale.
                        g.DrawImage(_headerImage,
                            new Rectangle(0, 0, _width, _headerImage.Height),
                            new Rectangle(0, 0, _headerImage.Width, _headerImage.Height), GraphicsUnit.Pixel);

                        var x = 0;
                        var y = _headerImage.Height + 4;
                        DrawRow(g, _titles, TitlesSetting, x, y, _lineheight, _fontsize, true);
                        y += _lineheight;

                        // On a one-page invoice the order is data rows, empty filler rows, the sum
                        // row and then the footer 2 px below.
                        if (PageInfo.TotalPages == 1)
                        {
                            var offsetY = 0;
                            for (int i = 0; i < _data.Count; i++)
                            {
                                var strs = _data[i].Select(t => ((JProperty)t).Value.ToString()).ToList();
                                this.DrawRow(g, strs, ColsSetting, x, y + offsetY, _lineheight, _fontsize);
                                offsetY += _lineheight;
                            }

                            // With _pagelinemin 18 and 5 rows this draws 13 empty rows. A single
                            // page occurs only when the count is at most _pagelinemin, so len is
                            // never negative here.
                            var len = _pagelinemin - _data.Count;
                            // Empty rows carry one string per column, so every column border is
                            // drawn.
                            var emptyStrs = Enumerable.Repeat("", ColsSetting.Count).ToList();
                            for (int i = 0; i < len; i++)
                            {
                                this.DrawRow(g, emptyStrs, ColsSetting, x, y + offsetY, _lineheight, _fontsize);
                                offsetY += _lineheight;
                            }

                            this.DrawRow(g, _sum, SumSetting, x, y + offsetY, _lineheight, _fontsize, true);
                            offsetY += _lineheight;
                            g.DrawImage(_footerImage,
                            new Rectangle(0, y + offsetY + 2, _width, _footerImage.Height),
                            new Rectangle(0, 0, _footerImage.Width, _footerImage.Height), GraphicsUnit.Pixel);
                        }
                        else
                        {
                            // Page one of several: rows 0 to _pagelinestart-1, then the pagebottom
                            // text. There is no sum row or footer on this page.
                            var offsetY = 0;
                            var i = _pagelinestart;

                            var pi = PageInfo;
                            // When page one is also the second-to-last page and PageInfo asks to
                            // borrow, page one stops one row early so the last page gets that row.
                            // --i only lowers the loop bound.
                            var lastIndex = (page == pi.TotalPages - 1 && pi.IsNeedBorrow) ? --i : i;
                            for (int j = 0; j < lastIndex; j++)
                            {
                                var strs = _data[j].Select(t => ((JProperty)t).Value.ToString()).ToList();
                                this.DrawRow(g, strs, ColsSetting, x, y + offsetY, _lineheight, _fontsize);
                                offsetY += _lineheight;
                            }

                            DrawPage(g, _xmlNode.SelectSingleNode("pagebottom"), x, y + offsetY, _width, page, PageInfo.TotalPages);
                        }
                    }
                    else
                    {
                        var pi = PageInfo;
                        // This is the last page of a multi-page invoice; of the pages after the
                        // first, only this one draws pagetop, the sum row and the footer.
                        if (pi.TotalPages == page)
                        {
                            var x = 0;
                            var y = 0;
                            DrawPage(g, _xmlNode.SelectSingleNode("pagetop"), x, y, _width, page, pi.TotalPages);
                            y += _top;
                            DrawRow(g, _titles, TitlesSetting, x, y, _lineheight, _fontsize, true);
                            y += _lineheight;

                            // Page one holds _pagelinestart rows and each page between holds
                            // _pagelinemax, so page 3 with 14 and 29 starts at row 43. When
                            // borrowing, it starts one row earlier to take the row the previous
                            // page left out.
                            int k = _pagelinestart + (page - 2) * _pagelinemax;
                            var firstIndex = pi.IsNeedBorrow ? --k : k;

                            var count = _data.Count;
                            var offsetY = 0;
                            for (int i = firstIndex; i < count; i++)
                            {
                                var strs = _data[i].Select(t => ((JProperty)t).Value.ToString()).ToList();
                                this.DrawRow(g, strs, ColsSetting, x, y + offsetY, _lineheight, _fontsize);
                                offsetY += _lineheight;
                            }

                            // Pads the table to _pagelineend slots: _pagelineend 20 with 7 rows on
                            // the page gives 13 empty rows; a negative len draws none.
                            var len = _pagelineend - (count - firstIndex);
                            var emptyStrs = Enumerable.Repeat("", ColsSetting.Count).ToList();
                            for (int i = 0; i < len; i++)
                            {
                                this.DrawRow(g, emptyStrs, ColsSetting, x, y + offsetY, _lineheight, _fontsize);
                                offsetY += _lineheight;
                            }

                            this.DrawRow(g, _sum, SumSetting, x, y + offsetY, _lineheight, _fontsize, true);
                            offsetY += _lineheight;
                            g.DrawImage(_footerImage,
                            new Rectangle(0, y + offsetY + 2, _width, _footerImage.Height),
                            new Rectangle(0, 0, _footerImage.Width, _footerImage.Height), GraphicsUnit.Pixel);
                        }
                        else
                        {
                            // A middle page draws the title row at _top, rows i to j-1 and
                            // pagebottom, with no pagetop, sum or footer.
                            var x = 0;
                            var y = _top;
                            DrawRow(g, _titles, TitlesSetting, x, y, _lineheight, _fontsize, true);
                            y += _lineheight;

                            int i = _pagelinestart + (page - 2) * _pagelinemax;
                            int j = i + _pagelinemax;

                            // This is the borrow on a middle page. With 43 rows, a start of 14 and
                            // a max of 29, page 2 draws rows 14 to 41 and the last page draws row
                            // 42 alone.
                            var lastIndex = (page == pi.TotalPages - 1 && pi.IsNeedBorrow) ? --j : j;

                            var offsetY = 0;
                            for (int k = i; k < lastIndex; k++)
                            {
                                var strs = _data[k].Select(t => ((JProperty)t).Value.ToString()).ToList();
                                this.DrawRow(g, strs, ColsSetting, x, y + offsetY, _lineheight, _fontsize);
                                offsetY += _lineheight;
                            }
                            DrawPage(g, _xmlNode.SelectSingleNode("pagebottom"), x, y + offsetY, _width, page, pi.TotalPages);
                        }
                    }

                    g.Dispose();
                    // Copies the content bitmap into a full-size page at the left and top margins,
                    // leaving the margins in the background color.
                    var itemBitmap = new Bitmap(_sizeX, _sizeY);
                    using (Graphics itemGraphics = InvoiceHelper.GetGraphics(itemBitmap, bgColor))
                    {
                        itemGraphics.DrawImage(bitmap, new Rectangle(_marginLeft, _marginTop, bitmap.Width, bitmap.Height),
                            new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                    }
                    bitmap.Dispose();
                    imageList.Add(itemBitmap);
                    page++;
                } while (PageInfo.TotalPages > page - 1);

                return imageList;
            }
            /// <summary>
            /// Draws a row with the InvoiceHelper font family, brush color and border width.
            /// </summary>
            private void DrawRow(Graphics g, List<string> strs, List<dynamic> ColsSetting, int locationX, int locationY, int lineHeight, int fontSize, bool isBold = false)
            {
                DrawRow(g, strs, ColsSetting, locationX, locationY, lineHeight, fontSize, InvoiceHelper.FontFamily, InvoiceHelper.BrushColor, InvoiceHelper.BorderWidth, isBold);
            }

            /// <summary>
            /// Draws each string in its column, left to right. Each cell gets a line at its left
            /// edge, then top and bottom lines and a closing right line span the drawn columns.
            /// ColsSetting must have at least as many entries as strs; with fewer strings, only the
            /// first columns get borders.
            /// </summary>
            private void DrawRow(Graphics g, List<string> strs, List<dynamic> ColsSetting, int locationX, int locationY, int lineHeight, int fontSize, string fontFamily, Color brushColor, int borderWidth, bool isBold = false, int paddingLeft = 5, int paddingRight = 5)
            {
                using (Brush brush = new SolidBrush(brushColor))
                {
                    using (Font font = new Font(fontFamily, fontSize, isBold ? FontStyle.Bold : FontStyle.Regular))
                    {
                        using (Pen pen = new Pen(brush, borderWidth))
                        {
                            var height = font.GetHeight(g);
                            var sumWidth = 0;
                            for (int i = 0; i < strs.Count; i++)
                            {
                                string text = strs[i];
                                var txtwidth = g.MeasureString(text, font).Width;
                                var colwidth = ColsSetting[i].Width;
                                var align = ColsSetting[i].Align;
                                float x;
                                if (align == "right")
                                {
                                    // For right alignment, a column starting at 100 and 200 wide
                                    // with text 50 wide gives x = 100 + 200 - 5 - 50 = 245.
                                    x = locationX + sumWidth + colwidth - paddingRight - txtwidth;
                                }
                                else if (align == "center")
                                {
                                    x = locationX + sumWidth + (colwidth - txtwidth) / 2;
                                }
                                else
                                {
                                    x = locationX + sumWidth + paddingLeft;
                                }
                                // Centers the text vertically: a 30 px row with a 14 px font
                                // height starts the text 8 px down.
                                float y = locationY + (lineHeight - height) / 2;
                                g.DrawString(text, font, brush, x, y);

                                var startPoint = new Point(locationX + sumWidth, locationY);
                                var endPoint = new Point(locationX + sumWidth, locationY + lineHeight);
                                g.DrawLine(pen, startPoint, endPoint);
                                sumWidth += colwidth;
                            }

                            var point1 = new Point(locationX, locationY);
                            var point2 = new Point(locationX + sumWidth, locationY);
                            g.DrawLine(pen, point1, point2);

                            var point3 = new Point(locationX, locationY + lineHeight);
                            var point4 = new Point(locationX + sumWidth, locationY + lineHeight);
                            g.DrawLine(pen, point3, point4);

                            // The closing line sits borderWidth pixels left of the row's end,
                            // while each cell's left line sits on its column start.
                            var point5 = new Point(locationX + sumWidth - borderWidth, locationY);
                            var point6 = new Point(locationX + sumWidth - borderWidth, locationY + lineHeight);
                            g.DrawLine(pen, point5, point6);
                        }
                    }
                }
            }

            /// <summary>
            /// Draws a page-number line. {0} is the page and {1} the total, so "Page {0} of {1}"
            /// gives "Page 2 of 3". The node's top is added to locationY. A missing pagetop or
            /// pagebottom node draws nothing.
            /// </summary>
            private void DrawPage(Graphics g, XmlNode xmlNode, int locationX, int locationY, int width, int pageNumber, int totalPages, int paddingLeft = 5, int paddingRight = 5)
            {
                if (xmlNode == null) { return; }
                var top = Convert.ToSingle(xmlNode.SelectSingleNode("top").InnerText);
                var align = xmlNode.SelectSingleNode("align")?.InnerText;
                var str = xmlNode.SelectSingleNode("text").InnerText;
                var size = Convert.ToSingle(xmlNode.SelectSingleNode("fontsize").InnerText);
                var txt = string.Format(str, pageNumber, totalPages);
                using (Font font = new Font(InvoiceHelper.FontFamily, size))
                {
                    using (Brush brush = new SolidBrush(InvoiceHelper.BrushColor))
                    {
                        var w = g.MeasureString(txt, font).Width;
                        float x;
                        if (align == "center")
                        {
                            x = locationX + (width - w) / 2;
                        }
                        else if (align == "right")
                        {
                            x = locationX + width - paddingRight - w;
                        }
                        else
                        {
                            x = locationX + paddingLeft;
                        }
                        float y = locationY + top;
                        g.DrawString(txt, font, brush, x, y);
                    }
                }
            }

            /// <summary>
            /// These settings are read again from the XML on every access, so each DrawRow call
            /// gets a new list.
            /// </summary>
            private List<dynamic> ColsSetting => GetWidths("cols/col");
            private List<dynamic> SumSetting => GetWidths("sum/col");
            private List<dynamic> TitlesSetting => GetWidths("titles/col");

            /// <summary>
            /// Each col text is "width" or "width,align", where width is an integer or "*". A text
            /// with three or more parts keeps left alignment, and any align other than right or
            /// center is drawn as left.
            /// </summary>
            private List<dynamic> GetWidths(string path)
            {
                var columns = new List<dynamic>();
                foreach (var col in _xmlNode.SelectNodes(path))
                {
                    var strs = ((XmlNode)col).InnerText.Split(',');
                    var align = "left";
                    if (strs.Length == 2) align = strs[1];
                    columns.Add(new { Width = strs[0], Align = align });
                }
                var starCount = columns.Count(t => t.Width == "*");
                var fixedWidth = columns.Where(t => t.Width != "*").Sum(t => Convert.ToInt32(t.Width));
                var average = 0;
                if (starCount > 0)
                {
                    // Star columns share what fixed columns leave, by integer division: a _width
                    // of 700 with columns 100, *, 200, * gives each star 200. With no star the
                    // widths are used as given and may not fill _width.
                    average = (_width - fixedWidth) / starCount;
                }
                return columns.Select<dynamic, dynamic>(t => new
                {
                    Width = t.Width == "*" ? average : Convert.ToInt32(t.Width),
                    Align = t.Align
                }).ToList();
            }

            /// <summary>
            /// Works out how many pages the item rows need. Example with the stored values
            /// _pagelinemin 18, _pagelinestart 14, _pagelinemax 29 and 50 rows: restRows = 36,
            /// fullPages = 1, remainder = 7, so there are 3 pages, with rows 0-13 on page 1, rows
            /// 14-42 on page 2 and rows 43-49 on page 3. This property is recomputed on every access.
            /// </summary>
            public dynamic PageInfo
            {
                // A remainder of 0 means the full middle pages already take every remaining row,
                // which would leave the last page empty; IsNeedBorrow makes the page before it
                // give up its last row. With 43 rows, a start of 14 and a max of 29, restRows is
                // 29, so there are 3 pages with borrowing.
                get
                {
                    var len = _data.Count;
                    // Any count up to _pagelinemin stays on one page, even when it is more than
                    // _pagelinestart; with no data this also gives one page.
                    if (len <= _pagelinemin)
                    {
                        return new
                        {
                            TotalPages = 1,
                            IsNeedBorrow = false
                        };
                    }

                    var restRows = len - _pagelinestart;
                    var fullPages = restRows / _pagelinemax;
                    var remainder = restRows % _pagelinemax;
                    return new
                    {
                        TotalPages = fullPages + 2,
                        IsNeedBorrow = remainder == 0
                    };
                }
            }
        }
    }
}
