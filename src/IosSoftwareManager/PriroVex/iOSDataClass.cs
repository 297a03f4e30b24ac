/*
 * Downloads Apple's firmware version catalogue (a plist), keeps the newest restore firmware for
 * each device model, and records each model's image name, URL, checksum, size and version in an
 * INI file under the work directory. fetchFromApple drives the flow: it fetches version.xml with
 * curl, and if that file is missing or under 5,000 bytes it falls back to a gzip copy fetched by
 * fetchDataFromUrl and expanded by DecompressGzipString. It then walks the plist through
 * parseAppleData into a nested model→version dictionary, which is also saved as ios_download.json.
 * The instance fields hold a single firmware record, and the static members do the fetching
 * without needing an instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Net;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using System.Collections.Specialized;
using IosSoftwareManager.model;


namespace PriroVex
{
    /// <summary>
    /// Each instance describes one firmware image for one model, while the static methods build and
    /// persist the catalogue from Apple's data.
    /// </summary>
    class iosDataClass
    {
        /// <summary>
        /// Process-wide settings; StringDictionary lowercases keys, so lookups are
        /// case-insensitive.
        /// </summary>
        public static StringDictionary conf = new StringDictionary();

        /// <summary>
        /// Both lists start as null, so callers must check before using them.
        /// </summary>
        public static SortedDictionary<string, iosDataClass> theListFromFD = null;
        public static SortedDictionary<string, iosDataClass> theListFromApple = null;
  
        public string model;
        public string ipsw;
        public string ipsw_url;
        public int ipsw_size;
        public string dmg;
        public int dmg_size;
        public Version version;
        public string build_number;

        public Process dlProcess;
       
        public iosDataClass()
        {
        }

        /// <summary>
        /// Sizes arrive as strings, and any value TryParse rejects leaves the field at 0. That
        /// covers null, empty, non-numeric or beyond Int32 range, for example "3000000000".
        /// </summary>
        public iosDataClass(string model, string ipsw, string ipsw_url, string ipsw_size, string dmg, string dmg_size)
        {
            this.model = model;
            this.ipsw = ipsw;
            this.ipsw_url = ipsw_url;
            this.dmg = dmg;
            // The same out variable serves both parses; a field is assigned only when its own
            // parse succeeds.
            int s;

            if (Int32.TryParse(ipsw_size, out s))
            {
                this.ipsw_size = s;
            }
            if (Int32.TryParse(dmg_size, out s))
            {
                this.dmg_size = s;
            }
        }

        /// <summary>
        /// Builds a multi-line dump that skips null or empty strings and a null version. The dmg
        /// size is printed only when a dmg name is set, and ipsw_size is never printed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("dump iosDataClass:");

            if (!String.IsNullOrEmpty(model))
            {
                sb.AppendLine(String.Format("model={0}",model));
            }

            if (!String.IsNullOrEmpty(ipsw))
            {
                sb.AppendLine(String.Format("ipsw={0}", ipsw));
            }

            if (!String.IsNullOrEmpty(ipsw_url))
            {
                sb.AppendLine(String.Format("ipsw_url={0}", ipsw_url));
            }

            if (!String.IsNullOrEmpty(dmg))
            {
                sb.AppendLine(String.Format("dmg={0}", dmg));
                sb.AppendLine(String.Format("dmg size={0}", dmg_size));
            }

            if (version != null)
            {
                sb.AppendLine(String.Format("version={0}", version));

            }
            if (!String.IsNullOrEmpty(build_number))
            {
                sb.AppendLine(String.Format("build_number={0}", build_number));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds every entry that has a "Restore" dictionary with a non-empty FirmwareURL and
        /// ProductVersion to result[model], keyed by its version string. result[model] also holds
        /// "current", the highest version seen so far. Example: versions "12.4" then "13.1" leave
        /// current at "13.1"; a later "12.5" is stored, but current stays "13.1".
        /// </summary>
        private static void parseAppleData(PListParser data, Dictionary<string, object> result)
        {
            foreach (var kvp in data)
            {
                var model = kvp.Key;
                // The values are dynamic, so an unexpected plist shape fails only at run time with
                // a binder exception, which fetchFromApple's parse catch turns into 13.
                foreach (KeyValuePair<string, dynamic> d in kvp.Value)
                {
                    if (d.Value.ContainsKey("Restore"))
                    {
                        Dictionary<string, dynamic> device = d.Value["Restore"];
                        if (device != null)
                        {
                            // A missing key is treated as empty, and the check below then skips
                            // the entry.
                            string url = device.ContainsKey("FirmwareURL") ? device["FirmwareURL"] : "";
                            string version = device.ContainsKey("ProductVersion") ? device["ProductVersion"] : "";
                            if (!String.IsNullOrEmpty(url) && !String.IsNullOrEmpty(version))
                            {
                              
                                Dictionary<string, object> dmList = null;

                                if (result.ContainsKey(model))
                                {
                                    dmList = (Dictionary<string, object>)result[model];
                                }
                                else
                                {
                                    dmList = new Dictionary<string, object>();
                                    result[model] = dmList;
                                    // The first accepted version seeds "current", so later entries
                                    // have something to compare against.
                                    dmList.Add("current", version);
                                }

                                // If a model lists the same version twice, only the first entry is
                                // kept, and the duplicate does not affect "current".
                                if (!dmList.ContainsKey(version))
                                {
                                    // All five fields are always present, with missing ones stored
                                    // as empty strings, so the JSON and the INI step see a fixed
                                    // shape.
                                    dmList.Add(version, new Dictionary<string, object>
                                    {
                                        { "BuildVersion", device.ContainsKey("BuildVersion") ? device["BuildVersion"] : "" },
                                        { "DocumentationURL", device.ContainsKey("DocumentationURL") ? device["DocumentationURL"] : "" },
                                        { "FirmwareURL", device.ContainsKey("FirmwareURL") ? device["FirmwareURL"] : "" },
                                        { "ProductVersion", device.ContainsKey("ProductVersion") ? device["ProductVersion"] : "" },
                                        { "FirmwareSHA1", device.ContainsKey("FirmwareSHA1") ? device["FirmwareSHA1"] : "" }
                                    });

                                    Version newVersion;
                                    Version oldVersion;

                                    // Both strings must parse as System.Version, which needs two
                                    // to four numeric parts. A value such as "13" or "13.1 beta"
                                    // fails to parse and leaves current unchanged.
                                    if (Version.TryParse(version, out newVersion)
                                     && Version.TryParse(dmList["current"].ToString(), out oldVersion)
                                     && newVersion > oldVersion)
                                    {
                                        dmList["current"] = version;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void fetchFromFD(string iosfile)
        {
            envClass.getInstance().logIt("Main", "fetchFromFD: ++");

           

            envClass.getInstance().logIt("Main", "fetchFromFD: --");
        }

        /// <summary>
        /// Returns 0 on success and also when no version_url argument is given. Otherwise it
        /// returns curl's exit code when the download fails and no fallback succeeds, 12 when the
        /// file is missing or too small, 13 when parsing fails, and 11 for any other exception.
        /// Every model in the parsed catalogue is processed.
        /// </summary>
        public static int fetchFromApple(string[] Dmodels)
        {
            envClass.getInstance().logIt("Main", "fetchFromApple: ++");

            int r = 0;
            try
            {
                // Without a version_url argument nothing is fetched, and the method returns 0.
                if (envClass.getInstance().ArgMap.ContainsKey("version_url"))
                {
                    string versionFile = System.IO.Path.Combine(envClass.getInstance().ArgMap["workdir"], "version.xml");
                    if (File.Exists(versionFile))
                    {
                        // The old copy is removed first so that the existence and size checks
                        // below judge this download and not a leftover file.
                        File.Delete(versionFile);
                    }

                    int curlRet = envClass.getInstance().curl_fetch(envClass.getInstance().ArgMap["version_url"], "--get --location", versionFile);

                    envClass.getInstance().logIt("Main", String.Format("fetchFromApple: curlRet:{0}", curlRet));
                    
                    bool needZip = false;
                    if (!File.Exists(versionFile))
                    {
                        needZip = true;
                    }
                    else
                    {
                        FileInfo fi = new FileInfo(versionFile);
                        // 5 * 1000 = 5,000 bytes; anything smaller is treated as an unusable
                        // response.
                        if (fi.Length < 5 * 1000) // 5 KB
                        {
                            needZip = true;
                        }
                    }

                    if (needZip)
                    {
                        // On failure this returns null, and curlRet keeps curl's code.
                        var data = fetchDataFromUrl("https://dc.vendor.example/static/version.gzip","<username>","<password>"); 

                        if (data != null)
                        {
                            try
                            {
                                File.WriteAllText(versionFile, DecompressGzipString(data));
                                // A successful decompression counts as a successful fetch,
                                // whatever curl returned.
                                curlRet = 0;
                            }
                            catch (Exception e)
                            {
                                envClass.getInstance().logIt("Main", String.Format("fetchFromApple: ex:{0}", e));
                            }
                        }
                    }
                    if (curlRet == 0)
                    {
                        FileInfo fi = new FileInfo(versionFile);
                        Int64 fileSize = fi.Length;

                        // Even with curlRet 0, a file still at or under 5,000 bytes ends in 12,
                        // for example when curl succeeded but the fallback did not run or failed.
                        if (File.Exists(versionFile) && fileSize > 5*1000) // 5 KB
                        {
                            try
                            {
                                // ios_download.ini holds per-model state across runs, one section
                                // per model, and is compared against the fresh catalogue below.
                                IniFile ini = new IniFile(System.IO.Path.Combine(envClass.getInstance().ArgMap["workdir"], "ios_download.ini"));

                                var result = new Dictionary<string, object>();
                                var plist = new PListParser(versionFile);
                                // Each top-level group may carry its own
                                // MobileDeviceSoftwareVersions. All of them merge into one result,
                                // so a model found in several groups gathers versions from each.
                                foreach (var kvp in (PListParser)plist["MobileDeviceSoftwareVersionsByVersion"])
                                {
                                    if (kvp.Value.ContainsKey("MobileDeviceSoftwareVersions"))
                                    {
                                        parseAppleData(kvp.Value["MobileDeviceSoftwareVersions"], result);
                                    }
                                }

                                JavaScriptSerializer js = new JavaScriptSerializer();
                                string strJson = js.Serialize(result);
                                // Writes a JSON snapshot of the whole merged result, not just the
                                // current entries.
                                File.WriteAllText(Path.Combine(envClass.getInstance().ArgMap["workdir"], "ios_download.json"), strJson);

                                Dmodels = result.Keys.ToArray();

                                foreach (var model in Dmodels)
                                { 
                                    if (result.ContainsKey(model))
                                    {
                                        var devDict = (Dictionary<string, object>)result[model];
                                        // A model whose "current" value has no matching version
                                        // entry is skipped.
                                        if (devDict.ContainsKey("current") && devDict.ContainsKey(devDict["current"].ToString()))
                                        {
                                            var device = (Dictionary<string, object>)devDict[devDict["current"].ToString()];
                                            var url = (device.ContainsKey("FirmwareURL") ? device["FirmwareURL"].ToString() : "");
                                            var SHA1 = (device.ContainsKey("FirmwareSHA1") ? device["FirmwareSHA1"].ToString() : "");

                                            // For this model, the URL is read from the ipswurl
                                            // section of IOSFile.ini instead of the catalogue; an
                                            // empty value makes the model be skipped below.
                                            if (String.Compare(model, "iPod1,1", true) == 0) {
                                                IniFile iniIOSFile = new IniFile(Path.Combine(envClass.getInstance().ArgMap["workdir"], "IOSFile.ini"));
                                                url = iniIOSFile.GetString("ipswurl", model, "");
                                            }

                                            if (!String.IsNullOrEmpty(url))
                                            {
                                                envClass.getInstance().logIt("Info", string.Format("get url:{0} --{1}", model, url));

                                                // The stored values are read before any writes so
                                                // that the comparisons below measure change against
                                                // the previous run.
                                                string ipsw = ini.GetString(model, "ipsw", "");
                                                string cur_url = ini.GetString(model, "url", "");

                                                // If the model has no stored size, this reads 0,
                                                // which triggers the size lookup further down.
                                                Int64 fileSizeCur = ini.GetInt64(model, "size",0);

                                                // The image name is the last path segment of the
                                                // URL.
                                                string ipswName = System.IO.Path.GetFileName(url);
                                                if (String.Compare(ipsw, ipswName, true) != 0)
                                                {
                                                    ini.WriteValue(model, "ipsw", ipswName);
                                                }

                                                // On a URL change, the new URL is stored, the
                                                // catalogue's SHA1 is stored under the key "md5",
                                                // and the remote size is looked up again.
                                                if (String.Compare(cur_url, url, true) != 0)
                                                {
                                                    ini.WriteValue(model, "url", url);
                                                    ini.WriteValue(model, "md5", SHA1);

                                                    fileSizeCur = Program.GetFileSize(url);
                                                    ini.WriteValue(model, "size", fileSizeCur);
                                                }

                                                // status is reset to 0 whenever the URL or the image
                                                // name differs from what was stored, ignoring case.
                                                if (String.Compare(cur_url, url, true) != 0
                                                 || String.Compare(ipsw, System.IO.Path.GetFileName(url), true) != 0)
                                                {
                                                    ini.WriteValue(model, "status", 0);
                                                }

                                                // A size of 0 triggers another lookup even when the
                                                // URL has not changed, so an earlier size lookup
                                                // that returned 0 is retried on the next run.
                                                if (fileSizeCur == 0)
                                                {
                                                    fileSizeCur = Program.GetFileSize(url);
                                                    ini.WriteValue(model, "size", fileSizeCur);
                                                }

                                                if (device.ContainsKey("ProductVersion"))
                                                {
                                                    // The version is rewritten on every run, whether or
                                                    // not anything else changed.
                                                    ini.WriteValue(model, "version", device["ProductVersion"].ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                envClass.getInstance().logIt("Error", String.Format("can't parse {0} ", versionFile));
                                r = 13;
                            }
                        }
                        else
                        {
                            envClass.getInstance().logIt("Error", string.Format("can't find {0} or size is not correct", versionFile)); 
                            r = 12;
                        }
                    }
                    else
                    {
                        r = curlRet;
                    }
                }
            }
            catch (Exception e)
            {
                envClass.getInstance().logIt("Warning", "fetchFromApple exception " + e.ToString());
                r = 11;
            }

            envClass.getInstance().logIt("Main", "fetchFromApple: --");

            return r;
        }

        /// <summary>
        /// Returns the response body, or null if anything fails; the exception is logged and not
        /// rethrown. Credentials are attached only when both username and password are non-empty.
        /// </summary>
        public static byte[] fetchDataFromUrl(string url, string username = "", string password = "")
        {
            byte[] bRet = null;

            envClass.getInstance().logIt("Main", string.Format("fetchDataFromUrl: ++ url={0}", url));

            try
            {
                if (url.ToLower().StartsWith("https"))
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this limits every
                    // later connection in the process to TLS 1.2.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }

                using (WebClient client = new WebClient())
                {
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    {
                        var credential = new NetworkCredential(username, password);
                        client.Credentials = credential;
                    }
                    bRet = client.DownloadData(url);
                }

            }
            catch (Exception e)
            {
                envClass.getInstance().logIt("Main", e.Message);
                envClass.getInstance().logIt("Main", e.StackTrace);
            }

            return bRet;
        }

        /// <summary>
        /// Decompresses a gzip byte array and decodes it as UTF-8. A null array throws
        /// ArgumentNullException, and data that is not gzip throws InvalidDataException;
        /// fetchFromApple catches both around its call.
        /// </summary>
        public static string DecompressGzipString(byte[] compressed)
        {
            using (MemoryStream memoryStreamToDecompress = new MemoryStream(compressed))
            {

                using (var gzipStream = new GZipStream(memoryStreamToDecompress, CompressionMode.Decompress))
                {
                    using (var sr = new StreamReader(gzipStream, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }

                }
            }
        }
    }

}
