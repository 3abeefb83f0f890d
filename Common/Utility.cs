/*
 * Gathers file-system helpers that work on lists of relative paths, plus process killing, version
 * parsing and a startup check. LookHierarchy turns the files of one tree into relative paths, and
 * CopyTargetFiles and DeleteFiles resolve such paths against other root folders. The same list can
 * therefore back up files from one tree and then remove them from another.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Common
{
    public static class Utility
    {
        public static void EnsureDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// 清空目录下的文件和子目录
        /// </summary>
        public static void ClearDirectory(string dir)
        {
            // Only the contents are removed and dir itself is kept; a locked or read-only file
            // makes File.Delete throw and stops the loop partway.
            foreach (var file in Directory.GetFiles(dir))
            {
                File.Delete(file);
            }
            foreach (var sub in Directory.GetDirectories(dir))
            {
                Directory.Delete(sub, true);
            }
        }

        /// <summary>
        /// 递归列出目录下所有文件，去掉前缀 prefix 后的相对路径
        /// </summary>
        public static List<string> LookHierarchy(string dir, string prefix)
        {
            var files = new List<string>();
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                files.Add(file.Substring(prefix.Length));
            }
            return files;
        }

        public static void KillProcesses(string[] names)
        {
            foreach (var name in names)
            {
                foreach (var process in Process.GetProcessesByName(name))
                {
                    using (process)
                    {
                        // Kill throws if the process has already exited or cannot be ended, which
                        // skips the remaining processes; WaitForExit returns only once the process
                        // is gone.
                        process.Kill();
                        process.WaitForExit();
                    }
                }
            }
        }

        /// <summary>
        /// 将 fromDir 中存在的目标文件按相对路径复制到 toDir（备份）
        /// </summary>
        public static void CopyTargetFiles(string fromDir, string toDir, List<string> relFiles)
        {
            foreach (var relFile in relFiles)
            {
                var from = Path.Combine(fromDir, relFile);
                // Files missing from fromDir are skipped, so the backup holds only the files that
                // existed.
                if (File.Exists(from))
                {
                    var to = Path.Combine(toDir, relFile);
                    // Creates any nested folders under toDir, so relative paths that contain
                    // subfolders can be copied.
                    EnsureDirectory(Path.GetDirectoryName(to));
                    File.Copy(from, to, true);
                }
            }
        }

        public static void DeleteFiles(string dir, List<string> relFiles)
        {
            foreach (var relFile in relFiles)
            {
                // File.Delete does not throw for a missing file, but it throws if the file's
                // folder does not exist.
                File.Delete(Path.Combine(dir, relFile));
            }
        }

        /// <summary>
        /// 递归复制目录，覆盖已有文件
        /// </summary>
        public static void CopyDirectory(string from, string to)
        {
            EnsureDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (var sub in Directory.GetDirectories(from))
            {
                // Recurses once per subfolder to mirror the tree; files in the target that are
                // absent from the source are left in place.
                CopyDirectory(sub, Path.Combine(to, Path.GetFileName(sub)));
            }
        }

        public static Version ParseVersion(string version)
        {
            // Needs two to four dot-separated numbers: 1.2.3 parses, but 1 or v1.2 throws.
            return new Version(version);
        }

        /// <summary>
        /// 当前程序是否已设置开机启动
        /// </summary>
        public static bool GetStartupStatus()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
            {
                // Checks only that a value named after the exe file name exists, not the path it
                // holds; a missing Run key gives null and so false.
                return key?.GetValue(Path.GetFileName(Application.ExecutablePath)) != null;
            }
        }
    }
}
