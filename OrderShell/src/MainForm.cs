/*
 * Hosts an embedded Chromium browser in a form that stays minimized and off the taskbar behind a
 * welcome form until the first main-frame load returns a real page. At that point it maximizes the
 * window and zooms the page to match the screen DPI. The constructor initializes CEF and adds the
 * browser before the designer builds the tray icon and menu. Closing the form offers three
 * choices: exit, which tears down the browser and CEF; hide to the tray; or cancel. The tray menu
 * can show the window again, exit, or toggle start-on-boot through an elevated helper process.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Common;

namespace OrderShell
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        private ChromiumWebBrowser _browser;
        private WelcomeForm _welcomeForm;

        public MainForm()
        {
            // InitBrowser runs before InitializeComponent. So it can use only _browser and CEF,
            // not the tray icon or menu fields, which are still null at that point.
            InitBrowser();
            InitializeComponent();
            this.Text = "大巨批零订单管理系统V3.0";
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // The form stays hidden from the taskbar until _browser_FrameLoadEnd sees a good
            // main-frame load and maximizes it.
            Welcome();
        }

        private void Welcome()
        {
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;
            _welcomeForm = new WelcomeForm();
            _welcomeForm.Show();
        }

        void InitBrowser()
        {
            // Logs, cookies, user data and cache all live under Global.LocalApplicationData.
            // PersistSessionCookies keeps session cookies across restarts.
            CefSettings settings = new CefSettings();
            settings.Locale = "zh-CN";
            settings.AcceptLanguageList = "zh-CN";
            settings.MultiThreadedMessageLoop = true;
            settings.LogSeverity = LogSeverity.Error;
            settings.PersistSessionCookies = true;
            settings.LogFile = Path.Combine(Global.LocalApplicationData, "ceflog.log");
            settings.UserDataPath = Path.Combine(Global.LocalApplicationData, "UserData");
            // These two switches turn off proxy auto-detection and proxy use, so requests go out
            // directly.
            settings.CefCommandLineArgs.Add("proxy-auto-detect", "0");
            settings.CefCommandLineArgs.Add("no-proxy-server", "1");
            settings.CachePath = Path.Combine(Global.LocalApplicationData, "Cache");
            settings.CefCommandLineArgs.Add("disable-application-cache", "1");
            settings.CefCommandLineArgs.Add("disable-gpu", "1");
            // CefSharp allows Cef.Initialize only once per process, so every CefSettings value
            // must be set above this call, and so must high-DPI support and subprocess auto-exit.
            Cef.EnableHighDPISupport();
            CefSharpSettings.SubprocessExitIfParentProcessClosed = true;//父进程退出后自动关闭
            Cef.Initialize(settings, false, browserProcessHandler: null);

            // This is set after Initialize but before the browser is created, so the legacy
            // binding applies to the Register call below.
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;//Legacy绑定
            var browserSettings = new BrowserSettings();
            // Pages loaded from file URLs get no access to other files or origins.
            browserSettings.FileAccessFromFileUrls = CefState.Disabled;
            browserSettings.UniversalAccessFromFileUrls = CefState.Disabled;
            _browser = new ChromiumWebBrowser("https://order.braravo.cn", null);
            _browser.FrameLoadEnd += _browser_FrameLoadEnd;
            _browser.BrowserSettings = browserSettings;
            _browser.LifeSpanHandler = new LifeSpanHandler();
            _browser.MenuHandler = new ContextMenuHandler();
            _browser.KeyboardHandler = new KeyboardHandler();
            _browser.DownloadHandler = new DownloadHandler();
            this.Controls.Add(_browser);
            _browser.Dock = DockStyle.Fill;
            var jscallManager = new JSCallManager(this, _browser);
            // Page scripts see jscallManager as the global object "_browser". The false argument
            // registers it as a synchronous binding rather than an async one.
            _browser.JavascriptObjectRepository.Register("_browser", jscallManager, false, BindingOptions.DefaultBinder);
        }

        /// <summary>
        /// CEF raises FrameLoadEnd off the UI thread and for every frame, subframes included. That
        /// is why form work goes through Invoke. Closing the welcome form may run several times,
        /// and the IsDisposed check turns the later calls into no-ops.
        /// </summary>
        private async void _browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                if (!this._welcomeForm.IsDisposed)
                {
                    this._welcomeForm.Close();
                }
            }));

            if (e.Frame.IsMain)
            {
                string content = await e.Frame.GetSourceAsync();

                //显示该字符串证明网络验证失败
                if (content == "<html><head></head><body></body></html>")
                {
                    var result = MessageBoxEx.Show("与服务器连接失败", "错误",
                       MessageBoxButtons.YesNo,
                       MessageBoxIcon.Error,
                       MessageBoxDefaultButton.Button1,
                       new string[] { "重新连接", "退出程序" });
                    if (result == DialogResult.Yes)
                    {
                        _browser.Reload(true);
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                }
                else
                {
                    // Unsubscribing after the first good page means later navigations do not
                    // re-maximize the window or reset the zoom.
                    this._browser.FrameLoadEnd -= _browser_FrameLoadEnd;
                    this.Invoke(new Action(() =>
                    {
                        WindowState = FormWindowState.Maximized;
                        ShowInTaskbar = true;
                        //设置缩放 匹配高DPI像素 
                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                        {
                            float xDpi = graphics.DpiX;
                            float zoomLevel = 1;
                            // Only these five exact DPI values map to a zoom. Any other value
                            // keeps 1 and no zoom is set. SetZoomLevel takes a level, not a scale:
                            // each level zooms by 1.2 and 0 is 100%, so 144 dpi's 1.5 is passed as
                            // log base 1.2 of 1.5.
                            switch (xDpi)
                            {
                                case 96F:
                                    zoomLevel = 1.0F;
                                    break;
                                case 120F:
                                    zoomLevel = 1.25F;
                                    break;
                                case 144F:
                                    zoomLevel = 1.5F;
                                    break;
                                case 168F:
                                    zoomLevel = 1.75F;
                                    break;
                                case 192F:
                                    zoomLevel = 2F;
                                    break;
                            }
                            // At 96 dpi or any unlisted value, zoomLevel stays 1 and the browser
                            // keeps its default zoom.
                            if (zoomLevel > 1)
                            {
                                _browser.GetBrowserHost().SetZoomLevel(Math.Log(zoomLevel, 1.2));
                            }
                        }
                        this.Activate();
                    }));
                }
            }
        }

        /// <summary>
        /// The order is: unregister script objects, close dev tools, force-close the browser,
        /// dispose the control, then shut down CEF. Shutdown runs even when _browser is null, and
        /// Initialize cannot be called again in this process afterwards.
        /// </summary>
        private void DisposeBrowser()
        {
            _browser?.JavascriptObjectRepository.UnRegisterAll();
            _browser?.CloseDevTools();
            _browser?.GetBrowser().CloseBrowser(true);
            _browser?.Dispose();
            Cef.Shutdown();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Yes means exit, No means minimize to the tray, and Cancel is the default button.
                // Only the Yes path leaves e.Cancel false, so the form finishes closing once the
                // browser has been disposed.
                var result = MessageBoxEx.Show("您确定要退出程序吗？", "订单管理系统",
                   MessageBoxButtons.YesNoCancel,
                   MessageBoxIcon.Information,
                   MessageBoxDefaultButton.Button3,
                   new string[] { "退出程序", "最小化到托盘", "取消" });
                if (result == DialogResult.Yes)
                {
                    this.Hide();
                    DisposeBrowser();
                }
                else if (result == DialogResult.No)
                {
                    HideWindow();
                    e.Cancel = true;
                    // Re-reads the real start-on-boot state so the tray menu check mark matches it
                    // while the window is hidden.
                    notifyMenuStartup.Checked = Utility.GetStartupStatus();
                }
                else
                {
                    e.Cancel = true;
                }
            }
            catch(Exception ex)
            {
                // If an exception is thrown, it is logged and e.Cancel keeps whatever value it had
                // before the throw.
                LogHelper.Error("MainForm_FormClosing", ex);
            }
        }

        /// <summary>
        /// ShowWindow and HideWindow mirror each other: the tray icon is visible only while the
        /// form is hidden.
        /// </summary>
        private void ShowWindow()
        {
            this.SetVisibleCore(true);
            WindowState = FormWindowState.Maximized;
            this.Activate();
            ShowInTaskbar = true;
            notifyIcon.Visible = false;
        }

        private void HideWindow()
        {
            ShowInTaskbar = false;
            this.SetVisibleCore(false);
            WindowState = FormWindowState.Minimized;
            notifyIcon.Visible = true;
        }

        private void notifyMenuExit_Click(object sender, EventArgs e)
        {
            try
            {
                this.Hide();
                notifyIcon.Visible = false;
                DisposeBrowser();
                // Environment.Exit ends the process directly, so FormClosing and its exit prompt
                // do not run.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                LogHelper.Error("notifyMenuExit_Click", ex);
            }
        }

        private void notifyMenuShow_Click(object sender, EventArgs e)
        {
            ShowWindow();
        }

        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShowWindow();
        }

        /// <summary>
        /// The runas verb, which needs UseShellExecute, asks for elevation for the helper. Its
        /// arguments are "StartUp", the exe name, the full path, and the requested state as True or
        /// False. For example, an unchecked item passes True. If elevation is refused, Start throws
        /// and the error is logged. WaitForExit blocks the UI thread until the helper ends.
        /// </summary>
        private void notifyMenuStartup_Click(object sender, EventArgs e)
        {
            Process proc = null;
            try
            {
                string filename = Path.GetFileName(Application.ExecutablePath);
                string path = Application.ExecutablePath;
                proc = new Process();
                proc.StartInfo.FileName = "AdminAction.exe";
                proc.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.Verb = "runas";
                var status = !notifyMenuStartup.Checked;
                proc.StartInfo.Arguments = string.Format("StartUp \"{0}\" \"{1}\" {2}", filename, path, status);
                proc.Start();
                proc.WaitForExit();
            }
            catch (Exception ex)
            {
                LogHelper.Error("notifyMenuStartup_Click", ex);
            }
            finally
            {
                proc?.Dispose();
            }
            // The check mark is re-read from the system instead of being flipped, so a failed or
            // declined change leaves it accurate.
            notifyMenuStartup.Checked = Utility.GetStartupStatus();
        }
    }
}
