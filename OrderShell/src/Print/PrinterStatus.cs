namespace OrderShell.Print
{
    /// <summary>
    /// 打印机状态，与 Win32_Printer 的 PrinterStatus 取值相同
    /// </summary>
    public enum PrinterStatus
    {
        Other = 1,
        Unknown = 2,
        Idle = 3,
        Printing = 4,
        Warmup = 5,
        StoppedPrinting = 6,
        Offline = 7
    }
}
