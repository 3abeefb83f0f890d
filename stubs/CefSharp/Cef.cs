// 替代品（stand-in）：CefSharp 浏览器引擎无法获得。这里只有 OrderShell 用到的成员，
// 不渲染网页，只让外壳程序能运行：初始化与关闭什么也不做。
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.WinForms;

namespace CefSharp
{
    public static class Cef
    {
        /// <summary>
        /// Does nothing and always returns true in this stub, while CefSharp's Initialize starts
        /// the browser engine and returns false if that fails.
        /// </summary>
        public static bool Initialize(CefSettings settings, bool performDependencyCheck, object browserProcessHandler)
        {
            return true;
        }

        public static void EnableHighDPISupport()
        {
        }

        /// <summary>
        /// Empty in this stub; CefSharp's Shutdown releases the browser engine.
        /// </summary>
        public static void Shutdown()
        {
        }
    }

    public class CefSettings
    {
        public string Locale { get; set; }
        public string AcceptLanguageList { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public bool PersistSessionCookies { get; set; }
        public string LogFile { get; set; }
        public string UserDataPath { get; set; }
        public string CachePath { get; set; }
        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
        public static bool SubprocessExitIfParentProcessClosed { get; set; }
    }

    public class BrowserSettings
    {
        public CefState FileAccessFromFileUrls { get; set; }
        public CefState UniversalAccessFromFileUrls { get; set; }
    }

    public enum CefState
    {
        Disabled
    }

    public enum LogSeverity
    {
        Error
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    /// <summary>
    /// 网页可调用的对象，按名称保存，可读
    /// </summary>
    public class JavascriptObjectRepository
    {
        public Dictionary<string, object> Objects { get; } = new Dictionary<string, object>();

        public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
        {
            Objects.Add(name, objectToBind);
        }

        public void UnRegisterAll()
        {
            Objects.Clear();
        }
    }

    public class Frame
    {
        private readonly string _source;

        public Frame(bool isMain, string source)
        {
            IsMain = isMain;
            _source = source;
        }

        public bool IsMain { get; }

        public Task<string> GetSourceAsync()
        {
            return Task.FromResult(_source);
        }
    }

    public class FrameLoadEndEventArgs : System.EventArgs
    {
        public FrameLoadEndEventArgs(Frame frame)
        {
            Frame = frame;
        }

        public Frame Frame { get; }
    }

    public interface IBrowserHost
    {
        void SetZoomLevel(double zoomLevel);
    }

    public interface IBrowser
    {
        void CloseBrowser(bool forceClose);
    }

    /// <summary>弹出窗口：返回 true 表示已处理，不再打开新窗口</summary>
    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(ChromiumWebBrowser browser, string targetUrl);
    }

    /// <summary>右键菜单显示前调用，可修改菜单项</summary>
    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(ChromiumWebBrowser browser, ContextMenuStrip menu);
    }

    /// <summary>按键：返回 true 表示已处理</summary>
    public interface IKeyboardHandler
    {
        bool OnKeyEvent(ChromiumWebBrowser browser, Keys key);
    }

    /// <summary>下载：给出建议文件名和内容</summary>
    public interface IDownloadHandler
    {
        void OnBeforeDownload(ChromiumWebBrowser browser, string suggestedFileName, byte[] data);
    }
}
