/*
 * Builds one shared set of settings from the process's command-line arguments, adds the
 * executable's own folder as "workdir", and gives the rest of the program helpers that all work
 * from those settings through getInstance(). The folder helpers fill in missing path entries in
 * that same dictionary the first time they run, so later calls and other code read the stored
 * value. The network helpers start curl.exe from the executable folder and add a -x proxy argument
 * when the system proxy for the URL is not the URL itself. save_ipsw_info writes response headers
 * to a file that getContentLengthFromHttpHeader then parses. Other helpers read INI files through
 * GetPrivateProfileString, query WMI for a process's command line, report free disk space and
 * write timestamped log lines.
 */
using System;
using System.IO;
using System.Management;
using System.Linq;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Resources;
using System.Threading;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Web.Script.Serialization;
using System.Collections.Specialized;
using IosSoftwareManager.model;

namespace PriroVex
{
    class envClass
    {
        /// <summary>
        /// Created on the first getInstance call; every later call returns this same object, so
        /// ArgMap and the paths stored in it are shared process-wide.
        /// </summary>
        private static envClass _this;

        public static envClass getInstance()
        {
            if (_this == null)
                _this = new envClass();
            return _this;
        }

        /// <summary>
        /// StringDictionary compares keys case-insensitively, so "FDConfigServer" and
        /// "fdconfigserver" find the same entry.
        /// </summary>
        private StringDictionary _argMap = new StringDictionary();
        public StringDictionary ArgMap
        {
            get { return _argMap; }
        }
        private envClass()
        {
            // InstallContext parses arguments of the form /name=value or -name=value into
            // Parameters, which are copied into _argMap below.
            InstallContext installContext = new InstallContext(null, Environment.GetCommandLineArgs());
            foreach (string key in installContext.Parameters.Keys)
            {
                
                // StringDictionary.Add throws on an existing key, so a key already present is
                // overwritten instead of added.
                if (_argMap.ContainsKey(key))
                {
                    _argMap[key] = installContext.Parameters[key];
                }
                else
                {
                    _argMap.Add(key, installContext.Parameters[key]); 
                }
            }
            // Folder of the running executable; the helpers below use it to find curl.exe,
            // IOSFileSync.exe and the INI files, and as the default root for download folders.
            _argMap.Add("workdir", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName));
            // 讓service檢查event用，另外IOSDL_SERVICE_STOP反正也不存在，不要停到其他的
            _argMap.Add("iosdl_event", "IOSDL_SERVICE_STOP");

            // exepath falls back to the executable folder unless it was given on the command line.
            if (!_argMap.ContainsKey("exepath"))
                _argMap.Add("exepath", _argMap["workdir"]);
            // The dump runs after all defaults are added, so it shows the final values the helpers
            // will use.
            logIt("INFO", "Dump arguments:");
            foreach (string key in _argMap.Keys)
                logIt("INFO", string.Format("{0} = {1}",key, _argMap[key]));
        }
        /// <summary>
        /// Uses the same line format as logIt but writes only to the console, not to Trace
        /// listeners; any exception while formatting or writing is swallowed.
        /// </summary>
        public void CurllogIt(string tag, string s)
        {
            try
            {
                // 防止log的時候出問題
                string logs = null;
                // With a named thread a line looks like "[time]: [INFO][worker][1234]: text";
                // without one the thread part is dropped, giving "[time]: [INFO][1234]: text".
                if (!String.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    logs = String.Format("[{0}]: [{1}][{2}][{3}]: {4}", DateTime.Now, tag, Thread.CurrentThread.Name, Process.GetCurrentProcess().Id, s);
                }
                else
                {
                    logs = String.Format("[{0}]: [{1}][{2}]: {3}", DateTime.Now, tag, Process.GetCurrentProcess().Id, s);
                }
                Console.WriteLine(logs);
            }
            catch (Exception)
            {

            }
        }

