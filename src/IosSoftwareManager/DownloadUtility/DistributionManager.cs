/*
 * Copies every dmg, ipsw and aea file from one folder to another and sends progress, speed,
 * remaining-time and file-count updates. The constructor lists the source folder through
 * initMembers, and NewInit can replace that list with names the caller chooses. startDownloadTask
 * goes through mFiles in order. It skips destination files whose size matches the source, deletes
 * mismatched ones and copies the rest straight to their final names. mIncompleteFiles holds the
 * same names in reverse, and its last entry is removed as each file is done. On failure it
 * therefore holds the names still to copy and is passed to updateIncompleteFiles. Callbacks run
 * through the WPF dispatcher.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using IosSoftwareManager.model;
namespace IosSoftwareManager.DownloadUtility
{
    class DistributionManager : IpswTask
    {
        /// <summary>
        /// Receives the current file number and the total count, both as strings.
        /// </summary>
        public delegate void UpdateFileCount(string count,string totalCount);
        public UpdateFileCount updateFileCount;
        /// <summary>
        /// Receives the names not yet copied when the task ends in failure or cancellation.
        /// </summary>
        public delegate void UpdateIncompleteFiles(ArrayList incompleteFiles);
        public UpdateIncompleteFiles updateIncompleteFiles;
        /// <summary>
        /// Compared with string.Equals, which is case-sensitive, so ".DMG" or ".IPSW" files are not
        /// accepted.
        /// </summary>
        private const string DMG = ".dmg";
        private const string AEA = ".aea";
        private const string IPSW = ".ipsw";

        /// <summary>
        /// The listing happens here, so counts and sizes reflect the folder at construction time
        /// unless NewInit is called later.
        /// </summary>
        public DistributionManager(string sourceDirectory, string destinationDirectory)
        {
            mSource = sourceDirectory;
            mDestination = destinationDirectory;
            initMembers(sourceDirectory);
            logIt("total count " + mTotalSourceFileCount + " size " + mTotalSourceSize + " bytes");
            mTaskIsRunning = false;
        }
        #region members

        /// <summary>
        /// Sum of the lengths of accepted files; the denominator for every percentage and the
        /// starting value of the remaining bytes.
        /// </summary>
        private long mTotalSourceSize;
        private int mTotalSourceFileCount;

        private string[] mFiles;
        /// <summary>
        /// Reversed so that RemoveAt(Count - 1) always drops the file at the current position of
        /// mFiles, provided files finish in listing order.
        /// </summary>
        private ArrayList mIncompleteFiles;
        // Why the source folder could not be listed; the copy then ends as failed, not at 100%.
        private Exception mSourceError;

        #endregion
        /// <summary>
        /// Only the top level of the folder is listed. If listing throws, the lists keep whatever
        /// was collected, which may be none, and the error is kept for startDownloadTask.
        /// </summary>
        private void initMembers(string dmgDirectory)
        {
            mTotalSourceFileCount = 0;
            mTotalSourceSize = 0;
            ArrayList tempFile = new ArrayList();
            try
            {
                foreach (string file in Directory.GetFiles(dmgDirectory))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if (!checkExtension(fileInfo.Name))
                    {
                        continue;
                    }
                    mTotalSourceSize += fileInfo.Length;
                    mTotalSourceFileCount++;
                    tempFile.Add(fileInfo.Name);
                }

            }
            catch (Exception e)
            {
                mSourceError = e;
            }

            // mFiles is copied before Reverse, so it keeps listing order while the same ArrayList,
            // now reversed, becomes mIncompleteFiles.
            mFiles = new string[tempFile.Count];
            tempFile.CopyTo(mFiles);
            mIncompleteFiles = tempFile;
            mIncompleteFiles.Reverse();
        }
        /// <summary>
        /// Joins each caller name to dmgDirectory and keeps those with an accepted extension. A
        /// name whose Length throws, such as a missing file, is skipped without a trace.
        /// mSourceError is not reset, so an error from the constructor's listing still stops the
        /// copy.
        /// </summary>
        public  void NewInit(string dmgDirectory, System.Collections.Generic.List<string> ShowList)
        {
            mTotalSourceFileCount = 0;
            mTotalSourceSize = 0;
            string[] tempSource = ShowList.ToArray();
            ArrayList tempFile = new ArrayList();

           for (int i = 0; i < tempSource.Length; i++)
            {
                try
                {
                     FileInfo fileInfo = new FileInfo(Path.Combine(dmgDirectory, tempSource[i]));
                    if (!checkExtension(fileInfo.Name))
                    {
                        continue;
                    }
                    mTotalSourceSize += fileInfo.Length;
                    mTotalSourceFileCount++;
                    tempFile.Add(fileInfo.Name);
                }
                catch (Exception e)
                {

                }
            }
            mFiles = new string[tempFile.Count];
            tempFile.CopyTo(mFiles);
            mIncompleteFiles = tempFile;
            mIncompleteFiles.Reverse();
        }
        private bool checkExtension(string file)
        {
            // GetExtension returns only the last extension with its dot, so "a.ipsw.temp" yields
            // ".temp" and is rejected.
            string extension = Path.GetExtension(file);
            bool ret = false;
            if (DMG.Equals(extension) || IPSW.Equals(extension) || AEA.Equals(extension))
            {
                ret = true;
            }
            logIt("Is " + file + " correct extension? " + ret);
            return ret;
        }

        public long getTotalSourceFileSize()
        {
            return mTotalSourceSize;
        }

        /// <summary>
        /// Integer division at an assumed 40 MiB per second. Example: 100 MiB gives 2 seconds, and
        /// anything under 40 MiB gives 0.
        /// </summary>
        public long getEstimatedTimeBeforeCopy()
        {
            // 40MB per sec
            long step = 1024 * 1024 * 40;
            long estimatedTimeSec = mTotalSourceSize / step;
            logIt("getEstimatedTimeBeforeCopy " + estimatedTimeSec + " sec");
            return estimatedTimeSec;
        }

        protected override void startDownloadTask(string source, string destination, CancellationToken cancellationToken)
        {
            FileStream fsRead = null;
            FileStream fsWrite = null;
            long totalDone = 0;
            int count = 0;
            long totalRest = mTotalSourceSize;

            long bytesEstimectedRecentDone = 0;

            //1kb = 1024字节; 1MB = 1048576字节; 1GB = 1073741824字节.

            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            long prevCalculateEstimatedTime = watch.ElapsedMilliseconds;
            int calculateTimeUnit = 1000;

            try
            {
                // Rethrowing sends control to the catch below, which reports the error and the
                // full incomplete list before any file is touched.
                if (mSourceError != null)
                {
                    throw mSourceError;
                }
                for (int i = 0; i < mFiles.Length; ++i)
                {
                    // Counts skipped complete files too, so the shown number moves past them.
                    count++;
                    notifyFileCountChanged(count);
                    string fileName = Path.GetFileName(mFiles[i]);
                    mFileName = fileName;
                    string sourceFile = Path.Combine(source, fileName);
                    string destinationFile = Path.Combine(destination, fileName);

                    // Size is the only completeness test; a file of equal size is counted as done
                    // without its content being read.
                    if (File.Exists(destinationFile))
                    {
                        long sourceFileSize = getFileSize(sourceFile);
                        long destinationFileSize = getFileSize(destinationFile);
                        if (destinationFileSize != sourceFileSize)
                        {
                            // A mismatched file is removed and then copied again from the start;
                            // there is no resume here.
                            File.Delete(destinationFile);
                            logIt("it is an incomplete file " + destinationFile + ", delete it");
                        }
                        else
                        {
                            // completed file, calculate the size
                            totalDone += destinationFileSize;
                            // percentage
                            int percentFinish = getDownloadPercentage(totalDone, mTotalSourceSize);
                            notifyUiProgressChanged(percentFinish);

                            totalRest -= destinationFileSize;
                            // remove the file which is copied
                            mIncompleteFiles.RemoveAt(mIncompleteFiles.Count - 1);
                            logIt("it is a complete file " + destinationFile);
                            continue;
                        }
                    }

                    logIt("read " + sourceFile + " and write to " + destinationFile);
                    bool isFinish = false;
                    fsRead = new FileStream(sourceFile, FileMode.Open, FileAccess.Read);
                    // FileMode.Create truncates any existing destination file, so every copy
                    // writes the whole file.
                    fsWrite = new FileStream(destinationFile, FileMode.Create, FileAccess.Write);
                    // 10 MiB buffer; progress and cancellation are checked once per buffer.
                    byte[] buffer = new byte[0xa00000];  //10485760 bytes
                    while (true)
                    {
                        int bytesRead = fsRead.Read(buffer, 0, buffer.Length);
                        if (bytesRead == 0)
                        {
                            logIt("byteRead is 0");
                            isFinish = true;
                            break;
                        }
                        fsWrite.Write(buffer, 0, bytesRead);

                        long currentTime = watch.ElapsedMilliseconds;
                        // Same once-per-second sampling as DistributionIpswTask.copyFile: the
                        // window's bytes over its seconds give the speed, and the stopwatch
                        // restarts.
                        if (currentTime - prevCalculateEstimatedTime >= calculateTimeUnit)
                        {
                            int duration = (int)(currentTime - prevCalculateEstimatedTime);
                            float speed = getDownloadSpeed(bytesEstimectedRecentDone, duration / 1000f);
                            notifyUiDownloadSpeedChanged(speed);
                            bytesEstimectedRecentDone = 0;

                            int sec = getDownloadEstimatedTimeSec(speed, totalRest);
                            notifyUiEstimatedTimeChanged(sec);

                            watch.Restart();
                            prevCalculateEstimatedTime = watch.ElapsedMilliseconds;
                        }
                        bytesEstimectedRecentDone += bytesRead;

                        totalRest -= bytesRead;
                        totalDone += bytesRead;
                        int percentFinish = getDownloadPercentage(totalDone, mTotalSourceSize);
                        notifyUiProgressChanged(percentFinish);
                        if (cancellationToken.IsCancellationRequested)
                        {
                            // Cancellation is handled by the same catch as failures, so it also
                            // reports an error and the incomplete list.
                            throw new OperationCanceledException();
                        }
                    }

                    if (isFinish)
                    {
                        if (fsRead != null)
                        {
                            fsRead.Flush();
                        }
                        
                        if (fsRead != null)
                        {
                            fsRead.Close();
                        }

                        if (fsWrite != null)
                        {
                            fsWrite.Flush();
                        }
                            
                        if (fsWrite != null)
                        {
                            fsWrite.Close();
                        }
                        // Closed streams are let go, so a failure on a later file closes only its own.
                        fsRead = null;
                        fsWrite = null;

                        // remove the file which is copied
                        mIncompleteFiles.RemoveAt(mIncompleteFiles.Count - 1);
                        logIt("copy file done " + destinationFile + ", count: " + count + " / " + mTotalSourceFileCount);
                    }
                }
                // Final state on success: count at total, zero speed and remaining time, progress
                // 100.
                notifyFileCountChanged(mTotalSourceFileCount);
                notifyUiEstimatedTimeChanged(0);
                notifyUiDownloadSpeedChanged(0);
                notifyUiProgressChanged(100);
            }
            catch (Exception ex)
            {
                logIt("DistributionManager cancel " + mFileName);
                if (fsRead != null)
                {
                    fsRead.Flush();
                }

                if (fsRead != null)
                {
                    fsRead.Close();
                }


                try
                {
                    if (fsWrite != null)
                    {
                        fsWrite.Flush();
                    }
                }
                catch (Exception ignore)
                {
                    
                }

                try
                {
                    if (fsWrite != null)
                    {
                        fsWrite.Close();
                    }
                }
                catch (Exception ignore)
                {
                    
                }
                notifyUiErrorOccured(mFileName);
                notifyIncompleteFiles(mIncompleteFiles);
                printExpetion(ex);
            }
            finally
            {
                // Cleared on every exit, including failure and cancellation.
                mTaskIsRunning = false;
            }
        }

        /// <summary>
        /// BeginInvoke queues the call and returns at once. The delegate field is read when the
        /// dispatcher runs it, so a handler set later still gets the update, and a null handler
        /// skips it.
        /// </summary>
        protected void notifyFileCountChanged(int count)
        {
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate
                    {
                        if (updateFileCount != null)
                        {
                            updateFileCount(count.ToString(), mTotalSourceFileCount.ToString());
                        }
                    }
                ));
        }

        /// <summary>
        /// Hands over the ArrayList reference itself, queued on the dispatcher like the other
        /// notifications.
        /// </summary>
        protected void notifyIncompleteFiles(ArrayList incompleteFiles)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal, new Action(
                    delegate
                    {
                        if (updateIncompleteFiles != null)
                        {
                            updateIncompleteFiles(incompleteFiles);
                        }
                    }
                ));
        }
    }
}
