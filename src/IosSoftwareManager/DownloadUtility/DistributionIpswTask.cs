/*
 * Copies a chosen set of dmg and ipsw files from a source folder to a destination folder,
 * reporting progress through the IpswTask base. startDownloadTask can first wait while
 * isLOTRunning reports true. It then builds index-aligned source, destination and temp paths, and
 * ends at 100% when every final file already exists. Otherwise it deletes the final destination
 * files and calls copyFile for each dmg, then each ipsw. copyFile appends to each temp from the
 * temp's current length and sends speed, remaining time and percentage as it goes. mLastPercentage
 * is written by copyFile and read by the rename step, which uses it to decide whether a closing
 * 100 is still needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using IosSoftwareManager.utillity;
using IosSoftwareManager.model;
namespace IosSoftwareManager.DownloadUtility
{
    /// <summary>
    /// Copies the listed dmg and ipsw files into ".temp" files so an interrupted copy can resume.
    /// The temps are renamed to final names only when all of them exist and their sizes add up to
    /// the source sizes.
    /// </summary>
    public class DistributionIpswTask : IpswTask
    {
        /// <summary>
        /// Suffix added to the final destination path; the length of a file with this suffix is
        /// where copyFile resumes.
        /// </summary>
        private const string TEMP = ".temp";
        /// <summary>
        /// File names relative to both directories; the ipsw names are copied after every dmg.
        /// </summary>
        private List<string> mIpsw;
        private List<string> mDmg;
        /// <summary>
        /// Last percentage sent by copyFile; reset to 0 just before copying starts.
        /// </summary>
        private int mLastPercentage;

        /// <summary>
        /// The lists are kept by reference and only read later, when startDownloadTask runs;
        /// onHoldIfLOTRunning turns on the wait loop there.
        /// </summary>
        public DistributionIpswTask(List<string> ipsw, List<string> dmg, string sourceDirectory, string destinationDirectory, bool onHoldIfLOTRunning)
        {
            mIpsw = ipsw;
            mDmg = dmg;
            mSource = sourceDirectory;
            mDestination = destinationDirectory;
            mTaskIsRunning = false;
            mOnHoldIfLOTRunning = onHoldIfLOTRunning;
        }

        /// <summary>
        /// Errors are logged and end the method without being rethrown, so whatever temps exist
        /// stay on disk for the next run.
        /// </summary>
        protected override void startDownloadTask(string sourceDirectory, string destinationDirectory, CancellationToken cancellationToken)
        {
            // Polls once per second while isLOTRunning reports true. A cancellation request ends
            // the task before any file is touched.
            if(mOnHoldIfLOTRunning){
                while (true)
                {
                    if(!cancellationToken.IsCancellationRequested){ 
                        if(!ui_utillity.isLOTRunning())
                        {
                            break;
                        }
                        // Sleep blocks this worker thread, so a cancellation request is noticed
                        // within about one second.
                        Thread.Sleep(1000);
                    }else{ 
                        return;
                    }
                }
            }
            // Entry i of every source, destination and temp list refers to the same file name,
            // which the copy and rename loops rely on.
            List<string> sourceIpswList = new List<string>();
            List<string> destinationIpswList = new List<string>();
            foreach (string file in mIpsw)
            {
                sourceIpswList.Add(Path.Combine(sourceDirectory, file));
                destinationIpswList.Add(Path.Combine(destinationDirectory, file));
            }

            List<string> sourceDmgList = new List<string>();
            List<string> destinationDmgList = new List<string>();
            long totalDmgFileSize = 0;
            long ipswFileSize = 0;
            for (int i = 0; i < sourceIpswList.Count; ++i)
            {
                ipswFileSize += getFileSize(sourceIpswList[i]);
            }
            for (int i = 0; i < mDmg.Count; ++i)
            {
                totalDmgFileSize += getFileSize(Path.Combine(sourceDirectory, mDmg[i]));
            }
            // The overall percentage counts every listed file. The dmgs fill the bar first, then the
            // ipsw files in turn. Example: dmgs of 3 GB and 1 GB plus a 6 GB ipsw give 10 GB, so
            // the ipsw starts at 40%.
            long totalSize = totalDmgFileSize + ipswFileSize;

            List<string> destinationDmgTempList = new List<string>();
            for (int i = 0; i < mDmg.Count; ++i)
            {
                sourceDmgList.Add(Path.Combine(sourceDirectory, mDmg[i]));
                destinationDmgList.Add(Path.Combine(destinationDirectory, mDmg[i]));
                destinationDmgTempList.Add(Path.Combine(destinationDirectory, mDmg[i]) + TEMP);
            }

            List<string> destinationIpswTempList = new List<string>();
            for (int i = 0; i < destinationIpswList.Count; ++i)
            {
                destinationIpswTempList.Add(destinationIpswList[i] + TEMP);
            }

            // Only final names count here; a complete temp file does not make a file "existed".
            bool isIpswExisted = true;
            for (int i = 0; i < mIpsw.Count; ++i)
            {
                if (!isFileExisted(Path.Combine(destinationDirectory, mIpsw[i])))
                {
                    isIpswExisted = false;
                    break;
                }
            }

            bool isDmgExisted = true;
            for (int i = 0; i < mDmg.Count; ++i)
            {
                if (!isFileExisted(Path.Combine(destinationDirectory, mDmg[i])))
                {
                    isDmgExisted = false;
                    break;
                }
            }

            // With both lists empty, both flags stay true, so the task logs and reports 100
            // without touching the disk.
            if (isIpswExisted && isDmgExisted)
            {
                string existedFiles = "";
                for (int i = 0; i < mDmg.Count; ++i)
                {
                    existedFiles += mDmg[i] + ", ";
                }
                logIt(existedFiles + string.Join(", ", mIpsw) + " are existed");
                notifyUiProgressChanged(100);
                return;
            }

            // At least one final file is missing, so every final dmg and ipsw in the destination
            // is deleted and the set is rebuilt from temps; temps are left alone.
            deleteUnpairedIpswDmg(destinationDmgList, destinationIpswList);

            try
            {
                // Sum of the source sizes of files already handled, passed to copyFile as the
                // starting offset of the overall bar.
                long totalDoneSize = 0;
                mLastPercentage = 0;
                for (int i = 0; i < mDmg.Count; ++i)
                {
                    // doneFileSize is the bytes of earlier files, so the percentage continues from
                    // where the previous file stopped.
                    copyFile(sourceDmgList[i], destinationDmgList[i], totalDoneSize, totalSize, cancellationToken);
                    // The source size is added rather than the bytes copied, so a temp that was
                    // already complete still moves the offset by its full size.
                    totalDoneSize += getFileSize(sourceDmgList[i]);
                }
                for (int i = 0; i < sourceIpswList.Count; ++i)
                {
                    copyFile(sourceIpswList[i], destinationIpswList[i], totalDoneSize, totalSize, cancellationToken);
                    totalDoneSize += getFileSize(sourceIpswList[i]);
                }
            }
            catch (Exception e)
            {
                logIt("DistributionTask copy " + e.ToString());
                return;
            }

            bool tempExisted = true;
            // Checks ipsw temps, then dmg temps, and stops at the first missing one; empty lists
            // leave tempExisted true.
            foreach (string temp in destinationIpswTempList.Concat(destinationDmgTempList))
            {
                if (!isFileExisted(temp))
                {
                    tempExisted = false;
                    break;
                }
            }

            if (tempExisted)
            {
                long tempIpswSize = 0;
                for (int i = 0; i < destinationIpswTempList.Count; ++i)
                {
                    tempIpswSize += getFileSize(destinationIpswTempList[i]);
                }
                long tempDmgSize = 0;
                for (int i = 0; i < destinationDmgTempList.Count; ++i)
                {
                    tempDmgSize += getFileSize(destinationDmgTempList[i]);
                }
                // Only the summed dmg and ipsw sizes are compared, not each file. Any missing or short
                // temp leaves every temp unrenamed for a later run.
                if (tempDmgSize == totalDmgFileSize && tempIpswSize == ipswFileSize)
                {
                    // Each temp is renamed to its aligned final path by the base renameFile, ipsw
                    // files before dmgs.
                    for (int i = 0; i < destinationIpswTempList.Count; ++i)
                    {
                        renameFile(destinationIpswTempList[i], destinationIpswList[i]);
                    }
                    for (int i = 0; i < destinationDmgTempList.Count; ++i)
                    {
                        renameFile(destinationDmgTempList[i], destinationDmgList[i]);
                    }
                    // Temps that were already complete are copied no further, so the copy never
                    // sent 100. VM_Main completes the item only on 100.
                    if (mLastPercentage < 100)
                    {
                        notifyUiProgressChanged(100);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every path it is given. The dmg list and the ipsw list each have their own try,
        /// so a failed dmg delete skips the remaining dmgs but the ipsw deletes still run; errors
        /// are dropped.
        /// </summary>
        private void deleteUnpairedIpswDmg(List<string> dmg, List<string> ipsw)
        {
            try
            {
                for (int i = 0; i < dmg.Count; ++i)
                {
                    logIt("delete unpaired dmg " + dmg[i]);
                    // File.Delete does not throw for a file that does not exist, so only real
                    // failures reach the catch.
                    File.Delete(dmg[i]);
                }
            }
            catch (Exception e)
            {
            }

            try
            {
                for (int i = 0; i < ipsw.Count; ++i)
                {
                    logIt("delete unpaired ipsw " + ipsw[i]);
                    File.Delete(ipsw[i]);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Resumes by seeking the source to the temp's current length and appending from there.
        /// Example: with a 10 MB source and a 4 MB temp, reading starts at 4 MB and rest is 6 MB.
        /// An open failure is reported by file name and thrown as a new IOException, cancellation
        /// as OperationCanceledException, and other errors as a plain Exception. The return value
        /// is the temp length after closing.
        /// </summary>
        private long copyFile(string source, string destination, long doneFileSize, long totalSize, CancellationToken cancellationToken)
        {
            string temp = destination + TEMP;
            long tempFileSize = 0;
            if (isFileExisted(temp))
            {
                tempFileSize = getFileSize(temp);
            }

            FileStream sourceStream = null;
            try
            {
                sourceStream = File.OpenRead(source);
                sourceStream.Position = tempFileSize;
            }
            catch (IOException e)
            {
                printExpetion(e);
                notifyUiErrorOccured(new FileInfo(source).Name);
                throw new IOException();
            }

            long sourceSize = getFileSize(source);
            long rest = sourceSize - tempFileSize;
            long totalRest = totalSize - doneFileSize;

            // Starts at the temp length so the percentage includes bytes from an earlier run.
            // Example: doneFileSize 4 GB, temp 1 GB and totalSize 10 GB give at least 50% after
            // the first buffer.
            long totalDone = tempFileSize;
            long estimectedRecentDone = 0;

            //1kb = 1024字节; 1MB = 1048576字节; 1GB = 1073741824字节.

            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            long prevCalculateEstimatedTime = watch.ElapsedMilliseconds;
            // Speed and remaining time are sent at most about once per second, not after every
            // buffer.
            int calculateTimeUnit = 1000;

            FileStream destnationStream = null;
            try
            {
                // Append creates the temp if it is missing and writes after its existing bytes,
                // which matches the source position set above.
                destnationStream = new FileStream(temp, FileMode.Append);
            }
            catch (IOException e)
            {
                // The finally below belongs to the later try and is not reached from here, so the
                // source stream is closed before throwing.
                try
                {
                    sourceStream.Flush();
                }
                catch (Exception ignore)
                {
                }

                try
                {
                    sourceStream.Close();
                }
                catch (Exception ignore)
                {
                }
                
                printExpetion(e);
                FileInfo fi = new FileInfo(source);
                notifyUiErrorOccured(fi.Name);
                throw new IOException();
            }

            // Progress and cancellation are checked once per buffer, so a cancel takes effect at
            // most one buffer later.
            byte[] buffer = new byte[0x400000];  //4194304 bytes
            logIt("distribution " + destination + ", tempFileSize " + tempFileSize + ", rest " + rest + ", sourceSize " + sourceSize);
            try
            {
                while (true)
                {
                    int bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        logIt("bytesRead is 0");
                        break;
                    }
                    destnationStream.Write(buffer, 0, bytesRead);

                    long currentTime = watch.ElapsedMilliseconds;
                    // The buffer that triggers a sample is added to estimectedRecentDone only
                    // after the check, so it counts toward the next window.
                    if (currentTime - prevCalculateEstimatedTime >= calculateTimeUnit)
                    {
                        int duration = (int)(currentTime - prevCalculateEstimatedTime);
                        float speed = getDownloadSpeed(estimectedRecentDone, duration / 1000f);
                        notifyUiDownloadSpeedChanged(speed);
                        estimectedRecentDone = 0;

                        int sec = getDownloadEstimatedTimeSec(speed, totalRest);
                        notifyUiEstimatedTimeChanged(sec);

                        // Restart sets elapsed time back to zero, so the next window is measured
                        // from this point.
                        watch.Restart();
                        prevCalculateEstimatedTime = watch.ElapsedMilliseconds;
                    }
                    estimectedRecentDone += bytesRead;
                    totalRest -= bytesRead;

                    totalDone += bytesRead;
                    int percentage = getDownloadPercentage(doneFileSize + totalDone, totalSize);
                    notifyUiProgressChanged(percentage);
                    // Stored after every buffer so startDownloadTask can tell whether this copy
                    // already reached 100.
                    mLastPercentage = percentage;
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                printExpetion(e);
                throw new OperationCanceledException();
            }
            catch (Exception e)
            {
                printExpetion(e);
                FileInfo fi = new FileInfo(source);
                notifyUiErrorOccured(fi.Name);
                throw new Exception();
            }
            finally
            {
                // Runs on success, cancellation and failure alike; destination flush and close
                // errors are ignored so they do not replace the exception being thrown.
                sourceStream.Flush();
                sourceStream.Close();

                try
                {
                    destnationStream.Flush();
                }
                catch (Exception e)
                {
                    
                }

                try
                {
                    destnationStream.Close();
                }
                catch (Exception e)
                {
                    
                }

                // Logged after closing, so the size includes every byte written.
                logIt("distribution end, " + destination + " " + getFileSize(temp));
            }
            return getFileSize(temp);
        }
    }
}