        public void logIt(string tag, string s)
        {
            try
            {
                // 防止log的時候出問題
                string logs = null;
                if (!String.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    logs = String.Format("[{0}]: [{1}][{2}][{3}]: {4}", DateTime.Now, tag, Thread.CurrentThread.Name, Process.GetCurrentProcess().Id, s);
                }
                else
                {
                    logs = String.Format("[{0}]: [{1}][{2}]: {3}", DateTime.Now, tag, Process.GetCurrentProcess().Id, s);
                }
                // Writes to both standard output and Trace, and swallows any exception, so callers
                // can log from catch blocks without a new failure escaping.
                Console.Out.WriteLine(logs);
                Trace.WriteLine(logs); // 要log到OutputDebugString()上
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Creates workdir\iosdltmp and records it under "iosdltmp". CreateDirectory succeeds if
        /// the folder already exists, but a second call throws on the duplicate Add; that is caught
        /// and ignored, so the first entry stays.
        /// </summary>
        public void prepareTempfolder() {
            string tmpfolder = Path.Combine(_argMap["workdir"], "iosdltmp");
            try
            {
                Directory.CreateDirectory(tmpfolder);
                _argMap.Add("iosdltmp", tmpfolder);
            }
            catch (Exception)
            { }
        }

        // 如果有擋來跟Fruit要
        public int fetch_info_from_ipsw() {
            // Returns IOSFileSync.exe's exit code, or -1 when the executable is missing or
            // starting or waiting on it throws.
            int exitcode = -1;
            try
            {
                string config_url = string.Empty;
                if (_argMap.ContainsKey("FDConfigServer"))
                    config_url = _argMap["FDConfigServer"];

                string sync_exe = Path.Combine(_argMap["workdir"], "IOSFileSync.exe");
                if (File.Exists(sync_exe))
                {
                    using Process proc = new Process { StartInfo = { FileName = sync_exe } };
                    // Without a config server the arguments become "-queryiosfile " with a
                    // trailing space and no value.
                    proc.StartInfo.Arguments = string.Format("-queryiosfile {0}", string.IsNullOrEmpty(config_url) ? "" : config_url);
                    proc.StartInfo.WorkingDirectory = _argMap["workdir"];
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // The call blocks until the child process exits, so the caller sees its
                    // results only after it finishes.
                    proc.Start();
                    // 先等他有結果再孤自己往下
                    proc.WaitForExit();
                    exitcode = proc.ExitCode;
                }
            }
            catch (Exception)
            {
                exitcode = -1;
            }

            return exitcode;
        }

        // ini utility
        public string[] ini_util_getAllSections(string iniFilename)
        {
            // With a null section, GetPrivateProfileString fills the buffer with every section
            // name, each ended by a NUL, then padded with NULs.
            StringBuilder returnString = new StringBuilder();
            char[] returnStringChar = new char[1024 * 10];

            win32API.GetPrivateProfileString(null, null,"", returnStringChar, (uint)returnStringChar.Length, iniFilename);
            returnString.Append(returnStringChar);

            // new char[1] is a single NUL separator; RemoveEmptyEntries drops the empty pieces
            // left by the padding, so "a\0b\0\0\0..." gives ["a", "b"]. Names past the 10240-char
            // buffer are cut off.
            string[] sections = returnString.ToString().Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
            return sections;
        }

        public string[] ini_util_getAllKyes(string iniFilename, string section)
        {
            StringBuilder returnString = new StringBuilder();
            char[] returnStringChar = new char[1024 * 10];

            // A null key makes the call return every key name in the section, in the same
            // NUL-separated form parsed below.
            win32API.GetPrivateProfileString(section, null, "", returnStringChar, (uint)returnStringChar.Length, iniFilename);
            returnString.Append(returnStringChar);

            string[] keys = returnString.ToString().Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
            return keys;
        }

        public string ini_util_getValue(string iniFilename, string section, string key)
        {
            //                      section |     key      |  value   |           return value   |        buffer size     | ini file path
            //int GetPrivateProfileString( LPCTSTR lpAppName, LPCTSTR lpKeyName, "" , LPTSTR lpReturnedString, DWORD nSize, LPCTSTR lpFileName);
            StringBuilder stringBuilder = new StringBuilder(1024);
            // A missing file, section or key yields the "" default; values longer than the
            // 1024-char capacity are truncated.
            win32API.GetPrivateProfileString(section, key, "", stringBuilder, (uint)stringBuilder.Capacity, iniFilename);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Runs curl.exe with the caller's flags inserted unquoted before --output, and returns
        /// curl's exit code, or -1 when curl.exe is missing. A malformed url throws
        /// UriFormatException out of this method, because nothing here catches it.
        /// </summary>
        public int curl_fetch(string url, string flags, string output)
        {
            int exitCode = -1;
            string ms_workingdir = _argMap["workdir"];
            string curl_exe = Path.Combine(ms_workingdir, "curl.exe");
            if (File.Exists(curl_exe))
            {
                using Process curlPR = new Process();
                curlPR.StartInfo.FileName = curl_exe;

                bool useproxy = false;
                string proxyip = string.Empty;
                // curl -x ip:port --output windows.exe https://go.microsoft.com/fwlink/p/?LinkID=280426          
                Uri src = new Uri(url);
                Uri tmpUri = findProxy(src);
                // findProxy returns the URL itself when no proxy applies and null when the lookup
                // fails; both mean curl runs without -x.
                if (tmpUri != null && !tmpUri.Equals(src))
                {
                    proxyip = tmpUri.Authority;
                    useproxy = true;
                    logIt("INFO", string.Format("The pc has proxy setting curl_fetch, IP:port is {0}", proxyip));
                }

                if (useproxy)
                {
                    curlPR.StartInfo.Arguments = string.Format("-x {0} {1} --output \"{2}\" \"{3}\"", proxyip, flags, output, url);
                }
                else
                {
                    curlPR.StartInfo.Arguments = string.Format("{0} --output \"{1}\" \"{2}\"", flags, output, url);
                }

                curlPR.StartInfo.CreateNoWindow = true;
                curlPR.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                curlPR.StartInfo.WorkingDirectory = _argMap["workdir"];

                curlPR.Start();
                curlPR.WaitForExit();
                exitCode = curlPR.ExitCode;
            }
            else
            {
                envClass.getInstance().logIt("Error", string.Format("curl is not exist {0}", curl_exe));
                exitCode = -1;
            }

            logIt("INFO", string.Format("curl_fetch return: {0}", exitCode));
            return exitCode; 
        }

        public Uri findProxy(Uri sourceUrl)
        {
            try
            {
                // The request's default proxy reflects the system proxy settings; GetProxy returns
                // the source URI unchanged when the request would go direct.
                Uri targetUri = ((HttpWebRequest)WebRequest.Create(sourceUrl)).Proxy.GetProxy(sourceUrl);

                if (sourceUrl.Equals(targetUri))
                {
                    logIt("INFO", string.Format("No proxy for {0}", sourceUrl));
                }
                else
                {
                    logIt("INFO", string.Format("Proxy for {0} is {1}", sourceUrl, targetUri));
                }
                return targetUri;
            }
            catch (Exception excpt)
            {
                //It is not something we can't handle...
                logIt("WARNING", "findProxy exception " + excpt.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the "dmgpath" argument with environment variables expanded, or &lt;download
        /// folder&gt;\dmg, which is then stored as "dmgpath". The folder is created if missing, and
        /// a failure to create it throws to the caller.
        /// </summary>
        public string getDMGTargetDir()
        {
            string dmgTargetDir = null;

            if (_argMap.ContainsKey("dmgpath")) {
                // Expansion runs on every call, so a value such as "%TEMP%\dmg" resolves against
                // the current environment.
                dmgTargetDir = Environment.ExpandEnvironmentVariables(_argMap["dmgpath"]);
            }
            else
            {
                // Calling getDownloadTargetDir here also creates and stores the download folder if
                // it is not set yet.
                dmgTargetDir = Path.Combine(getDownloadTargetDir(), "dmg");
                _argMap.Add("dmgpath", dmgTargetDir);
            }

            if (!Directory.Exists(dmgTargetDir))
                Directory.CreateDirectory(dmgTargetDir);

            return dmgTargetDir;
        }

        /// <summary>
        /// Same pattern as getDMGTargetDir: "downloadpath" with environment variables expanded,
        /// else workdir\DownloadTarget, which is stored back so later calls reuse it.
        /// </summary>
        public string getDownloadTargetDir()
        {
            string ipswTargetDir = null;

            if (_argMap.ContainsKey("downloadpath"))
            {
                ipswTargetDir = Environment.ExpandEnvironmentVariables(_argMap["downloadpath"]);
            }
            else
            {
                ipswTargetDir = Path.Combine(_argMap["workdir"], "DownloadTarget");
                _argMap.Add("downloadpath", ipswTargetDir);
            }

            if (!Directory.Exists(ipswTargetDir))
                Directory.CreateDirectory(ipswTargetDir);

            return ipswTargetDir;
        }

        /// <summary>
        /// Looks up the process in WMI by its id, which Win32_Process exposes as the string Handle;
        /// returns the first match's CommandLine, or null when nothing matches, the value is not a
        /// string, or the query throws.
        /// </summary>
        public string getProcessCommandLineByPid(int pid)
        {
            string commandLine = null;
            try
            {
                using ManagementObjectSearcher commandLineSearcher = new ManagementObjectSearcher(
                  string.Format(
                    "select CommandLine from Win32_Process where Handle='{0}'", pid));
                using ManagementObjectCollection commandLines = commandLineSearcher.Get();
                foreach (ManagementObject commandLineObject in commandLines)
                {
                    commandLine = commandLineObject["CommandLine"] as string;
                    commandLineObject.Dispose();
                    break;
                }
            }
            catch (Exception ex)
            {
                logIt("Warning", "getProcessCommandLineByPid " + ex.ToString());
            }

            return commandLine;
        }

        /// <summary>
        /// True only when workdir\config.ini exists and its [config] ISD value equals "True"
        /// ignoring case, so "true" and "TRUE" count but "1" or "yes" do not.
        /// </summary>
        public bool ISD_Enable()
        {
            bool ret = false;
            string iniFile = Path.Combine(_argMap["workdir"], "config.ini");
            if (File.Exists(iniFile))
            {
                if (String.Compare(envClass.getInstance().ini_util_getValue(iniFile, "config", "ISD"), Boolean.TrueString, true) == 0)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }

        public void test() {
        }

        // curl -I https://archive.org/download/ipod_firmware_000a3c41-000a3c44/2007-09-12-ipod2G_1.0.0C32.ipsw.torrent > aas.txt
        //HTTP/1.1 200 OK
        //Server: Apache
        //Last-Modified: Fri, 12 Dec 2014 14:18:07 GMT
        //ETag: "28c8e9a-eb-50aef24cb7100"
        //Accept-Ranges: bytes
        //Content-Length: 235
        //And-Security: no
        //Cache-Control: public, max-age=473940
        //Expires: Wed, 10 Apr 2019 02:17:52 GMT
        //Date: Fri, 03 Apr 2020 22:23:32 GMT
        //Content-Type: application/x-bittorrent
        //X-Archive-Guessed-Content-Type: application/x-bittorrent
        //X-Archive-Guessed-Charset: ascii
        //Strict-Transport-Security: max-age=0; includeSubDomains; preload
        public void save_ipsw_info(string url, string targetFile)
        {
            // Use curl
            string ms_workingdir = _argMap["workdir"];
            // Writes only the response headers (-I), following redirects (-L), into targetFile;
            // with redirects the file holds one header block per hop. Nothing is written when
            // curl.exe is missing, and curl's exit code is not returned.
            string curl_exe = Path.Combine(ms_workingdir, "curl.exe");
            if (File.Exists(curl_exe))
            {
                using Process curlPR = new Process();
                curlPR.StartInfo.FileName = curl_exe;

                bool useproxy = false;
                string proxyip = string.Empty;

                Uri src = new Uri(url);
                Uri tmpUri = findProxy(src);
                if (tmpUri != null && !tmpUri.Equals(src))
                {
                    proxyip = tmpUri.Authority;
                    useproxy = true; 
                    logIt("INFO", string.Format("The pc has proxy setting save_ipsw_info, IP:port is {0}", proxyip));
                }

                if (useproxy)
                {
                    curlPR.StartInfo.Arguments = string.Format("-x {0} -I -L --output \"{1}\" \"{2}\"", proxyip, targetFile, url);
                }
                else {
                    curlPR.StartInfo.Arguments = string.Format("-I -L --output \"{0}\" \"{1}\"", targetFile, url);
                }
                
                curlPR.StartInfo.CreateNoWindow = true;
                curlPR.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                curlPR.Start();
                curlPR.WaitForExit();
            }
        }

        // 解析HTTP header裡面的Content-Length
        public long getContentLengthFromHttpHeader(string input)
        {
            // Reads a header file such as one from save_ipsw_info; returns 0 when the file is
            // missing, empty, or has no "200 OK" status line.
            long ret = 0;
            if(File.Exists(input))
            {
                string[] lines = File.ReadAllLines(input);
                if (lines != null && lines.Length != 0)
                {
                    bool get200 = false;
                    foreach (string line in lines)
                    {
                        // IndexOf must be greater than 0, so "200 OK" counts only after a prefix
                        // such as "HTTP/1.1 ", as in a status line.
                        if (line.IndexOf("200 OK") > 0)
                        {
                            get200 = true;
                        }
                        else
                        {
                            // 找:的位置
                            int index = line.IndexOf(':');
                            if (index > 0)
                            {
                                string key = line.Substring(0, index);
                                string value = line.Substring(index + 1).Trim();

                                long x = 0;
                                // The key match is case-sensitive and every matching line
                                // overwrites ret, so the last Content-Length wins. E.g. "HTTP/1.1
                                // 302 Found", "Content-Length: 0", "HTTP/1.1 200 OK",
                                // "Content-Length: 235" gives 235.
                                if (String.Compare(key, "Content-Length") == 0 && Int64.TryParse(value, out x))
                                {
                                    ret = x;
                                }
                            }
                        }
                    }

                    // A Content-Length found without any 200 status is discarded.
                    if (!get200)
                    {
                        ret = 0;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Ignores input and header_key; the result is the "md5" value in the [model] section of
        /// workdir\ios_download.ini, read with an empty default.
        /// </summary>
        public string getHeaderValueFromHttpHeader(string input, string header_key, string model)
        {
            string md5=null;
            logIt("Info",String.Format("getHeaderValueFromHttpHeader: {0}",model));
            
            IniFile ini = new IniFile(Path.Combine(getInstance().ArgMap["workdir"], "ios_download.ini"));
            md5=ini.GetString(model, "md5", "");
            logIt("Warning",String.Format("getHeaderValueFromHttpHeader:{0} get md5 ={1}",model, md5));
            return md5;
        }

        /// <summary>
        /// Returns the bytes available to the current user on the given drive (for example "C" or
        /// "C:\"), or 0 when the drive name is invalid or the query throws.
        /// </summary>
        public long getFreeDriveSpace(string drive)
        {
            long available = 0;
            try
            {
                DriveInfo driveInfo = new DriveInfo(drive);
                available = driveInfo.AvailableFreeSpace;
            }
            catch (Exception)
            { }
            return available;
        }
    }
}
