using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using IosSoftwareManager.utillity;
namespace IosSoftwareManager.DownloadUtility
{
    /// <summary>
    /// Base of the download and copy tasks. runDownload runs startDownloadTask in the background;
    /// the subclass reports through the notifyUi helpers, which raise the callbacks on the UI
    /// thread as text: progress "0".."100", speed in KB per second, time left in seconds, and the
    /// failed file name on error.
    /// </summary>
    public abstract class IpswTask
    {
        public delegate void UpdateUi(string value);
        public UpdateUi updateUiProgress;
        public UpdateUi updateUiDownloadSpeed;
        public UpdateUi updateUiEstimatedTime;
        public UpdateUi handleDownloadError;
        public delegate void UpdateDmg(string ipsw, string dmg);
        public UpdateDmg updateLargestDmg;
        public delegate void UpdateOtherDmg(string tag, string ipsw, string dmg);
        public UpdateOtherDmg updateOtherDmg;
        public delegate void NotifyState();
        public NotifyState startExtractDMG;
        public NotifyState handleDownloadOnHold;
        public NotifyState handleDownloadStart;

        protected string mSource;
        protected string mDestination;
        protected string mFileName;
        protected bool mTaskIsRunning;
        protected bool mOnHoldIfLOTRunning;

        private CancellationTokenSource mCancellationTokenSource;
        private Task mTask = Task.CompletedTask;

        protected abstract void startDownloadTask(string source, string destination, CancellationToken cancellationToken);

        /// <summary>
        /// Returns at once. A run after cancelDownload starts only when the cancelled run has
        /// ended, so two runs never write the same file.
        /// </summary>
        public void runDownload()
        {
            mCancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = mCancellationTokenSource.Token;
            mTask = mTask.ContinueWith(t =>
            {
                mTaskIsRunning = true;
                try
                {
                    startDownloadTask(mSource, mDestination, token);
                }
                finally
                {
                    mTaskIsRunning = false;
                }
            }, TaskScheduler.Default);
        }

        public void cancelDownload()
        {
            if (mCancellationTokenSource != null)
            {
                mCancellationTokenSource.Cancel();
            }
        }

        protected long getFileSize(string file)
        {
            return new FileInfo(file).Length;
        }

        protected bool isFileExisted(string file)
        {
            return File.Exists(file);
        }

        protected void logIt(string text)
        {
            ui_utillity.logIt(text);
        }

        protected void renameFile(string source, string destination)
        {
            logIt("rename " + source + " to " + destination);
            File.Move(source, destination);
        }

        protected void printExpetion(Exception e)
        {
            logIt(e.ToString());
        }

        /// <summary>
        /// KB per second. Example: 2097152 bytes in 2 s give 1024, and in 1.6 s give 1280.
        /// </summary>
        protected float getDownloadSpeed(long bytes, float sec)
        {
            return (float)bytes / 1024 / sec;
        }

        /// <summary>
        /// Seconds to move rest bytes at speed KB per second; 0 while nothing moves.
        /// </summary>
        protected int getDownloadEstimatedTimeSec(float speed, long rest)
        {
            if (speed <= 0)
            {
                return 0;
            }
            return (int)(rest / 1024 / speed);
        }

        /// <summary>
        /// Floors, so 100 means every byte is done. Example: 999 of 1000 gives 99.
        /// </summary>
        protected int getDownloadPercentage(long done, long total)
        {
            if (total <= 0)
            {
                return 0;
            }
            return (int)(done * 100 / total);
        }

        protected void notifyUiProgressChanged(int percentage)
        {
            notifyUi(() => updateUiProgress?.Invoke(percentage.ToString()));
        }

        protected void notifyUiDownloadSpeedChanged(float speed)
        {
            notifyUi(() => updateUiDownloadSpeed?.Invoke(speed.ToString()));
        }

        protected void notifyUiEstimatedTimeChanged(int sec)
        {
            notifyUi(() => updateUiEstimatedTime?.Invoke(sec.ToString()));
        }

        protected void notifyUiErrorOccured(string file)
        {
            notifyUi(() => handleDownloadError?.Invoke(file));
        }

        /// <summary>
        /// BeginInvoke queues the call on the UI thread and returns at once; calls keep their
        /// order.
        /// </summary>
        protected void notifyUi(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
