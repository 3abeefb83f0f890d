/*
 * Tests the main window's close question, the tray menu, the Run registry value for start-up, the
 * custom message box and the browser's key and menu handlers. Most tests drive MainForm in-process
 * through Shell. Others start separate mono processes: OrderShell.exe in a copied output folder
 * against the update server from UpdaterTests.StartUpdateServer, clicked through xdotool by window
 * title; and Tests.exe itself, whose Main clicks the tray "退出" item. Start-up values are written
 * with AdminAction.exe and read back through Utility.GetStartupStatus and the registry.
 */
using CefSharp;
using Common;
using OrderShell;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class ShellTests
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>子进程：托盘菜单“退出”结束整个程序（Environment.Exit），返回 0；没有结束则返回 1。
        /// 参数 StartUp：先点托盘菜单“开机启动”</summary>
        static int Main(string[] args)
        {
            var shell = Shell.Start();
            // Any argument at all, not only "StartUp", triggers the start-up click.
            if (args.Length > 0) shell.Ui(() => shell.Get<ToolStripMenuItem>("notifyMenuStartup").PerformClick());
            shell.Ui(() => shell.Get<ToolStripMenuItem>("notifyMenuExit").PerformClick());
            // This line is reached only if clicking "退出" returned without ending the process. In
            // that case the exit code is 1 rather than the 0 the tests expect.
            return 1;
        }

        /// <summary>X 窗口名称到窗口的对应（xdotool）</summary>
        static Dictionary<string, string> Windows()
        {
            var windows = new Dictionary<string, string>();
            // An empty --name pattern matches every visible window. When two windows share a
            // title, the id listed last overwrites the earlier one.
            foreach (var id in Xdotool("search --onlyvisible --name \"\"").Split('\n').Where(l => l != ""))
            {
                windows[Xdotool("getwindowname " + id).Trim()] = id;
            }
            return windows;
        }

        static string Xdotool(string args)
        {
            return Shell.Run("xdotool", args);
        }

        static string WaitForWindow(string name, string notId = null)
        {
            for (int i = 0; i < 100; i++)
            {
                // notId lets a caller wait for a new window with the same title as one it has
                // already seen.
                if (Windows().TryGetValue(name, out var id) && id != notId) return id;
                Thread.Sleep(100);
            }
            // After 100 tries at 100 ms plus the xdotool runs, a TimeoutException names the
            // missing window.
            throw new TimeoutException(name);
        }

        static void ClickWindow(string name)
        {
            var id = WaitForWindow(name);
            // 窗口刚出现时 Mono 可能还没准备好接收点击
            Thread.Sleep(500);
            // This moves the pointer to 5,5 inside the window found by that title and presses the
            // left button there.
            Xdotool("mousemove --window " + id + " 5 5 click 1");
        }

        /// <summary>输出目录中文件的副本，在临时目录下以 prefix 开头的新目录中</summary>
        static string CopyOfBin(string prefix)
        {
            // The Guid keeps repeated runs from colliding, and the prefix may contain spaces to
            // test such paths.
            var dir = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Only files at the top of the output folder are copied, not subfolders.
            foreach (var file in Directory.GetFiles(Bin)) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return dir;
        }

        /// <summary>
        /// 在复制的输出目录中启动 OrderShell.exe；updateconfig 指向更新服务器替代品（发布的版本与之相同）。
        /// 返回服务器收到的请求的记录。
        /// </summary>
        static string RunShell(string args)
        {
            var dir = CopyOfBin("shell-");
            Directory.CreateDirectory(Path.Combine(dir, "publish"));
            // An empty file is enough here. The server takes the version from the file name, and
            // only a POST would read the file.
            File.WriteAllText(Path.Combine(dir, "publish", "1.0.0.zip"), "");
            string requests;
            // The returned server is handled as a Process. The update server writes "METHOD path"
            // for every request to standard output, and that output is read back below.
            using (var server = UpdaterTests.StartUpdateServer(Path.Combine(dir, "publish"), dir, "OrderShell.exe", "OrderShell"))
            {
                using (var shell = Process.Start(new ProcessStartInfo("mono", "OrderShell.exe " + args) { WorkingDirectory = dir, UseShellExecute = false }))
                {
                    try
                    {
                        // The first failure box's id is kept. After clicking "重新连接", a second
                        // failure box with a different id proves the reconnect attempt ran and
                        // failed again.
                        var first = WaitForWindow("与服务器连接失败");
                        ClickWindow("重新连接");
                        WaitForWindow("与服务器连接失败", first);
                        ClickWindow("退出程序");
                        Assert.True(shell.WaitForExit(10000));
                        // The shell must exit within 10 seconds with code 0 once "退出程序" is
                        // clicked.
                        Assert.Equal(0, shell.ExitCode);
                    }
                    finally
                    {
                        // The finally block kills a shell still running, and always kills the
                        // server. Its standard output then closes, so the ReadToEnd below can
                        // finish.
                        if (!shell.HasExited) shell.Kill();
                        server.Kill();
                    }
                }
                requests = server.StandardOutput.ReadToEnd();
            }
            Directory.Delete(dir, true);
            return requests;
        }

        [Fact]
        public void Start_StartsUpdater_AsksAgainOnReconnect_ExitEnds()
        {
            // A plain start must have asked the update server for its version.
            Assert.Contains("GET /version", RunShell(""));
        }

        [Fact]
        public void StartFromUpdater_DoesNotStartUpdater()
        {
            // Started with the argument "Updater", the shell must not request the version at all,
            // even across the reconnect.
            Assert.DoesNotContain("GET /version", RunShell("Updater"));
        }

        [Fact]
        public void Close_CancelKeepsWindow_ExitEndsProgram()
        {
            var shell = Shell.Start();
            // Cancel keeps the window. "退出程序" must then end the UI thread within 10 seconds and
            // leave the form disposed.
            shell.Close("取消");
            Assert.True(shell.Ui(() => shell.Form.Visible));
            shell.Close("退出程序");
            Assert.True(shell.Thread.Join(10000));
            Assert.True(shell.Form.IsDisposed);
        }

        [Fact]
        public void Tray_ShowsWindow_StartupFollowsRegistry()
        {
            var shell = Shell.Start();
            var notifyIcon = shell.Get<NotifyIcon>("notifyIcon");
            var startup = shell.Get<ToolStripMenuItem>("notifyMenuStartup");
            // "最小化到托盘" hides the form and shows the tray icon, whose start-up item mirrors
            // Utility.GetStartupStatus.
            shell.Close("最小化到托盘");
            Assert.False(shell.Ui(() => shell.Form.Visible));
            Assert.True(notifyIcon.Visible);
            Assert.Equal(Utility.GetStartupStatus(), startup.Checked);

            shell.Ui(() => shell.Get<ToolStripMenuItem>("notifyMenuShow").PerformClick());
            // 没有窗口管理器时 Xvfb 不会真的最大化，这里只看窗口重新显示在任务栏中
            Assert.True(shell.Ui(() => shell.Form.Visible && shell.Form.ShowInTaskbar));
            Assert.False(notifyIcon.Visible);

            shell.Close("最小化到托盘");
            // The private handler is called by reflection with a synthetic left-button event whose
            // click count is 2.
            shell.Ui(() => typeof(MainForm).GetMethod("notifyIcon_MouseDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(shell.Form, new object[] { notifyIcon, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) }));
            Assert.True(shell.Ui(() => shell.Form.Visible));

            // Clicking the start-up item twice flips both the check mark and the registry value,
            // then restores them. The test therefore leaves start-up as it found it.
            bool before = startup.Checked;
            shell.Ui(() => startup.PerformClick());
            Assert.NotEqual(before, startup.Checked);
            Assert.Equal(Utility.GetStartupStatus(), startup.Checked);
            shell.Ui(() => startup.PerformClick());
            Assert.Equal(before, startup.Checked);
            Assert.Equal(before, Utility.GetStartupStatus());
            shell.Close("退出程序");

            // 程序目录的路径含空格时，写入的是完整的路径
            var dir = CopyOfBin("order shell ");
            // The copy's folder name contains spaces, and the Run value must hold the full path of
            // Tests.exe inside it.
            try
            {
                // Tests.exe run with "StartUp" clicks the start-up item and then "退出". Only the
                // 30-second exit is checked, not the exit code.
                using (var process = Process.Start(new ProcessStartInfo("mono", "Tests.exe StartUp") { WorkingDirectory = dir, UseShellExecute = false }))
                {
                    Assert.True(process.WaitForExit(30000));
                }
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                {
                    Assert.Equal(Path.Combine(dir, "Tests.exe"), key.GetValue("Tests.exe"));
                }
            }
            finally
            {
                // The finally block runs AdminAction for the Tests.exe value whatever the outcome,
                // then deletes the copied folder.
                AdminAction("StartUp Tests.exe - False");
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TrayExit_EndsProgram()
        {
            // With no arguments, Main clicks only "退出". Exit code 0 shows that the menu ended the
            // whole process.
            using (var process = Process.Start(new ProcessStartInfo("mono", "Tests.exe") { WorkingDirectory = Bin, UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void Browser_F5Reloads_F12OpensDevTools_RightClickShowsNoMenu()
        {
            var shell = Shell.Start();
            var browser = shell.Browser;
            var loaded = new ManualResetEventSlim();
            browser.FrameLoadEnd += (s, e) => loaded.Set();
            // F5 must be reported as handled and must reload a frame within 5 seconds.
            Assert.True(shell.Ui(() => browser.KeyboardHandler.OnKeyEvent(browser, Keys.F5)));
            Assert.True(loaded.Wait(5000));

            shell.Ui(() => browser.KeyboardHandler.OnKeyEvent(browser, Keys.F12));
            // Single throws unless exactly one open form is titled "DevTools".
            var devTools = shell.Ui(() => Application.OpenForms.Cast<Form>().Single(f => f.Text == "DevTools"));
            Assert.True(devTools.Visible);

            var menu = new ContextMenuStrip();
            menu.Items.Add("Reload");
            // A menu holding one item must come back from the handler with no items.
            browser.MenuHandler.OnBeforeContextMenu(browser, menu);
            Assert.Empty(menu.Items);

            shell.Close("退出程序");
            // Closing the main window must also dispose the DevTools window.
            Assert.True(devTools.IsDisposed);
        }
    
        static void AdminAction(string args)
        {
            // AdminAction.exe runs from the output folder. Its output and exit code are not
            // checked.
            Shell.Run("mono", "AdminAction.exe " + args, Bin);
        }

        [Fact]
        public void StartupValue_WrittenAndRemovedByAdminAction_ReadForTheRunningExeOnly()
        {
            // A value for other.exe must not count as start-up for the running exe. Only a value
            // under this exe's own name turns the status true, and False removes it again. The
            // last call clears the other.exe value.
            var exe = Path.GetFileName(Application.ExecutablePath);
            AdminAction("StartUp other.exe /opt/other.exe True");
            Assert.False(Utility.GetStartupStatus());
            AdminAction("StartUp " + exe + " " + Application.ExecutablePath + " True");
            Assert.True(Utility.GetStartupStatus());
            AdminAction("StartUp " + exe + " " + Application.ExecutablePath + " False");
            Assert.False(Utility.GetStartupStatus());
            AdminAction("StartUp other.exe /opt/other.exe False");
        }

        [Fact]
        public async System.Threading.Tasks.Task MessageBoxEx_ButtonsCarryTextsInOrder_DefaultPreselected_ReturnTheirResults()
        {
            var texts = new[] { "退出程序", "最小化到托盘", "取消" };
            var expected = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
            for (int i = 0; i < texts.Length; i++)
            {
                // Show blocks until a button is pressed, so it runs on a pool thread while this
                // thread finds the box by its text "问题". The custom texts replace the button
                // captions in order. Button2 makes the second caption the AcceptButton, and the
                // buttons return Yes, No and Cancel.
                var result = System.Threading.Tasks.Task.Run(() => MessageBoxEx.Show("问题", "标题", MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Information, MessageBoxDefaultButton.Button2, texts));
                var box = Shell.WaitForBox("问题");
                Assert.Equal(texts, Shell.Buttons(box).Select(b => b.Text));
                Assert.Equal("最小化到托盘", ((Button)box.AcceptButton).Text);
                Shell.Click(box, texts[i]);
                Assert.Equal(expected[i], await result);
            }
        }
    }
}
