using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using IosSoftwareManager.model;
using IosSoftwareManager.utillity;
namespace IosSoftwareManager.DownloadUtility
{
    /// <summary>
    /// Downloads one ipsw from its URL into Pram.DmgPath through a ".temp" file that later runs
    /// resume, renames it when complete, then takes the largest and second largest dmg out of it.
    /// Progress stays below 100 until the dmgs are out.
    /// </summary>
    public class DownloadIpswTask : IpswTask
    {
        private const string TEMP = ".temp";
        private string mIdentifier;
        private double mSize;
        private DownloadRestriction mRestriction;

        public DownloadIpswTask(string url, string ipswName, string identifier, double size, bool onHoldIfLOTRunning, DownloadRestriction restriction)
        {
            mSource = url;
            mDestination = Pram.DmgPath;
            mFileName = ipswName;
            mIdentifier = identifier;
            mSize = size;
            mTaskIsRunning = false;
            mOnHoldIfLOTRunning = onHoldIfLOTRunning;
            mRestriction = restriction;
        }

        protected override void startDownloadTask(string url, string destinationDirectory, CancellationToken cancellationToken)
        {
            string ipsw = Path.Combine(destinationDirectory, mFileName);
            try
            {
                // Polls once per second while isLOTRunning reports true. A cancellation request
                // also ends the wait.
                if (mOnHoldIfLOTRunning && ui_utillity.isLOTRunning())
                {
                    logIt("download " + mFileName + " on hold");
                    notifyUi(() => handleDownloadOnHold?.Invoke());
                    while (!cancellationToken.IsCancellationRequested && ui_utillity.isLOTRunning())
                    {
                        Thread.Sleep(1000);
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                    notifyUi(() => handleDownloadStart?.Invoke());
                }

                // A download that leaves the time window stops and resumes from the temp file when
                // the window opens again.
                while (!isFileExisted(ipsw))
                {
                    while (!isInTimeWindow())
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        Thread.Sleep(1000);
                    }
                    downloadFile(url, ipsw, cancellationToken);
                }

                logIt("download " + mFileName + " (" + mIdentifier + ") done, extract dmg");
                notifyUi(() => startExtractDMG?.Invoke());
                extractDmg(ipsw, destinationDirectory);
            }
            catch (OperationCanceledException)
            {
                logIt("download " + mFileName + " cancel");
            }
            catch (Exception e)
            {
                printExpetion(e);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                notifyUiErrorOccured(mFileName);
            }
        }

        private bool isInTimeWindow()
        {
            if (mRestriction == null || string.IsNullOrEmpty(mRestriction.DownloadTimeFrom) || string.IsNullOrEmpty(mRestriction.DownloadTimeTo))
            {
                return true;
            }
            return ui_utillity.isTimeBetween(DateTime.Now, DateTime.Parse(mRestriction.DownloadTimeFrom), DateTime.Parse(mRestriction.DownloadTimeTo));
        }

