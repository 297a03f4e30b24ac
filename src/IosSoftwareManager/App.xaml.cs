/*
 * Starts the WPF application: it picks the UI language, lets only one copy run per user, prepares
 * a logs folder beside the executable, starts an endless background pass that deletes month-old
 * files there, stores a timestamped log file path in the application properties, and hands the
 * parsed command line to Pram. The steps run in that order, and finding an earlier copy of the
 * process ends startup before any folder or log work. Unhandled dispatcher exceptions are logged
 * and then reported through ui_utillity.
 */
using IosSoftwareManager.model;
using IosSoftwareManager.utillity;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.Sockets;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Threading;

namespace IosSoftwareManager
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
    {
        /// <summary>
        /// Absolute path of the logs folder beside the executable; it is null until OnStartup sets
        /// it, and it is set before the cleanup task that reads it starts.
        /// </summary>
        public static string _uiLogFolder = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            SetLanguageSource();

            ////Single Process
            Process current = Process.GetCurrentProcess();
            string currentOwner = GetProcessOwner(current.Id);
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id != current.Id)
                {
                    string owner = GetProcessOwner(process.Id);
                    if (currentOwner.Equals(owner))
                    {
                        //ハンドルを取得
                        ui_utillity.ShowMainWindowToForground();
                    }
                    else
                    {
                        new view.Alert().ShowDialog();
                    }
                    // Shutdown only queues the exit, so the return is what stops the rest of
                    // startup; the first other process found decides the outcome, and any further
                    // ones are not examined.
                    Application.Current.Shutdown();
                    return;
                }
            }

            ////Setup ui log folder
            _uiLogFolder = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "logs");
            try
            {
                // CreateDirectory does nothing when the folder already exists; a failure is
                // ignored, and the cleanup pass then fails quietly inside its own catch.
                Directory.CreateDirectory(_uiLogFolder);
            }
            catch (System.Exception ex)
            {
            }

            ////Start cleanup thread
            try
            {
                // The cleanup loop never ends, so it runs on a pool thread and the task is not
                // awaited; startup continues at once.
                Task t = Task.Run(() =>
                {
                    ClearOutdatedLog();
                });
            }
            catch (Exception ex)
            {
            }

            ////Setup log file path
            try
            {
                // The name carries the start time to the second, as download_ plus
                // year-month-day-hour-minute-second plus .txt, so two starts within the same
                // second produce the same path.
                string logFilePath = Path.Combine(_uiLogFolder, "download_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".txt");
                // Add throws if a "log" key already exists; the catch leaves the earlier value in
                // place.
                Application.Current.Properties.Add("log", logFilePath);
            }
            catch (System.Exception ex)
            {
            }

            // InstallContext parses arguments written as /name=value or -name=value into its
            // Parameters dictionary; the null first argument means it keeps no install log file.
            InstallContext context = new InstallContext(null, e.Args);
            Pram.handleComamndLine(context.Parameters);
            return;
        }

        /// <summary>
        /// Runs one cleanup pass at once and then another after each wait; the wait ends after one
        /// hour, or sooner when _clearLogEvent is set.
        /// </summary>
        void ClearOutdatedLog()
        {
            Action action = () =>
            {
                try
                {
                    // A failure while listing the folder skips only this pass; the loop still
                    // tries again an hour later.
                    var files = Directory.GetFiles(_uiLogFolder);
                    foreach (var filePath in files)
                    {
                        FileInfo file = new FileInfo(filePath);
                        // Every file in the folder is deleted after 30 days by last write time,
                        // not only download logs. A file that can't be deleted is tried again on
                        // the next run, and the rest are still checked.
                        if (file.LastWriteTime < DateTime.Now.AddDays(-30))
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                }
            };

            action();
            while (true)
            {
                _clearLogEvent.WaitOne(1000 * 60 * 60);
                action();
            }
        }
        /// <summary>
        /// Only ja-JP swaps the first merged dictionary to Language\ja-JP.xaml, and every other
        /// culture keeps the dictionary App.xaml loads first; the merged list needs at least one
        /// entry or the index throws.
        /// </summary>
        void SetLanguageSource()
        {
            string lang = CultureInfo.CurrentCulture.Name;
            if (lang == "ja-JP")
            {
                //Resourceファイルを切り替える方法が不明のため、暫定処理
                App.Current.Resources.MergedDictionaries[0].Source = new Uri("Language\\" + lang + ".xaml", UriKind.Relative);
            }
        }

        string GetProcessOwner(int processId)
        {
            try
            {
                using ManagementObjectSearcher query = new ManagementObjectSearcher("Select * From Win32_Process Where ProcessID = " + processId.ToString());
                using ManagementObjectCollection processes = query.Get();
                foreach (ManagementObject mo in processes)
                {
                    String[] arrInput = new String[2] { string.Empty, string.Empty };
                    if (Convert.ToInt32(mo.InvokeMethod("GetOwner", arrInput)) == 0)
                        return arrInput[1] + "\\" + arrInput[0];
                }

                return "NO OWNER";
            }
            catch (Exception ex)
            {
                return "NO OWNER";
            }
        }

        /// <summary>
        /// Logs the message and stack trace, then reports the crash; e.Handled stays false, so WPF
        /// still treats the exception as unhandled.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ui_utillity.logIt("Application_DispatcherUnhandledException", false);
            ui_utillity.logIt(e.Exception.Message, false);
            ui_utillity.logIt(e.Exception.StackTrace, false);

            ui_utillity.reportCrashLog(e.Exception);
        }

        /// <summary>
        /// Starts unsignaled, so each cleanup wait lasts the full hour unless Set is called to
        /// force an early pass; an AutoResetEvent resets itself after releasing one wait.
        /// </summary>
        private static AutoResetEvent _clearLogEvent = new AutoResetEvent(false);

    }
}
