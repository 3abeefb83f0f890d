// 替代品（stand-in）：Mono 的 System.Management（WMI）只抛出 NotImplementedException。
// 这里只有 PrinterHelper 用到的 win32_printer 查询，答案来自 CUPS（lpstat -p）：
// 空闲的打印机 PrinterStatus 为 3，正在打印的为 4，已停用的 WorkOffline 为 true。
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>只支持 select * from win32_printer</summary>
        public ManagementObjectSearcher(string queryString)
        {
        }

        /// <summary>
        /// The query string is ignored here: any query returns the printers read from CUPS. The
        /// real searcher runs the WQL query it was given.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var collection = new ManagementObjectCollection();
            collection.AddRange(ManagementObject.ReadPrinters());
            return collection;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementObject : IDisposable
    {
        private readonly string _deviceId;

        /// <summary>path 形如 win32_printer.DeviceID='名称'，名称中的 \ 和 ' 以 \ 转义</summary>
        public ManagementObject(string path)
        {
            int start = path.IndexOf('\'') + 1;
            _deviceId = path.Substring(start, path.LastIndexOf('\'') - start).Replace("\\'", "'").Replace("\\\\", "\\");
        }

        private ManagementObject(string deviceId, int printerStatus, bool workOffline)
        {
            _deviceId = deviceId;
            Properties["DeviceID"] = new PropertyData { Value = deviceId };
            Properties["PrinterStatus"] = new PropertyData { Value = printerStatus };
            Properties["WorkOffline"] = new PropertyData { Value = workOffline };
        }

        /// <summary>
        /// Before Get(), an object built from a path has empty Properties in this stub. The real
        /// ManagementObject fetches the object when its properties are first read.
        /// </summary>
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();

        /// <summary>读取该打印机的属性；CUPS 中没有这台打印机时抛出异常</summary>
        public void Get()
        {
            var printer = ReadPrinters().FirstOrDefault(p => p._deviceId == _deviceId);
            if (printer == null)
            {
                // A printer that is not found raises InvalidOperationException here, where the
                // real Get raises ManagementException.
                throw new InvalidOperationException("Not found: " + _deviceId);
            }
            foreach (var property in printer.Properties)
            {
                Properties[property.Key] = property.Value;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>lpstat -p 的每行 "printer 名称 is idle." / "printer 名称 now printing …" / "printer 名称 disabled since …"</summary>
        internal static List<ManagementObject> ReadPrinters()
        {
            var startInfo = new ProcessStartInfo("lpstat", "-p") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            startInfo.EnvironmentVariables["LC_ALL"] = "C";
            string output;
            using (var process = Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            return output.Split('\n')
                .Where(line => line.StartsWith("printer "))
                .Select(line => line.Split(' '))
                .Select(words => new ManagementObject(words[1], words[2] == "now" ? 4 : 3, words[2] == "disabled"))
                .ToList();
        }
    }
}
