/*
 * Starts the desktop client. It installs handlers that log any unhandled exception to error.log,
 * and launches Updater.exe from the program folder unless the first argument is Updater. It then
 * runs MainForm on an STA thread until that form closes.
 */
using Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace OrderShell
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            //更新程序更新后以参数 Updater 重新启动本程序，此时不再检查更新
            if (args.Length == 0 || args[0] != "Updater")
            {
                try
                {
                    using (var process = new Process())
                    {
                        process.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe");
                        process.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                        process.StartInfo.Arguments = AppDomain.CurrentDomain.BaseDirectory;
                        // Start returns without waiting, so the updater runs alongside this
                        // program; disposing the Process object does not stop it.
                        process.Start();
                    }
                }
                catch (Exception ex)
                {
                    // A missing Updater.exe or any other launch failure is only logged, and
                    // startup continues.
                    LogHelper.Error("Start Updater", ex);
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Handling ThreadException stops UI-thread exceptions from ending the application, so
            // it keeps running after logging.
            LogHelper.Error("Application_ThreadException", e.Exception);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            // ExceptionObject may not be an Exception, in which case ex is null and the logged
            // details come out empty.
            LogHelper.Error("CurrentDomain_UnhandledException", ex);
        }
    }
}
