/*
 * Takes F5 to reload the page and F12 to open the developer tools, and leaves every other key to
 * the browser.
 */
using CefSharp;
using CefSharp.WinForms;
using System.Windows.Forms;

namespace OrderShell
{
    /// <summary>
    /// F5 刷新，F12 打开开发者工具
    /// </summary>
    public class KeyboardHandler : IKeyboardHandler
    {
        public bool OnKeyEvent(ChromiumWebBrowser browser, Keys key)
        {
            if (key == Keys.F5)
            {
                // Passing false does not ignore the cache, so this is a normal reload.
                browser.Reload(false);
                return true;
            }
            if (key == Keys.F12)
            {
                browser.ShowDevTools();
                return true;
            }
            return false;
        }
    }
}
