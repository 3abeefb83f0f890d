/*
 * Asks the user where a download should go, with the suggested name prefilled, and writes the
 * whole byte array there.
 */
using CefSharp;
using CefSharp.WinForms;
using System.IO;
using System.Windows.Forms;

namespace OrderShell
{
    /// <summary>
    /// 下载时询问保存位置（默认为建议的文件名），保存到该处
    /// </summary>
    public class DownloadHandler : IDownloadHandler
    {
        public void OnBeforeDownload(ChromiumWebBrowser browser, string suggestedFileName, byte[] data)
        {
            using (var dialog = new SaveFileDialog { FileName = suggestedFileName })
            {
                // Cancelling the dialog discards the data, and nothing is written.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    File.WriteAllBytes(dialog.FileName, data);
                }
            }
        }
    }
}
