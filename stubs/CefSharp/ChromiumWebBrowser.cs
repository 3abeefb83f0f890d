// 替代品（stand-in）：CefSharp 的 WinForms 浏览器控件。不渲染网页：句柄创建后在后台线程用
// HTTP GET 加载地址，在该线程上为主框架触发 FrameLoadEnd，其源码为网页内容；连接失败时为
// 空白页 <html><head></head><body></body></html>。按键和右键交给 KeyboardHandler 与 MenuHandler。
// 不执行脚本，也不会弹出窗口或下载文件。
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IBrowserHost, IBrowser
    {
        private Form _devTools;
        private string _source;

        public ChromiumWebBrowser(string address, object requestContext)
        {
            Address = address;
        }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public string Address { get; private set; }
        public BrowserSettings BrowserSettings { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public void Load(string url)
        {
            Address = url;
            Task.Run(() =>
            {
                try
                {
                    using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        _source = client.DownloadString(url);
                    }
                }
                catch (Exception)
                {
                    _source = "<html><head></head><body></body></html>";
                }
                FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(new Frame(true, _source)));
            });
        }

        public void Reload(bool ignoreCache)
        {
            Load(Address);
        }

        public IBrowserHost GetBrowserHost()
        {
            return this;
        }

        public IBrowser GetBrowser()
        {
            return this;
        }

        /// <summary>
        /// Ignores the level in this stub, while CefSharp changes the page zoom.
        /// </summary>
        public void SetZoomLevel(double zoomLevel)
        {
        }

        /// <summary>
        /// Does nothing in this stub, whereas CefSharp closes the browser.
        /// </summary>
        public void CloseBrowser(bool forceClose)
        {
        }

        /// <summary>开发者工具窗口：显示当前网页源码</summary>
        public void ShowDevTools()
        {
            if (_devTools == null || _devTools.IsDisposed)
            {
                _devTools = new Form { Text = "DevTools", Width = 800, Height = 600 };
                _devTools.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Text = _source });
            }
            _devTools.Show();
        }

        public void CloseDevTools()
        {
            _devTools?.Close();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Load(Address);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            e.Handled = KeyboardHandler != null && KeyboardHandler.OnKeyEvent(this, e.KeyCode);
            base.OnKeyDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            var menu = new ContextMenuStrip();
            menu.Items.Add("Reload", null, (sender, args) => Reload(false));
            MenuHandler?.OnBeforeContextMenu(this, menu);
            if (menu.Items.Count > 0)
            {
                menu.Show(this, e.Location);
            }
        }
    }
}
