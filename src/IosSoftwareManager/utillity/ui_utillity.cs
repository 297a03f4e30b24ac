/*
 * Static helpers used across the application for logging, network calls, temp file names and
 * display values. logIt writes each message to the console, the trace output and a size-capped log
 * file. The path of that file lives in Application.Current.Properties["log"]. fetchDataFromUrl
 * (GET) and HttpPostRequest (JSON POST) serve the data-store helper and return "" instead of
 * throwing. reportCrashLog builds a JSON record of an exception and uploads a copy of the current
 * log through MultipartForm. Most methods catch every exception and return a fallback value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;

namespace IosSoftwareManager.utillity
{
    public static class ui_utillity
    {
        public static void logIt(string text, bool bNewLine = false)
        {
            try
            {
                var timeStamp = DateTime.Now;
                // Example: "[UI][<local time>][1234] --- text", where 1234 is this process's id.
                string msg = $@"[UI][{timeStamp}][{System.Diagnostics.Process.GetCurrentProcess().Id}] --- {text}";

                if (bNewLine)
                {
                    // With bNewLine set, two blank lines come before the message.
                    msg = "\r\n\r\n" + msg;
                }

                Console.WriteLine(msg);
                Trace.WriteLine(msg);

                if (Application.Current != null)
                {
                    // Locking the shared Application object makes threads in this process take
                    // turns writing to the file and rotating it.
                    lock (Application.Current)
                    {
                        try
                        {
                            // If no "log" path is set, ToString throws on null. The catch below
                            // then skips the file, and only console and trace receive the message.
                            var logPath = Application.Current.Properties["log"].ToString();

                            FileStream fs = new FileStream(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                            long length = fs.Length;
                            // 4194304 bytes is 4 MiB. Past that size, writing moves to
                            // download_<timestamp>.txt in the same folder. The new path is stored,
                            // so later calls append there.
                            if (length > 4194304L)
                            {
                                fs.Close();
                                logPath = Path.Combine(Path.GetDirectoryName(logPath), "download_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt");
                                Application.Current.Properties["log"] = logPath; //new file path save in current
                                fs = null;
                            }

                            if (fs == null)
                            {
                                fs = new FileStream(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                            }


                            if(fs != null)
                            { 
                                using (StreamWriter sw = new StreamWriter(fs))
                                {
                                    sw.WriteLine(msg);
                                    sw.Flush();
                                }

                                fs.Close();
                            }
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
            catch(Exception)
            {
            }
        }


        public static bool CheckForInternetConnection(int timeoutMs = 10000, string url = null)
        {
            try
            {
                using Ping ping = new Ping();

                string host = "google.com";

                byte[] buffer = new byte[32];
                int timeout = 5000;
                PingOptions pingOptions = new PingOptions();

                // Pings a fixed host with a 5000 ms timeout and a 32-byte payload. Any exception,
                // such as no network or a name that cannot be resolved, gives false.
                PingReply reply = ping.Send(host, timeout, buffer, pingOptions);
                return reply.Status == IPStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static long GetFileSize(string url)
        {
            long result = -1;

            try
            {
                // ServicePointManager is process-wide, so this sets TLS 1.2 for every later
                // WebRequest in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                WebRequest req = WebRequest.Create(url);
                req.Method = "HEAD";
                long ContentLength = 0;
                using (WebResponse resp = req.GetResponse())
                {
                    // A missing or non-numeric Content-Length leaves the result at -1.
                    if (long.TryParse(resp.Headers.Get("Content-Length"), out ContentLength))
                    {
                        result = ContentLength;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                logIt(string.Format("GetFileSize:{0}", ex));
                return -1;
            }
        }

        public static bool isLOTRunning()
        {
            try
            {
                // The process name is matched without its ".exe" extension.
                Process[] processes = Process.GetProcessesByName("GreenT");
                if (processes != null && processes.Length > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                logIt(string.Format("isLOTRunning ex:{0}", ex));
                return false;
            }
        }

        public static bool isLOTInstalled()
        {
            if (isLOTRunning())
            {
                return true;
            }


            try
            {
                // If APSTHOME is not set, Path.Combine throws on null; the catch turns that into
                // false.
                string apstPath = Environment.GetEnvironmentVariable("APSTHOME");
                if (File.Exists(Path.Combine(apstPath, "GreenT.exe")))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }


        public static string GetUniqueFilePath(string fileExtension = "")
        {
            string filename = string.Empty;
            try
            {
                // Loops until the name is not taken, though a GUID almost always succeeds on the
                // first try. The file is not created, so the name is free only at the moment it is
                // checked.
                do
                {
                    Guid guid = Guid.NewGuid();
                    filename = guid.ToString();
                    filename = Path.Combine(Path.GetTempPath(), filename);
                    if (!string.IsNullOrEmpty(fileExtension))
                    {
                        filename = filename + "." + fileExtension;
                    }
                } while (File.Exists(filename));
            }
            catch (Exception)
            {
            }

            // If an exception occurs, returns the last name built, or "" if none was built.
            logIt("GetUniqueFilePath:" + filename);
            return filename;
        }

        public static void reportCrashLog(Exception exception)
        {
            try
            {
                logIt("reportCrashLog");

                // The result is computed but never used by the code below; an unset APSTHOME counts
                // as an empty folder.
                string infoFileName = Path.Combine(Environment.GetEnvironmentVariable("APSTHOME") ?? "", "workstationInfo.ini");

                // Time is UTC, formatted with the current culture's default format.
                JObject crashInfo = new JObject(
                    new JProperty("Exception", exception.ToString()),
                    new JProperty("Time", System.DateTime.UtcNow.ToString()),
                    new JProperty("MachineName", Environment.MachineName),
                    new JProperty("UserName", Environment.UserName),
                    new JProperty("uuid", Guid.NewGuid().ToString()),
                    new JProperty("FileVersion", System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion)
                    );

                using (WebClient wc = new WebClient())
                {
                    MultipartForm form = new MultipartForm("https://data.example/cmc/IPSW_DownloaderLog.files");

                    form.SetField("properties", JsonConvert.SerializeObject(crashInfo, Formatting.None));

                    string tmpFile = GetUniqueFilePath();
                    // The upload reads a copy so that lines logIt appends during the send cannot
                    // change the file length that SendFile has already counted into ContentLength.
                    File.Copy(System.Windows.Application.Current.Properties["log"].ToString(), tmpFile,true);

                    try
                    {
                        form.SendFile(tmpFile, "YOUR_USERNAME", "YOUR_PASSWORD");
                        string file = form.ResponseText.ToString();
                    }
                    finally
                    {
                        // The copy is only for the upload, sent or not.
                        File.Delete(tmpFile);
                    }
                }


            }
            catch (Exception ex)
            {
                logIt(string.Format("reportCrashLog {0}", ex));
            }
        }


        public static void ShowMainWindowToForground()
        {
            logIt("ShowMainWindowToForground");

            try
            {
                EventWaitHandle ewh;
                // Nothing happens unless another process has already created this global named
                // event. Setting the event signals whichever process waits on it.
                if(EventWaitHandle.TryOpenExisting(@"Global\FD_IPSW_DOWNLOADER_SHOW",out ewh))
                {
                    ewh?.Set();
                    ewh?.Dispose();
                }
            }
            catch(Exception)
            {
            }
        }

        
        public static string sizeToGBDisplay(double size)
        {
            try
            {
                // Example: 1610612736 bytes divided by 1024 three times is 1.5, giving "1.5 GB".
                // The number is formatted with the current culture.
                double result = Math.Round(size / 1024.0 / 1024.0 / 1024.0, 2, MidpointRounding.AwayFromZero);
                    
                return result.ToString() + " GB";
            }
            catch (Exception)
            {
                return "0 GB";
            }
        }
        

        public static bool isTimeBetween(DateTime currentTime, DateTime startTime, DateTime endTime)
        {
            // Only the time of day is compared, and both ends are inclusive. When the end is
            // earlier than the start, the window wraps past midnight: start 22:00 and end 06:00
            // accept 23:00 and 05:00 but reject 12:00.
            if (endTime.TimeOfDay >= startTime.TimeOfDay)
            {
                return (currentTime.TimeOfDay >= startTime.TimeOfDay && currentTime.TimeOfDay <= endTime.TimeOfDay);
            }
            else
            {
                return (currentTime.TimeOfDay >= startTime.TimeOfDay || currentTime.TimeOfDay <= endTime.TimeOfDay);
            }
        }




        public static string fetchDataFromUrl(string url, string username = "", string password = "")
        {
            string result = "";
            logIt(string.Format("fetchDataFromUrl: ++ url={0}", url));

            try
            {
                if (url.ToLower().StartsWith("https"))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }



                using (var client = new CheckUpdateHelper.WebClientWithTimeout())
                {
                    // Credentials are attached only when both the username and the password are
                    // non-empty.
                    if (string.IsNullOrEmpty(username) == false && string.IsNullOrEmpty(password) == false)
                    {
                        NetworkCredential myNetworkCredential = new NetworkCredential(username, password);
                        client.Credentials = myNetworkCredential;
                    }


                    byte[] data = client.DownloadData(url);
                    // The body is decoded as UTF-8, whatever charset the server declares.
                    result=Encoding.UTF8.GetString(data);
                }
            }
            catch(Exception ex)
            {
                logIt(ex.Message);
                logIt(ex.StackTrace);

            }          

            // On any error the result stays "". Callers such as getExtractedDmgs must handle that
            // empty string.
            logIt(string.Format("fetchDataFromUrl: -- ret={0}", result));
            return result;
        }


        public static string HttpPostRequest(string url, string postData, string username = "", string password = "")
        {
            // The full request body is written to the log.
            logIt("HttpPostRequest url:" + url + ", postData:" + postData);
            string result = string.Empty;
            try
            {
                if (url.ToLower().StartsWith("https"))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

                if (string.IsNullOrEmpty(username) == false && string.IsNullOrEmpty(password) == false)
                {
                    NetworkCredential myNetworkCredential = new NetworkCredential(username, password);
                    httpWebRequest.Credentials = myNetworkCredential;
                }
                // Timeout is 180 seconds.
                httpWebRequest.Timeout = 180 * 1000;
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";

                byte[] btBodys = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = btBodys.Length;
                using Stream stream = httpWebRequest.GetRequestStream();
                stream.Write(btBodys, 0, btBodys.Length);
                stream.Close();


                using HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                ui_utillity.logIt(string.Format("HttpPostRequest url:{0}, StatusCode:{1}", url,httpWebResponse.StatusCode));


                // GetResponse throws for error statuses, and the catch returns "". Success codes
                // other than 200 also return "".
                if (HttpStatusCode.OK == httpWebResponse.StatusCode)
                {
                    using Stream responseStream = httpWebResponse.GetResponseStream();
                    using StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
                    result = streamReader.ReadToEnd();
                    streamReader.Close();
                    responseStream.Close();
                }

                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("HttpPostRequest ex:" + ex.ToString());
            }

            logIt("HttpPostRequest url:" + url + ", response:" + result);
            return result;
        }
    }


}
