/*
 * Holds process-wide paths and flags and reads settings from INI files through the Win32
 * profile-string functions. handleComamndLine sets the QA and no-hide flags from the arguments and
 * then calls Init. Init resolves the base folder from APSTHOME, points configPath at config.ini
 * there, chooses DmgPath and creates that folder. Each getter reads one key, mostly from the
 * "config" section of a file the caller names. It returns either the trimmed string or the result
 * of bool.TryParse. Every member is static, so values set by Init are seen by all callers.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using IosSoftwareManager.model;
using IosSoftwareManager.utillity;

namespace IosSoftwareManager.model
{
    class Pram
    {
        #region Read Write INI
        /// <summary>
        /// The Unicode overload that ReadString calls; it fills the StringBuilder with the value or
        /// with the default.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern uint GetPrivateProfileString(
          string lpAppName, string lpKeyName, string lpDefault,
          StringBuilder lpReturnedString, uint nSize, string lpFileName);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, Byte[] retVal, int size, string filePath);
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        #endregion
        /// <summary>
        /// Set by Init from APSTHOME, with a fixed default folder when that variable is unset or
        /// empty.
        /// </summary>
        public static string enviromentPath;
        public static string DmgPath = @"C:\ProgramData\Fentelix\CMC\PST\Apple\Common\dmg";
        public static string iOSFileINIPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "IOSFile.ini");
        public static bool _qaMode = false;
        public static bool _hideAfterLaunch = true;
        public static string configPath = @"C:\ProgramData\Fentelix\CMC\config.ini";
        public static string ExeResourcePath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "resource");
        /// <summary>
        /// 处理命令行参数
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool handleComamndLine(System.Collections.Specialized.StringDictionary args = null)
        {
            bool result = true;
            if (args != null)
            {
                if (args.ContainsKey("qa"))
                {
                    _qaMode = true;
                    
                }
                if (args.ContainsKey("noHide"))
                {
                    _hideAfterLaunch = false;
                }
            }
            Init(args);
            return result;
        }
        public static void Init(StringDictionary args = null)
        {
            try
            {
                // GetEnvironmentVariable returns null for an unset variable, and the finally block
                // replaces both null and empty values.
                enviromentPath= Environment.GetEnvironmentVariable("APSTHOME");
            }
            catch
            {
                enviromentPath = @"C:\ProgramData\Fentelix\CMC\";
            }
            finally
            {
                if (string.IsNullOrEmpty(enviromentPath))
                {
                    enviromentPath = @"C:\ProgramData\Fentelix\CMC\";
                }
            }
            // Must run before IsUseDifferentPath and GetDmgFolder, which read configPath.
            getConfigPath();
             DmgPath = Path.Combine(enviromentPath, @"PST\Apple\Common\dmg");
            // This local hides the static iOSFileINIPath inside Init and names ipsw.ini, not
            // IOSFile.ini.
            var iOSFileINIPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "ipsw.ini");
            // Order of choice: if SaveDMGToDefaultFolder in ipsw.ini is false, LocalIpswPath from
            // ipsw.ini is used, even if empty. Otherwise usedifferentpath=true in config.ini
            // selects dmgfolder. Otherwise the default under enviromentPath stays.
            if (!GetSaveDMGToDefaultFolder(iOSFileINIPath))
            {
              DmgPath=  GetLocalIpswPath(iOSFileINIPath);
            }
            else if (IsUseDifferentPath())
            {
                DmgPath = GetDmgFolder();
            }
            try
            {
                // CreateDirectory does nothing for an existing folder; errors such as an empty
                // path are ignored, so DmgPath may name a folder that does not exist.
                Directory.CreateDirectory(DmgPath);

           }
           catch (Exception ex)
           {

           }
        }

        /// <summary>
        /// The result is trimmed, so a default of " " comes back as an empty string when the key is
        /// missing.
        /// </summary>
        public static string ReadString(string Section, string Ident, string Default, string path)
        {
            StringBuilder buffer = new StringBuilder(65535);
            GetPrivateProfileString(Section, Ident, Default, buffer, (uint)buffer.MaxCapacity, path);
            return buffer.ToString().Trim();
        }

        #region config file
        private static void getConfigPath()
        {
            configPath= Path.Combine(enviromentPath, "config.ini");
        }
        public static bool IsUseDifferentPath()
        {
            // Reads from configPath, which Init points at config.ini in enviromentPath.
            string ret = ReadString("dmg", "usedifferentpath", "false", configPath);
            bool getBool = false;
            // bool.TryParse ignores case. Unparseable text yields false, as a missing key does.
            bool.TryParse(ret, out getBool);
            return getBool;
        }
        public static string GetDmgFolder()
        {
            // A missing key gives " ", which ReadString trims to an empty string.
            string ret = ReadString("dmg", "dmgfolder", " ", configPath);
            return ret;
        }
        public static bool GetAutoUpdate(string path)
        {
            // A missing key gives true from the default, but text that TryParse rejects gives
            // false.
            string ret = ReadString("config", "IsAutoUpdate", "true", path);
            bool getBool = false;
            bool.TryParse(ret, out getBool);
            return getBool;
        }
        public static bool GetAutoRemove(string path)
        {
            string ret = ReadString("config", "IsAutoRemove", "true", path);
            bool getBool = false;
            bool.TryParse(ret, out getBool);
            return getBool;
        }
        public static bool GetKeepOnlyNewest(string path)
        {
            string ret = ReadString("config", "IsKeepOnlyNewest", "true", path);
            bool getBool = false;
            bool.TryParse(ret, out getBool);
            return getBool;
        }
        public static bool GetOnlyDownloadFDApprovedRelease(string path)
        {
            string ret = ReadString("config", "OnlyDownloadFDApprovedRelease", "true", path);
            bool getBool = false;
            bool.TryParse(ret, out getBool);
            return getBool;
        }

        public static bool GetDistributionOnlyDownloadFDApprovedRelease(string path)
        {
            string ret = ReadString("config", "DistributionOnlyDownloadFDApprovedRelease", "true", path);
            bool getBool = false;
            bool.TryParse(ret, out getBool);
            return getBool;
        }
        public static bool GetSaveDMGToDefaultFolder(string path)
        {
            string ret = ReadString("config", "SaveDMGToDefaultFolder", "true", path);
            bool getBool = false;
            bool.TryParse(ret, out getBool);
            return getBool;
        }
        public static string GetLocalIpswPath(string path)
        {
            string ret = ReadString("config", "LocalIpswPath", "", path);
            return ret;
        }

        public static string GetStation(string path)
        {
            string ret = ReadString("config", "station", " ", path);
            return ret;
        }
        public static string GetDistributionPath(string path)
        {
            string ret = ReadString("config", "DistributionPath", " ", path);
            return ret;
        }

        public static bool GetEverShowStartWiard(string path)
        {
            // The key name is read exactly as written in the code.
            string ret = ReadString("config", "GetEverShowStartWiard", "false", path);
            bool getBool = false;
            bool.TryParse(ret, out getBool);
            return getBool;
        }
        #region DownloadScheduleTime

        public static bool GetDownloadAnytime(string path)
        {
            string ret = ReadString("config", "DownloadAnytime", "true", path);
            bool getBool = true;
            // TryParse always assigns its out value, so the initial true is replaced. Unparseable
            // text yields false, while a missing key yields true from the default.
            bool.TryParse(ret, out getBool);
            return getBool;
        }

       public static string GetDownloadTimeFrom(string path)
        {
            string ret = ReadString("config", "DownloadTimeFrom", "", path);
            return ret;
        }

        public static string GetDownloadTimeTo(string path)
        {
            string ret = ReadString("config", "DownloadTimeTo", "", path);
            return ret;
        }
        #endregion
        #region Bandwidth
        /// <summary>
        /// Returns the setting as text, kept only when it parses as an integer from 0 to 99999.
        /// Example: "250" stays "250", while "-5" or "abc" become "100".
        /// </summary>
        public static string GetMaxBandwidth(string path)
        {
            string bandwidth = ReadString("config", "MaxBandwidth", "100", path);
            int temp;
            if ((!Int32.TryParse(bandwidth, out temp)) || temp < 0 || temp > 99999)
            {
                bandwidth = "100";
            }
            return bandwidth;
        }

        /// <summary>
        /// True means no bandwidth limit.
        /// </summary>
        public static bool getBandwidthNoRestrction(string path)//true without restrcition ;false 
        {
                string ret = ReadString("config", "BandwidthNoRestrction", "true", path);
                bool getBool = true;
                bool.TryParse(ret, out getBool);
                return getBool;
        }
        #endregion
        #endregion
    }
}
