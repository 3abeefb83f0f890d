/*
 * Reads Windows printer state through WMI (win32_printer) and the installed-printer list, and
 * picks which printer to use. GetPrintersStatus returns a status for every requested name,
 * reporting WorkOffline printers as Offline and names WMI did not return as Unknown.
 * GetSuitablePrinter(string[]) prefers an Idle printer, then a Printing one, and otherwise falls
 * back to the first name. The parameterless overload instead rotates through
 * LocalConfig.Current.Printers, keeping its position in the static _currentPrinter, which is
 * shared by all callers with no locking.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Management;

namespace OrderShell.Print
{
    public class PrinterHelper
    {
        /// <summary>
        /// Index of the printer last returned by the parameterless GetSuitablePrinter; starting at
        /// -1 makes the first call return index 0.
        /// </summary>
        static int _currentPrinter = -1;

        /// <summary>  
        /// 获取打印机状态  
        /// </summary>  
        public static Dictionary<string, PrinterStatus> GetPrintersStatus(System.Collections.Generic.ICollection<string> printerNames)
        {
            Dictionary<string, PrinterStatus> list = new Dictionary<string, PrinterStatus>();

            // Enumerates every printer WMI reports and keeps only those whose DeviceID is in
            // printerNames, so name matching follows that collection's Contains.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from win32_printer"))
            {
                using (ManagementObjectCollection moc = searcher.Get())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        var deviceId = System.Convert.ToString(mo.Properties["DeviceID"].Value);
                        var status = (PrinterStatus)System.Convert.ToInt32(mo.Properties["PrinterStatus"].Value);
                        bool isOffline = System.Convert.ToBoolean(mo.Properties["WorkOffline"].Value);

                        if (printerNames.Contains(deviceId))
                        {
                            // WorkOffline takes precedence over the reported PrinterStatus.
                            if (isOffline)
                            {
                                list.Add(deviceId, PrinterStatus.Offline);
                            }
                            else
                            {
                                list.Add(deviceId, status);
                            }
                        }
                    }
                }
            }

            // Requested names WMI did not report are added as Unknown. Because of the ContainsKey
            // check, a name repeated in printerNames is added only once.
            foreach (var printerName in printerNames)
            {
                if (!list.ContainsKey(printerName))
                {
                    list.Add(printerName, PrinterStatus.Unknown);
                }
            }

            return list;
        }


        /// <summary>  
        /// 获取打印机状态  
        /// </summary>  
        public static PrinterStatus GetPrinterStatus(string printerName)
        {
            ManagementObject printerInfo = null;
            try
            {
                // Backslashes and single quotes are escaped for the WMI object path, e.g. the
                // network name \\srv\p becomes \\\\srv\\p.
                var escapedName = printerName.Replace("\\", "\\\\").Replace("'", "\\'");
                printerInfo = new ManagementObject(@"win32_printer.DeviceID='" + escapedName + "'");
                // Get loads the properties and throws when no printer has that DeviceID; the catch
                // turns that failure, and any other, into Unknown.
                printerInfo.Get();
                bool isOffline = System.Convert.ToBoolean(printerInfo.Properties["WorkOffline"].Value);
                var status = (PrinterStatus)System.Convert.ToInt32(printerInfo.Properties["PrinterStatus"].Value);

                if (isOffline)
                {
                    return PrinterStatus.Offline;
                }
                else
                {
                    return status;
                }
            }
            catch (System.Exception)
            {
                return PrinterStatus.Unknown;
            }
            finally
            {
                printerInfo?.Dispose();
            }
        }

        /// <summary>  
        /// 获取本地打印机列表  
        /// </summary>  
        public static List<string> GetLocalPrinters()
        {
            List<string> sPrinters = new List<string>();

            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                sPrinters.Add(name);
            }

            return sPrinters;
        }

        /// <summary>
        /// 获取合适的打印机
        /// 查找状态为空闲的打印机，如果触发到空闲打印机，则该函数会返回该打印机
        /// 如果没有找到空闲的打印机，则从打印机列表中找第一个正在打印的打印机，如果找到则返回
        /// 如果没有找到空闲打印机和正在打印的打印机，则返回打印机列表第一个打印机
        /// </summary>
        /// <param name="printerNames">打印机名称数组</param>
        /// <returns>返回查找到的打印机名字</returns>
        public static string GetSuitablePrinter(string[] printerNames)
        {
            if (printerNames.Length < 1)
            {
                throw new System.ArgumentException("printerNames");
            }

            var printersStatus = PrinterHelper.GetPrintersStatus(printerNames);
            
            //空闲的
            foreach (var item in printersStatus)
            {
                if (item.Value == PrinterStatus.Idle)
                {
                    return item.Key;
                }
            }

            //打印中的
            foreach (var item in printersStatus)
            {
                if (item.Value == PrinterStatus.Printing)
                {
                    return item.Key;
                }
            }

            // When no printer is Idle or Printing, for example when all are Offline or Unknown,
            // the first given name is returned even though it may not be usable.
            return printerNames[0];
        }

        /// <summary>
        /// 获取打印机
        /// </summary>
        /// <returns></returns>
        public static string GetSuitablePrinter()
        {
            // An empty configuration throws rather than returning null.
            if (LocalConfig.Current.Printers.Count == 0)
            {
                throw new System.Exception("请先配置打印机");
            }
            // The index advances and wraps around, e.g. with three printers successive calls
            // return indices 0, 1, 2, 0. If the list has shrunk so that the stored index is at or
            // past its last entry, the next call restarts at 0.
            if (_currentPrinter < (LocalConfig.Current.Printers.Count - 1))
            {
                _currentPrinter++;
            }
            else
            {
                _currentPrinter = 0;
            }

            return LocalConfig.Current.Printers[_currentPrinter];
        }
    }
}
