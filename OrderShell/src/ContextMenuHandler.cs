/*
 * Suppresses the browser's right-click menu by removing every item before it is shown.
 */
using CefSharp;
using CefSharp.WinForms;
using System.Windows.Forms;

namespace OrderShell
{
    /// <summary>
    /// 不显示右键菜单
    /// </summary>
    public class ContextMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(ChromiumWebBrowser browser, ContextMenuStrip menu)
        {
            menu.Items.Clear();
        }
    }
}
