/*
 * Holds the per-user local application data folder this program keeps its files in; the folder is
 * not created here.
 */
using System;
using System.IO;

namespace OrderShell
{
    public class Global
    {
        /// <summary>
        /// 本程序在用户本地应用数据目录下的文件夹
        /// </summary>
        public static readonly string LocalApplicationData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OrderShell");
    }
}
