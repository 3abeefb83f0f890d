/*
 * Gives tests a running MainForm and a way to drive it from other threads. Ui marshals calls onto
 * the form's own thread through Invoke, and Get reads private MainForm fields by reflection. The
 * static helpers find a MessageBoxEx by its label text, click its buttons and run external
 * commands. Start must come first and returns only once the form is enabled and shown in the
 * taskbar. Close ends the form through its exit question.
 */
using CefSharp.WinForms;
using OrderShell;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 在自己的界面线程上运行 MainForm（与 Program 相同）。固定网址在这里总是连接失败：
    /// 等到“与服务器连接失败”出现后，让网页改从本地文件加载，再点“重新连接”，如同服务器恢复。
    /// </summary>
    public class Shell
    {
        /// <summary>
        /// Both fields are set by Start. The form is created on Thread, so its controls must be
        /// touched only through Ui or Invoke.
        /// </summary>
        public MainForm Form;
        public Thread Thread;

        public static Shell Start()
        {
            var shell = new Shell();
            // This flag is written on the UI thread and read after ready.Wait(), which ensures the
            // test thread sees it only after Set.
            bool welcomeShown = false;
            var ready = new ManualResetEventSlim();
            shell.Thread = new Thread(() =>
            {
                shell.Form = new MainForm();
                // The check runs right after the constructor and before Application.Run, so a
                // WelcomeForm must already be open when construction ends.
                welcomeShown = Application.OpenForms.OfType<WelcomeForm>().Any();
                ready.Set();
                Application.Run(shell.Form);
            });
            // WinForms expects its UI thread to be a single-threaded apartment.
            shell.Thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive if the form is never
            // closed.
            shell.Thread.IsBackground = true;
            shell.Thread.Start();
            ready.Wait();
            Assert.True(welcomeShown);

            var box = WaitForBox("与服务器连接失败");
            // By the time the connection failure box shows, the welcome form must be gone.
            Assert.False(shell.Ui(() => Application.OpenForms.OfType<WelcomeForm>().Any()));
            var page = Path.Combine(Path.GetTempPath(), "ordershell-page.html");
            File.WriteAllText(page, "<html><head></head><body>订单</body></html>");
            shell.Browser.Load(new Uri(page).AbsoluteUri);
            // This waits up to 100 × 50 ms for ShowInTaskbar without failing on timeout. The
            // assertion after the click does the failing.
            for (int i = 0; i < 100 && !shell.Ui(() => shell.Form.ShowInTaskbar); i++) Thread.Sleep(50);
            // Click returns once the box is disposed, or after about 5 seconds.
            Click(box, "重新连接");
            Assert.True(shell.Ui(() => shell.Form.Enabled && shell.Form.ShowInTaskbar));
            return shell;
        }

        public ChromiumWebBrowser Browser => Get<ChromiumWebBrowser>("_browser");

        public T Get<T>(string field)
        {
            // The field must exist as a private instance field of MainForm. Otherwise GetField
            // returns null and the call throws NullReferenceException.
            return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public T Ui<T>(Func<T> func)
        {
            // Invoke runs func on the form's thread and blocks until it returns. The boxed result
            // is cast back to T.
            return (T)Form.Invoke(func);
        }

        public void Ui(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>等待显示 text 的 MessageBoxEx</summary>
        public static MessageBoxEx WaitForBox(string text)
        {
            // This polls 200 × 50 ms, about 10 seconds. Every open MessageBoxEx must contain a
            // control named lblText, or the indexing throws. Only a visible box is returned.
            for (int i = 0; i < 200; i++)
            {
                var box = Application.OpenForms.OfType<MessageBoxEx>().FirstOrDefault(f => f.Controls.Find("lblText", true)[0].Text == text);
                if (box != null && box.Visible) return box;
                Thread.Sleep(50);
            }
            throw new TimeoutException(text);
        }

        public static Button[] Buttons(MessageBoxEx box)
        {
            // The buttons come back in the order of the pnlButtons panel's Controls collection.
            return box.Controls.Find("pnlButtons", true)[0].Controls.OfType<Button>().ToArray();
        }

        public static void Click(MessageBoxEx box, string text)
        {
            // PerformClick runs on the box's own thread. First throws if no button carries that
            // text. The loop then waits up to 5 seconds for the box to be disposed, without
            // failing.
            box.Invoke(new Action(() => Buttons(box).First(b => b.Text == text).PerformClick()));
            for (int i = 0; i < 100 && !box.IsDisposed; i++) Thread.Sleep(50);
        }

        /// <summary>运行命令，等它结束，返回标准输出</summary>
        public static string Run(string file, string args, string dir = null)
        {
            // An empty WorkingDirectory means the current directory. Only standard output is
            // redirected. It is read to the end before WaitForExit, so a full pipe cannot stall
            // the child.
            using (var process = Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = dir ?? "", UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>关闭窗口，在“您确定要退出程序吗？”中点 answer</summary>
        public void Close(string answer)
        {
            // BeginInvoke does not wait. Invoke would block the test thread until the modal exit
            // question closed, and then nothing could click it.
            Form.BeginInvoke(new Action(() => Form.Close()));
            Click(WaitForBox("您确定要退出程序吗？"), answer);
        }
    }
}
