/*
 * Checks a remote file service for a newer build of the application, downloads it and unpacks it
 * into a temp folder, and later launches the unpacked installer. downloadNewUpdate calls
 * getServerInfo to get the server's version and object id, and compares that version with the
 * running assembly's. If the server's is newer, it fetches the object's binary as a zip and
 * extracts it to _tempFolder. doUpdate must run after a successful downloadNewUpdate, because it
 * acts only when deploy.exe is in that same folder. Both requests use _bucketName, which the
 * constructor sets once.
 */
using IosSoftwareManager.model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace IosSoftwareManager.utillity
{
    public class CheckUpdateHelper
    {
        /// <summary>
        /// WebClient subclass that gives each request it creates a 60-second timeout; it is used
        /// for the binary download.
        /// </summary>
        public class WebClientWithTimeout : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest wr = base.GetWebRequest(address);
                wr.Timeout = 60 * 1000;  //timeout 60s
                return wr;
            }
        }

        private string _bucketName = "IPSWDownloader.files";
        private string _myVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Extraction target for the update zip; it is wiped before each download, and doUpdate
        /// looks in it for deploy.exe.
        /// </summary>
        private string _tempFolder = Path.Combine(Path.GetTempPath(), "IPSWDownloader");

        public CheckUpdateHelper()
        {
            // Pram._qaMode picks the QA bucket, so a QA build checks and downloads from its own
            // bucket; both request URLs put this name right after the server address.
            _bucketName = Pram._qaMode ? "IPSWDownloader_QA.files" : "IPSWDownloader.files";
        }

        /// <summary>
        /// Returns true only when the server reports a strictly newer version, the binary downloads
        /// and extracts, and deploy.exe is found in the extracted folder; every other path returns
        /// false, including a failed server query.
        /// </summary>
        public bool downloadNewUpdate()
        {
            bool hasNewVersionDownloaded = false;

            Tuple<string, string> serverInfo = getServerInfo();
            ui_utillity.logIt("server version " + serverInfo.Item1 + ", localVersion " + _myVersion + ", objectId " + serverInfo.Item2);
            // An empty version means the server query failed or returned no file entry, so no
            // update is tried.
            if (!string.IsNullOrEmpty(serverInfo.Item1))
            {
                // When the text matches, Version parsing is skipped, which covers the usual
                // up-to-date case.
                if (serverInfo.Item1.Equals(_myVersion) == false)
                {
                    Version myVersionObj = new Version(_myVersion);
                    Version newVersionObj = new Version(serverInfo.Item1);

                    //have new version
                    if (newVersionObj.CompareTo(myVersionObj) > 0)
                    {
                        // The object id forms part of the download URL; without it nothing is
                        // fetched.
                        if (!string.IsNullOrEmpty(serverInfo.Item2))
                        {
                            string file_zip = Path.Combine(Path.GetTempPath(), "IPSWDownloader.zip");

                            //clean up old files before start
                            try
                            {
                                // Leftovers from an earlier run are removed first, because
                                // ZipFile.ExtractToDirectory throws when a file it would write
                                // already exists; errors here, such as the folder not existing,
                                // are ignored.
                                File.Delete(file_zip);
                            }
                            catch (Exception)
                            {
                            }
                            try
                            {
                                Directory.Delete(_tempFolder, true);
                            }
                            catch (Exception)
                            {
                            }

                            using (var wc = new WebClientWithTimeout())
                            {
                                string fdServer = "https://updates.example/api";
                                var url = $"{fdServer}/{_bucketName}/{serverInfo.Item2}/binary";

                                // Forces TLS 1.2 for later HTTPS connections in this process; it
                                // is set before the download starts.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                var credential = new NetworkCredential("<username>", "<password>");
                                wc.Credentials = credential;
                                wc.Headers.Add("Content-Type", "application/json");

                                try
                                {
                                    // Download and extraction share one try block, so a network,
                                    // timeout or bad-zip error is logged and the method returns
                                    // false.
                                    wc.DownloadFile(new Uri(url), file_zip);
                                    ZipFile.ExtractToDirectory(file_zip, _tempFolder);
                                    if (Directory.Exists(_tempFolder))
                                    {
                                        // deploy.exe marks a usable package; without it the
                                        // download counts as failed, even though the extracted
                                        // files stay in the temp folder.
                                        if (File.Exists(Path.Combine(_tempFolder, "deploy.exe")))
                                        {
                                            // Records the server version under newUpdateVersion in
                                            // the application-wide properties, where the main
                                            // window can read it.
                                            hasNewVersionDownloaded = true;
                                            //notify Main GUI
                                            Application.Current.Properties["newUpdateVersion"] = serverInfo.Item1;
                                            try
                                            {
                                                // Signals the global named event only if other code
                                                // has already created it; if not, TryOpenExisting
                                                // returns false and nothing happens. Any error here
                                                // is ignored, so the download still counts as a
                                                // success.
                                                if (EventWaitHandle.TryOpenExisting(@"Global\FD_IPSW_DOWNLOADER_NEW_UPDATE", out var handle))
                                                {
                                                    handle?.Set();
                                                    handle?.Dispose();
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ui_utillity.logIt(ex.ToString());
                                }
                            }
                        }
                    }
                }
            }
            return hasNewVersionDownloaded;
        }

        /// <summary>
        /// Starts the unpacked deploy.exe, passing the install folder and IosSoftwareManager.exe as
        /// arguments; it does nothing unless downloadNewUpdate has left deploy.exe in the temp
        /// folder.
        /// </summary>
        public void doUpdate()
        {
            string deployExe = Path.Combine(_tempFolder, "deploy.exe");
            if (File.Exists(deployExe))
            {
                string installDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = "cmd.exe";
                // With cmd /C start, the empty quoted string is taken as the window title, so the
                // quoted deploy.exe path is read as the program; start also lets deploy.exe run
                // without this process waiting for it.
                info.Arguments = "/C start \"\" \"" + deployExe + "\" \"" + installDir + "\" IosSoftwareManager.exe";
                info.UseShellExecute = false;
                ui_utillity.logIt("doUpdate start " + deployExe + " with Arguments:" + info.Arguments);
                Process.Start(info);
            }
        }

        /// <summary>
        /// Asks the file service for entries whose uuid is IPSWDownloader and returns the first
        /// entry's version as Item1 and its object id as Item2.
        /// </summary>
        private Tuple<string, string> getServerInfo()
        {
            string fdServer = "https://updates.example/api";
            var uuid = new JProperty("uuid", "IPSWDownloader");
            var json = new JObject(uuid);
            // Serialized without indentation, the filter is {"uuid":"IPSWDownloader"} in the query
            // string.
            string filter = JsonConvert.SerializeObject(json, Formatting.None);
            string new_versoin = string.Empty;
            string new_id = string.Empty;
            string url = $"{fdServer}/{_bucketName}/?filter={filter}";
            try
            {
                var serverJson = JsonConvert.DeserializeObject<JObject>(ui_utillity.fetchDataFromUrl(url, "<username>", "<password>"));
                // The entries sit in the _embedded.file array; if that path is missing, both
                // results stay empty.
                var fileVersion = serverJson["_embedded"]?["file"] as JArray;
                if (fileVersion != null && fileVersion.Count > 0)
                {
                    var firstItem = fileVersion[0];
                    // Only the first entry is read; a missing field gives null rather than an
                    // empty string, and callers test for both with IsNullOrEmpty.
                    new_versoin = firstItem["version"]?.ToString();
                    new_id = firstItem["_id"]?["$oid"]?.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any fetch or parse error is logged and returned as two empty strings, which
                // downloadNewUpdate treats as no update.
                ui_utillity.logIt(ex.Message);
                return new Tuple<string, string>(string.Empty, string.Empty);
            }

            return new Tuple<string, string>(new_versoin, new_id);
        }
    }
}
