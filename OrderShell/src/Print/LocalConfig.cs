/*
 * Keeps one lazily loaded copy of this machine's printer settings, read from a JSON file on first
 * access and written back by Save.
 */
using Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace OrderShell.Print
{
    /// <summary>
    /// 本机配置，以 JSON 保存在 Global.LocalApplicationData 中
    /// </summary>
    public class LocalConfig
    {
        private static readonly string ConfigFile = Path.Combine(Global.LocalApplicationData, "localconfig.json");

        private static LocalConfig _current;

        public static LocalConfig Current
        {
            get
            {
                if (_current == null)
                {
                    // A missing file gives an empty config; invalid JSON throws here on every
                    // access, because _current stays null until a read succeeds.
                    _current = File.Exists(ConfigFile) ? JsonConvert.DeserializeObject<LocalConfig>(File.ReadAllText(ConfigFile)) : new LocalConfig();
                }
                return _current;
            }
        }

        /// <summary>
        /// 配置的打印机名称
        /// </summary>
        public List<string> Printers { get; set; } = new List<string>();

        public void Save()
        {
            // Creates the folder first, because WriteAllText fails when the folder is missing.
            Utility.EnsureDirectory(Global.LocalApplicationData);
            File.WriteAllText(ConfigFile, JsonConvert.SerializeObject(this));
        }
    }
}