        /// <summary>
        /// Appends the rest of the file to destination + ".temp" and renames it when every byte is
        /// there. Returns early, leaving the temp, when the time window closes; throws when the
        /// response ends short or on cancel.
        /// </summary>
        private void downloadFile(string url, string destination, CancellationToken cancellationToken)
        {
            string temp = destination + TEMP;
            long tempFileSize = 0;
            if (isFileExisted(temp))
            {
                tempFileSize = getFileSize(temp);
            }
            // A temp that already holds every byte (stopped just before its rename) is only renamed.
            if (tempFileSize > 0 && tempFileSize == (long)mSize)
            {
                renameFile(temp, destination);
                return;
            }

            if (url.ToLower().StartsWith("https"))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (tempFileSize > 0)
            {
                request.AddRange(tempFileSize);
            }

            // Cancelling aborts the request, so a read waiting on the network ends at once.
            using (cancellationToken.Register(() => request.Abort()))
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // A server that ignores the range sends the whole file, so the temp starts over.
                if (response.StatusCode != HttpStatusCode.PartialContent)
                {
                    tempFileSize = 0;
                }
                long totalSize = response.ContentLength >= 0 ? tempFileSize + response.ContentLength : (long)mSize;
                long totalDone = tempFileSize;
                long estimectedRecentDone = 0;
                int prevPercentage = -1;
                logIt("download " + destination + ", tempFileSize " + tempFileSize + ", totalSize " + totalSize);

                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();
                long prevCalculateEstimatedTime = watch.ElapsedMilliseconds;
                int calculateTimeUnit = 1000;
                // mMaxBandwidth is MB per second, the unit of the speed shown.
                long maxBytesPerSec = mRestriction == null ? 0 : mRestriction.mMaxBandwidth * 1048576L;

                using (Stream responseStream = response.GetResponseStream())
                using (FileStream destinationStream = new FileStream(temp, tempFileSize > 0 ? FileMode.Append : FileMode.Create))
                {
                    byte[] buffer = new byte[0x10000];  //65536 bytes
                    while (true)
                    {
                        int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                        if (bytesRead == 0)
                        {
                            logIt("bytesRead is 0");
                            break;
                        }
                        destinationStream.Write(buffer, 0, bytesRead);
                        estimectedRecentDone += bytesRead;
                        totalDone += bytesRead;

                        // Sleeps until the bytes of this one-second window fit the limit.
                        if (maxBytesPerSec > 0)
                        {
                            long due = estimectedRecentDone * 1000 / maxBytesPerSec - (watch.ElapsedMilliseconds - prevCalculateEstimatedTime);
                            if (due > 0)
                            {
                                Thread.Sleep((int)due);
                            }
                        }

                        long currentTime = watch.ElapsedMilliseconds;
                        if (currentTime - prevCalculateEstimatedTime >= calculateTimeUnit)
                        {
                            int duration = (int)(currentTime - prevCalculateEstimatedTime);
                            float speed = getDownloadSpeed(estimectedRecentDone, duration / 1000f);
                            notifyUiDownloadSpeedChanged(speed);
                            estimectedRecentDone = 0;

                            int sec = getDownloadEstimatedTimeSec(speed, totalSize - totalDone);
                            notifyUiEstimatedTimeChanged(sec);

                            watch.Restart();
                            prevCalculateEstimatedTime = watch.ElapsedMilliseconds;
                        }

                        // 100 is left for the end of the dmg extraction. Only a new value is sent,
                        // so small network reads do not flood the UI thread.
                        int percentage = Math.Min(getDownloadPercentage(totalDone, totalSize), 99);
                        if (percentage != prevPercentage)
                        {
                            notifyUiProgressChanged(percentage);
                            prevPercentage = percentage;
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                        if (!isInTimeWindow())
                        {
                            logIt("download " + destination + " out of time window at " + totalDone);
                            notifyUiDownloadSpeedChanged(0);
                            return;
                        }
                    }
                }

                long tempSize = getFileSize(temp);
                logIt("download end, " + destination + " " + tempSize);
                if (tempSize != totalSize)
                {
                    throw new IOException("incomplete download " + temp);
                }
                renameFile(temp, destination);
            }
        }

        /// <summary>
        /// The ipsw is a zip. Its largest ".dmg" or ".dmg.aea" becomes [dmg] and the second
        /// largest [dmg2]; each goes out through a ".temp" file so a half-written dmg never has
        /// its final name.
        /// </summary>
        private void extractDmg(string ipsw, string destinationDirectory)
        {
            string largest = string.Empty;
            string second = string.Empty;
            using (ZipArchive archive = ZipFile.OpenRead(ipsw))
            {
                List<ZipArchiveEntry> dmgs = archive.Entries
                    .Where(e => e.Name.EndsWith(".dmg", StringComparison.OrdinalIgnoreCase) || e.Name.EndsWith(".dmg.aea", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(e => e.Length)
                    .Take(2)
                    .ToList();
                foreach (ZipArchiveEntry entry in dmgs)
                {
                    string dmg = Path.Combine(destinationDirectory, entry.Name);
                    logIt("extract " + entry.FullName + " to " + dmg);
                    entry.ExtractToFile(dmg + TEMP, true);
                    File.Delete(dmg);
                    renameFile(dmg + TEMP, dmg);
                }
                if (dmgs.Count > 0)
                {
                    largest = dmgs[0].Name;
                }
                if (dmgs.Count > 1)
                {
                    second = dmgs[1].Name;
                }
            }

            notifyUi(() => updateLargestDmg?.Invoke(mFileName, largest));
            if (!string.IsNullOrEmpty(second))
            {
                notifyUi(() => updateOtherDmg?.Invoke("dmg2", mFileName, second));
            }
            if (!string.IsNullOrEmpty(largest))
            {
                IpswDmgInfoHelper.uploadIpswInfo(mFileName, largest, second);
            }

            notifyUiEstimatedTimeChanged(0);
            notifyUiDownloadSpeedChanged(0);
            notifyUiProgressChanged(100);
        }
    }
}
