/*
 * Runs the update on a background task that the constructor starts, while the form only shows
 * progress. The task downloads the package, unzips it into a temp folder and lists the extracted
 * files. It then backs up the matching files in the main app directory, replaces them and writes
 * the new version into the config file. If any step throws after the backup finished, the backup
 * is copied back. In every case the task then starts the main app and ends the process. Progress
 * and status calls are marshalled onto the UI thread.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Updater
{

    public class Global
    {
        /// <summary>
        /// Name of the config file, combined with the main app directory and with the backup
        /// directory.
        /// </summary>
        public const string UPDATE_CONFIG_FILE = "updateconfig";
    }

    public partial class MainForm : Form
    {

        public MainForm(string mainAppDirectory, UpdateConfig updateConfig, VersionInfo versionInfo)
        {
            InitializeComponent();
            // The work runs on the thread pool so the constructor returns and Application.Run can
            // show the form; SetProgress and SetStatus wait until the control handles exist.
            Task.Run(async () => {
                this._mainAppDirectory = mainAppDirectory;
                this._versionInfo = versionInfo;
                this._updateConfig = updateConfig;
                // These three working folders sit under the updater's own base directory, not
                // under the main app directory.
                this._saveDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files");
                this._tempDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
                this._backDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "back");
                this._configFile = Path.Combine(_mainAppDirectory, Global.UPDATE_CONFIG_FILE);
                this._backConfigFile = Path.Combine(_backDirectory, Global.UPDATE_CONFIG_FILE);

                // StartUpdateAsync catches its own exceptions, so the main app is started whether
                // the update succeeded or was rolled back.
                await StartUpdateAsync();
                try
                {
                    using (var process = new Process())
                    {
                        process.StartInfo.WorkingDirectory = _mainAppDirectory;
                        process.StartInfo.FileName = _updateConfig.MainApp;
                        process.StartInfo.Arguments = "Updater";
                        process.Start();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("Start MainApp", ex);
                }
                // Ending the process is the only way the form goes away, because
                // MainForm_FormClosing cancels every close.
                Environment.Exit(0);
            });
          
        }


        private async Task StartUpdateAsync()
        {
            try
            {
                SetProgress(20);
                SetStatus("下载更新文件...");
                // Request body is a JSON object such as {"packageName":"pkg.zip"}, posted to
                // DownloadUrl.
                string jsonParas = JsonConvert.SerializeObject(new { packageName = this._versionInfo.PackageName });
                Utility.EnsureDirectory(_saveDirectory);
                string saveFile = Path.Combine(_saveDirectory, _versionInfo.PackageName);

                await HttpClientExtension.PostDownloadFileAsync(HttpClientHelper.GetInstance(), _versionInfo.DownloadUrl, jsonParas, saveFile);
                SetProgress(50);
                SetStatus("正在解压文件...");
                Utility.EnsureDirectory(_tempDirectory);
                // Emptied first so that the file list below holds only this package's files.
                Utility.ClearDirectory(_tempDirectory);
                ZipFile.ExtractToDirectory(saveFile, _tempDirectory);
                SetProgress(60);
                // The resulting list decides which files are backed up, deleted and replaced.
                List<string> tempFiles = Utility.LookHierarchy(_tempDirectory, _tempDirectory + "\\");
                // Processes named in the config are ended before any files in the main app
                // directory are touched.
                Utility.KillProcesses(_updateConfig.Kills);
                SetStatus("正在备份...");
                Utility.EnsureDirectory(_backDirectory);
                Utility.ClearDirectory(_backDirectory);
                Utility.CopyTargetFiles(_mainAppDirectory, _backDirectory, tempFiles);
                File.Copy(_configFile, _backConfigFile, true);
                // Set only after both the file backup and the config copy finished, so rollback
                // runs only from a complete backup.
                _isBackupSuccess = true;
                SetProgress(70);
                SetStatus("开始更新...");
                // Old copies of the package's files are deleted, then the whole extracted tree is
                // copied in.
                Utility.DeleteFiles(_mainAppDirectory, tempFiles);
                Utility.CopyDirectory(_tempDirectory, _mainAppDirectory);
                SetProgress(90);
                SetStatus("正在完成...");
                _updateConfig.Version = _versionInfo.Version;
                // FileMode.Create truncates the file; the version written here is what Program
                // compares against on the next run.
                using (var fs = new FileStream(_configFile, FileMode.Create, FileAccess.Write))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.Write(JsonConvert.SerializeObject(_updateConfig));
                    sw.Flush();
                }
                SetStatus("更新成功...");
                SetProgress(95);
            }
            catch (Exception ex)
            {
                LogHelper.Error("StartUpdateAsync", ex);
                SetStatus("更新失败，正在回滚...");
                SetProgress(60);
                // Without a finished backup there is nothing to restore, so a failure before that
                // point only updates the status.
                if (_isBackupSuccess)
                {
                    try
                    {  //恢复文件
                        Utility.KillProcesses(_updateConfig.Kills);
                        // The backup directory also holds the copied config file, so the old
                        // version number is copied back along with the files.
                        Utility.CopyDirectory(_backDirectory, _mainAppDirectory);
                        SetStatus("回滚成功");
                        LogHelper.Error("StartUpdateAsync_Rollback", new Exception("回滚成功"));
                    }
                    catch (Exception ex2)
                    {
                        LogHelper.Error("StartUpdateAsync_Rollback2", ex2);
                    }
                }
                SetProgress(95);
            }
            SetProgress(100);
        }

        //-----------------------------Private--------------------------------
        string _mainAppDirectory;
        string _saveDirectory;
        string _tempDirectory;
        string _backDirectory;
        string _configFile;
        string _backConfigFile;
        UpdateConfig _updateConfig;
        VersionInfo _versionInfo;
        bool _isBackupSuccess;

        /// <summary>
        /// Invoke needs a window handle, so the loop spins until the handle exists; the update runs
        /// on a background thread.
        /// </summary>
        private void SetProgress(int value)
        {
            while (!this.prgUpdate.IsHandleCreated) { }
            this.Invoke(new Action(() =>
            {
                this.prgUpdate.Value = value;
                this.prgUpdate.Refresh();
            }));
        }

        private void SetStatus(string status)
        {
            while (!this.lblStatus.IsHandleCreated) { }
            this.lblStatus.Invoke(new Action(() =>
            {
                this.lblStatus.Text = status;
                this.lblStatus.Refresh();
            }));
        }



        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancels every close request; the designer also hides the control box.
            e.Cancel = true;
        }
    }
}
