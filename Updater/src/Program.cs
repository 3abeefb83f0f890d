/*
 * Entry point that decides whether an update is needed and then shows the update form. It reads
 * the config from the directory given on the command line and fetches version info JSON from the
 * configured server. It exits unless the remote version is newer. Without administrator rights it
 * starts itself again with elevation and exits. Otherwise it ends the listed processes and runs
 * MainForm.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Updater
{
    /// <summary>
    /// JSON shape of the updateconfig file in the main app directory.
    /// </summary>
    public class UpdateConfig
    {
        public string MainApp { get; set; }
        public string[] Kills { get; set; }
        public string Server { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// JSON returned by the configured Server URL.
    /// </summary>
    public class VersionInfo
    {
        public string Version { get; set; }
        public string PackageName { get; set; }
        public string DownloadUrl { get; set; }
    }

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // 120000 ms is two minutes; the version request and the package download both use this
            // shared instance.
            HttpClientHelper.GetInstance().Timeout = TimeSpan.FromMilliseconds(120000);

            if (args.Length == 0)
            {
                Environment.Exit(0);
            }
            // Arguments are joined with spaces, so a path split at a space is rebuilt: "C:\My" and
            // "App" give "C:\My App".
            string mainAppDirectory = string.Join(" ", args);
            UpdateConfig updateConfig = null;
            VersionInfo versionInfo = null;

            try
            {
                using (var fs = new FileStream(Path.Combine(mainAppDirectory, Global.UPDATE_CONFIG_FILE), FileMode.Open, FileAccess.Read))
                using (var sr = new StreamReader(fs))
                {
                    updateConfig = JsonConvert.DeserializeObject<UpdateConfig>(sr.ReadToEnd());
                }
                // Blocks on the request, since Main is synchronous.
                versionInfo = JsonConvert.DeserializeObject<VersionInfo>(HttpClientHelper.GetInstance().GetStringAsync(updateConfig.Server).Result);
                // An equal or older remote version ends the program with no window shown.
                if (Utility.ParseVersion(versionInfo.Version) <= Utility.ParseVersion(updateConfig.Version))
                {
                    //不需要更新
                    Environment.Exit(0);
                }

                //获取权限
                if (!PermissionHelper.IsAdministrator())
                {
                    using (var process = new Process())
                    {
                        process.StartInfo.FileName = Path.GetFileName(Application.ExecutablePath);
                        process.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                        process.StartInfo.Arguments = mainAppDirectory;
                        // Shell execute with the "runas" verb asks for elevation; the new instance
                        // gets the same directory and repeats every check.
                        process.StartInfo.Verb = "runas";
                        process.StartInfo.UseShellExecute = true;
                        process.Start();
                    }
                    Environment.Exit(0);
                }

            }
            catch (Exception ex)
            {
                // Any failure in reading the config, fetching the version or relaunching is logged
                // and ends the program without UI.
                LogHelper.Error("Updater_Main", ex);
                Environment.Exit(0);
            }

            // Processes are ended before the form starts, and again inside the update before files
            // are replaced.
            Utility.KillProcesses(updateConfig.Kills);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(mainAppDirectory, updateConfig, versionInfo));
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            LogHelper.Error("Application_ThreadException", e.Exception);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            LogHelper.Error("CurrentDomain_UnhandledException", ex);
        }
    }
}
