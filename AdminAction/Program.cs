/*
 * Runs one task that needs admin rights, chosen by its arguments: exactly four arguments starting
 * with StartUp add or remove a value under the machine-wide Run registry key, and any other
 * argument list does nothing.
 */
using Microsoft.Win32;
using System;

namespace AdminAction
{
    /// <summary>
    /// 需要管理员权限的操作，由 OrderShell 以 runas 启动
    /// StartUp 程序文件名 程序路径 True|False：设置或取消开机启动
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 4 && args[0] == "StartUp")
            {
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                {
                    // Convert.ToBoolean accepts only True or False, in any letter case; other text
                    // throws FormatException, and nothing changes.
                    if (Convert.ToBoolean(args[3]))
                    {
                        key.SetValue(args[1], args[2]);
                    }
                    else
                    {
                        key.DeleteValue(args[1], false);
                    }
                }
            }
        }
    }
}
