/*
 * Redirects popups into the current browser: the target URL loads in place, and returning true
 * stops a new window from opening.
 */
using CefSharp;
using CefSharp.WinForms;

namespace OrderShell
{
    /// <summary>
    /// 弹出窗口在当前浏览器中打开
    /// </summary>
    public class LifeSpanHandler : ILifeSpanHandler
    {
        public bool OnBeforePopup(ChromiumWebBrowser browser, string targetUrl)
        {
            browser.Load(targetUrl);
            return true;
        }
    }
}
