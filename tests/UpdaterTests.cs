/*
 * These tests run Updater.exe under mono against a throwaway app folder in the temp directory, and
 * also call three Utility helpers directly. The constructor seeds that folder with old files and a
 * shell script that stands in for the main program. Publish then builds a zip (or a junk file),
 * starts UpdateServer.exe on a free loopback port and writes an updateconfig at version 1.0.0 that
 * points at it. RunUpdater runs the updater on the folder, after which each test checks files, the
 * config version, started.txt or error.log, and Dispose kills the server and deletes the tree.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    public class UpdaterTests : IDisposable
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID-named root,
        /// and Dispose removes it afterwards.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
        readonly string _app, _publish;
        /// <summary>
        /// Holds the server started by Publish; it stays null in tests that never publish, which is
        /// why Dispose checks it.
        /// </summary>
        Process _server;

        public UpdaterTests()
        {
            _app = Path.Combine(_root, "app");
            _publish = Path.Combine(_root, "publish");
            Directory.CreateDirectory(_app);
            Directory.CreateDirectory(_publish);
            File.WriteAllText(Path.Combine(_app, "a.txt"), "old");
            File.WriteAllText(Path.Combine(_app, "keep.txt"), "keep");
            // 主程序的替身：记录启动它的目录和参数
            File.WriteAllText(Path.Combine(_app, "main.sh"), "#!/bin/sh\necho \"$PWD $@\" > started.txt\n");
            Run("chmod", "+x main.sh", _app);
        }

        public void Dispose()
        {
            if (_server != null && !_server.HasExited) _server.Kill();
            Directory.Delete(_root, true);
        }

        static Process Run(string file, string args, string dir)
        {
            var process = Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false });
            // Waits at most 60000 ms and fails the test if the process is still running; the
            // process is returned so callers can assert on ExitCode.
            Assert.True(process.WaitForExit(60000), file + " " + args + " did not exit");
            return process;
        }

        /// <summary>发布 version 版本的更新包，启动更新服务器并写入指向它的 updateconfig</summary>
        void Publish(string version, bool damaged = false)
        {
            var zip = Path.Combine(_publish, version + ".zip");
            // A damaged package is plain text saved under a .zip name, so the downloaded file is
            // not a valid archive.
            if (damaged)
            {
                File.WriteAllText(zip, "this is not a zip");
            }
            else
            {
                // The package overwrites a.txt and adds sub/b.txt but has no keep.txt, so tests
                // can see that files outside the package survive.
                var package = Path.Combine(_root, "package");
                Directory.CreateDirectory(Path.Combine(package, "sub"));
                File.WriteAllText(Path.Combine(package, "a.txt"), "new");
                File.WriteAllText(Path.Combine(package, "sub", "b.txt"), "added");
                ZipFile.CreateFromDirectory(package, zip);
            }
            _server = StartUpdateServer(_publish, _app, "main.sh", "updater-test-app");
        }

        /// <summary>在空闲端口上启动更新服务器替换品，发布 publish 中的更新包，并在 app 中写入指向它的 updateconfig（版本 1.0.0）</summary>
        internal static Process StartUpdateServer(string publish, string app, string mainApp, string kill)
        {
            // Binding to port 0 lets the OS choose a free port, and the listener is stopped at
            // once so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(Bin, "UpdateServer.exe"), port, publish))
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, so the config and the updater run do
            // not happen before that.
            server.StandardOutput.ReadLine();
            // Values are put into the JSON without escaping, so they must not contain quotes or
            // backslashes.
            File.WriteAllText(Path.Combine(app, "updateconfig"),
                "{\"MainApp\":\"" + mainApp + "\",\"Kills\":[\"" + kill + "\"],\"Server\":\"http://127.0.0.1:" + port + "/version\",\"Version\":\"1.0.0\"}");
            return server;
        }

        string Read(params string[] path)
        {
            // Trim drops the newline that echo appends to started.txt.
            return File.ReadAllText(Path.Combine(_app, Path.Combine(path))).Trim();
        }

        void RunUpdater()
        {
            Assert.Equal(0, Run("mono", string.Format("\"{0}\" {1}", Path.Combine(Bin, "Updater.exe"), _app), _app).ExitCode);
        }

        [Fact]
        public void NewerPackage_ReplacesFiles_WritesVersion_StartsMainApp()
        {
            Publish("1.0.1");
            RunUpdater();
            Assert.Equal("new", Read("a.txt"));
            Assert.Equal("added", Read("sub", "b.txt"));
            Assert.Equal("keep", Read("keep.txt"));
            Assert.Contains("\"Version\":\"1.0.1\"", Read("updateconfig"));
            // Polls up to 50 times at 100 ms, about 5 seconds, because started.txt may appear
            // after the updater has already exited.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(_app, "started.txt")); i++) System.Threading.Thread.Sleep(100);
            // The script writes "$PWD $@", so this expects the app folder followed by the single
            // argument Updater.
            Assert.Equal(_app + " Updater", Read("started.txt"));
        }

        [Fact]
        public void DamagedPackage_LeavesFilesAsBefore()
        {
            Publish("1.0.1", damaged: true);
            var log = Path.Combine(Bin, "error.log");
            // error.log sits in the shared bin folder, so the length before the run is saved and
            // only the text appended by this run is searched.
            long logLength = File.Exists(log) ? new FileInfo(log).Length : 0;
            RunUpdater();
            Assert.Equal("old", Read("a.txt"));
            Assert.False(Directory.Exists(Path.Combine(_app, "sub")));
            Assert.Contains("\"Version\":\"1.0.0\"", Read("updateconfig"));
            Assert.Contains("StartUpdateAsync", File.ReadAllText(log).Substring((int)logLength));
        }

        [Fact]
        public void SameVersion_ExitsAndChangesNothing()
        {
            Publish("1.0.0");
            RunUpdater();
            Assert.Equal("old", Read("a.txt"));
            Assert.False(File.Exists(Path.Combine(_app, "started.txt")));
            Assert.False(Directory.Exists(Path.Combine(_app, "sub")));
        }

        [Fact]
        public void NoArgument_ExitsAtOnce()
        {
            Assert.Equal(0, Run("mono", "\"" + Path.Combine(Bin, "Updater.exe") + "\"", _app).ExitCode);
            Assert.False(File.Exists(Path.Combine(_app, "started.txt")));
        }

        [Fact]
        public void LookHierarchy_GivesPathsRelativeToTheFolder()
        {
            Directory.CreateDirectory(Path.Combine(_app, "sub"));
            File.WriteAllText(Path.Combine(_app, "sub", "b.txt"), "b");
            var files = Utility.LookHierarchy(_app, _app + "\\");
            Assert.Equal(new[] { "a.txt", "keep.txt", "main.sh", Path.Combine("sub", "b.txt") }, files.OrderBy(f => f));
        }

        [Fact]
        public void CopyTargetFiles_BacksUpOnlyListedFilesThatExist()
        {
            var back = Path.Combine(_root, "back");
            Utility.CopyTargetFiles(_app, back, new List<string> { "a.txt", Path.Combine("sub", "b.txt") });
            // sub/b.txt does not exist in the app folder, so only a.txt is copied into the backup.
            Assert.Equal(new[] { Path.Combine(back, "a.txt") }, Directory.GetFiles(back, "*", SearchOption.AllDirectories));
            Assert.Equal("old", File.ReadAllText(Path.Combine(back, "a.txt")));
        }

        [Fact]
        public void ParseVersion_ComparesNumerically()
        {
            // 9 is less than 10 as a number, while "1.0.9" sorts after "1.0.10" as a string, so
            // this shows the parts are compared numerically.
            Assert.True(Utility.ParseVersion("1.0.9") <= Utility.ParseVersion("1.0.10"));
            Assert.False(Utility.ParseVersion("1.2.0") <= Utility.ParseVersion("1.1.9"));
            Assert.True(Utility.ParseVersion("1.0.0") <= Utility.ParseVersion("1.0.0"));
        }
    }
}
