/*
 * Drives a window that copies a set of iOS firmware files from Pram.DmgPath to a folder the user
 * picks. At construction GetInfo asks a temporary DistributionManager for the total source size
 * and an estimated copy time. Choosing a folder fills AvaliableSpace, and comparing it with
 * IosFilesSpace sets WindowInfo. click_DoCopy builds the real DistributionManager, subscribes to
 * its callbacks for file counts, percentage, remaining time and incomplete files, and starts it.
 * ReportStatus then moves from noStatus to InProgress and, once the percentage reaches 100, to
 * UpToDate or FileMissing; CanCopy turns that status into the button label and into whether a copy
 * or retry may start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IosSoftwareManager.DownloadUtility;
using IosSoftwareManager.model;
using IosSoftwareManager.utillity;
using System.Windows.Forms;

namespace IosSoftwareManager.viewModel
{
    /// <summary>
    /// View model for the copy window; the window binds to its properties and commands and listens
    /// on closeEvent, SettingEvent and colorChange.
    /// </summary>
    class VM_CopyToDistribution : ViewModelBase
    {

        /// <summary>
        /// Signature shared by closeEvent and SettingEvent, which the window subscribes to so it
        /// can close itself or open the copy settings.
        /// </summary>
        public delegate void windowEvent();


        /// <summary>
        /// Receives a hex colour for the progress bar: TotalDownloadPercentage sends "#34B27C" when
        /// every file arrived and "#E44554" when some are missing.
        /// </summary>
        public delegate void ProgressColor(string hex);

        public windowEvent closeEvent;
        public windowEvent SettingEvent;
        public ProgressColor colorChange;
        /// <summary>
        /// Rows for the missing-files list, one per model group, rebuilt from scratch by
        /// handelError on each report of incomplete files.
        /// </summary>
        public ObservableCollection<MissingItem> IpswMissingItems { get; set; }

        /// <summary>
        /// Model groups already placed in IpswMissingItems, so a group with several failed files
        /// still gets only one row.
        /// </summary>
        List<string> missingModelList = new List<string>();

        /// <summary>
        /// Null until the first click_DoCopy; each start or retry replaces it, and doStopTask
        /// checks it for null before cancelling.
        /// </summary>
        DistributionManager manager;
        /// <summary>
        /// DiskAvailableTrue and DiskAvaliableFalse come from the AvaliableSpace setter, CopyOK
        /// from click_DoCopy, and None marks that no target is set.
        /// </summary>
        public enum windowInfo
        {
            DiskAvailableTrue, DiskAvaliableFalse, CopyOK, CopyNotOK, None
        }

        #region Property

        private windowInfo _windowInfo = windowInfo.None;
        public windowInfo WindowInfo { get { return _windowInfo; } set { _windowInfo = value;NotifyPropertyChanged("WindowInfo"); } }

        private string _pathDistribution = "";
        public string PathDistribution
        {
            get { return _pathDistribution; }
            // Setting the path also refreshes AvaliableSpace, which in turn sets WindowInfo. An
            // empty path, or one whose drive can't be read, stores -1, the "no target" marker.
            set
            {
                _pathDistribution = value;
                try
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        AvaliableSpace = -1;
                    }
                    else
                    {
                        // GetDiskFreeSpace may throw for a path it can't read; the catch below
                        // turns that into -1 as well.
                        AvaliableSpace = DriveInfoHelper.GetDiskFreeSpace(value);
                    }
                }
                catch (Exception  e)
                {
                    AvaliableSpace = -1;
                }
                NotifyPropertyChanged("PathDistribution");
            }
        }

        private List<VM_ipswItem> _IpswItems = new List<VM_ipswItem>();
        public List<VM_ipswItem> IpswItems_copyVM { get { return _IpswItems; } set { _IpswItems = value;NotifyPropertyChanged("IpswItems_copyVM"); } }
        private long _iOsFilesSpace;
        /// <summary>
        /// The setter raises a notice only for IOSFilesSpace_display and does not recompute
        /// WindowInfo; the space check is redone only when AvaliableSpace is next set.
        /// </summary>
        public long IosFilesSpace
        {
            get { return _iOsFilesSpace; }
            set
            {
                _iOsFilesSpace = value;
                NotifyPropertyChanged("IOSFilesSpace_display");
            }
        }

        public string IOSFilesSpace_display =>ui_utillity.sizeToGBDisplay(_iOsFilesSpace);

        private long _avaliableSpace;
        public long AvaliableSpace
        {
            get
            {
                return _avaliableSpace;
            }
            set
            {
                _avaliableSpace = value;
                if (-1 == _avaliableSpace)
                {
                    WindowInfo = windowInfo.None;
                }
                else
                {
                    // The comparison is strict, so with 10 GB free and exactly 10 GB to copy the
                    // result is DiskAvaliableFalse.
                    if(_avaliableSpace > IosFilesSpace)
                    {
                        WindowInfo = windowInfo.DiskAvailableTrue;
                    }
                    else
                    {
                        WindowInfo = windowInfo.DiskAvaliableFalse;
                    }
                }
                NotifyPropertyChanged("AvaliableSpace");
                NotifyPropertyChanged("AvaliableSpace_display");
            }
        }

        public string AvaliableSpace_display => ui_utillity.sizeToGBDisplay(_avaliableSpace);

        private long _estimateTime;

        public long EstimateTime
        {
            get
            {
                return _estimateTime;
            }
            // Value is in seconds. From one hour upward only hours and minutes are shown, e.g.
            // 3725 s gives "01 hours 02 minutes"; below an hour it gives minutes and seconds, e.g.
            // 125 s gives "02 minutes 05 seconds". Days count as hours. Unit words come from the
            // application resources, with English as the fallback.
            set
            {
                _estimateTime = value;
                TimeSpan t = TimeSpan.FromSeconds(value);
           
                string hours = (string)System.Windows.Application.Current.TryFindResource("hours") ?? "hours";
                string minutes = (string)System.Windows.Application.Current.TryFindResource("minutes") ?? "minutes";
                string seconds = (string)System.Windows.Application.Current.TryFindResource("seconds") ?? "seconds";

                if (t.TotalHours >= 1)
                {
                    
                    EstimateTime_display = string.Format("{0:D2} " + hours + " {1:D2} " + minutes, (int)t.TotalHours, t.Minutes);
                }
                else if (t.Hours < 1 && t.Minutes < 60)
                {
                    EstimateTime_display = string.Format("{0:D2} " + minutes + " {1:D2} " + seconds, t.Minutes, t.Seconds);
                }
            }
        }

        /// <summary>
        /// " ..." is what the window shows until GetInfo sets EstimateTime.
        /// </summary>
        private string _estimateTime_display = " ...";

        public string EstimateTime_display
        {
            get
            {
                return _estimateTime_display;
            }
            set
            {
                _estimateTime_display = value;
               NotifyPropertyChanged("EstimateTime_display");
            }
        }
       

        private model_downloadReport.reportStatus _reportStatus;

        public model_downloadReport.reportStatus ReportStatus
        {
            get { return _reportStatus; }
            set
            {
                _reportStatus = value;
                NotifyPropertyChanged("ReportStatus");
            }
        }

        private string _buttonText;

        public string ButtonText
        {
            get
            {
                // _buttonText holds a resource key such as "StartCopy"; the getter returns the
                // localized text for it, or the key itself when no resource matches, and an empty
                // key gives an empty label.
                if(_buttonText!="")
                    return (string)System.Windows.Application.Current.TryFindResource(_buttonText) ?? _buttonText;
                return "";
            }
            set
            {
                _buttonText = value;
                NotifyPropertyChanged("ButtonText");
            }
        }

        private double _totalDownloadPercentage;

        public double TotalDownloadPercentage
        {
            get
            {
                return _totalDownloadPercentage;
            }
            set
            {
                _totalDownloadPercentage = value;

                // At 100 percent the outcome is decided by comparing the copied count with the
                // total as strings: "12" and "12" gives UpToDate and green, "11" and "12" gives
                // FileMissing and red.
                if(value >= 1)
                {
                    
                    if (TotalCount == TotalFiles)
                    {
                        ReportStatus = model_downloadReport.reportStatus.UpToDate;
                        colorChange?.Invoke("#34B27C");
                    }else if (TotalCount != TotalFiles)
                    {
                        ReportStatus = model_downloadReport.reportStatus.FileMissing;
                        colorChange?.Invoke("#E44554");
                    }
                }
                NotifyPropertyChanged("TotalDownloadPercentage");
            }
        }

        /// <summary>
        /// Kept as the text DistributionManager passes to updateFileCount, which is why
        /// TotalDownloadPercentage compares it as a string.
        /// </summary>
        private string _totalFiles;

        public string TotalFiles
        {
            get { return _totalFiles; }
            set
            {
                _totalFiles = value;
                NotifyPropertyChanged("TotalFiles");
            }
        }

        private string _totalCount;

        public string TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                NotifyPropertyChanged("TotalCount");
            }
        }

        private long _remainTime;

        public long RemainTime
        {
            get
            {
                return _remainTime;
            }
            // Formats seconds as hh:mm:ss, e.g. 3725 gives 01:02:05. Days count as hours.
            set
            {
                _remainTime = value;
                TimeSpan t = TimeSpan.FromSeconds(value);
                RemainTime_display = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)t.TotalHours, t.Minutes, t.Seconds);
            }
        }

        private string _remainTime_display;

        public string RemainTime_display
        {
            get
            {
                return _remainTime_display;
            }
            set
            {
                _remainTime_display = value;
                NotifyPropertyChanged("RemainTime_display");
            }
        }

       
        /// <summary>
        /// Optional subset of files passed to GetInfo; null or empty keeps the manager's default
        /// file set. click_DoCopy reuses it so the copy covers the same files that were measured.
        /// </summary>
        private List<string> ShowList;
        #endregion



        /// <summary>
        /// A new RelayCommand is built on every read; NotCopying keeps the folder from changing
        /// while ReportStatus is InProgress.
        /// </summary>
        public ICommand button_click_ChangePath
        {
            get { return new RelayCommand(click_changePath,()=>NotCopying()); }
        }

        /// <summary>
        /// Its can-execute check, CanCopy, also updates ButtonText and SettingEnable, so those
        /// change whenever WPF requeries commands.
        /// </summary>
        public ICommand button_click_DoCopy
        {
            get { return new RelayCommand(click_DoCopy, () => CanCopy()); }
        }

        private Visibility _SettingEnable = Visibility.Hidden;

        public Visibility SettingEnable
        {
            get { return _SettingEnable; }
            set
            {
                _SettingEnable = value;
                NotifyPropertyChanged("SettingEnable");
            }
        }

        private Visibility _SettingShow;

        public Visibility SettingShow
        {
            get { return _SettingShow; }
            set { _SettingShow = value;NotifyPropertyChanged("SettingShow"); }
        }


        /// <summary>
        /// Always enabled; it cancels a running copy through doStopTask.
        /// </summary>
        public ICommand CommandCloseWindow
        {
            get { return new RelayCommand(doStopTask, () => canClick()); }
        }
        /// <summary>
        /// Shares CanCopy with the copy button, so settings are reachable exactly when copying or
        /// retrying is.
        /// </summary>
        public ICommand button_click_CopySetting
        {
            get { return new RelayCommand(click_CopySetting, () => CanCopy()); }
        }

        /// <summary>
        /// ReportStatus must be noStatus before any command is queried, and GetInfo(null) measures
        /// the full default file set.
        /// </summary>
        public VM_CopyToDistribution()
        {
            ReportStatus = model_downloadReport.reportStatus.noStatus;
            IpswMissingItems = new ObservableCollection<MissingItem>();

            GetInfo(null);
        }

        /// <summary>
        /// Any exception from cancelling is logged and swallowed, so closing the window is never
        /// blocked by it.
        /// </summary>
        public void doStopTask() {
            try
            {
                ui_utillity.logIt("VM_CopyToDistribution doStopTask", false);
                if (manager != null)
                {
                    manager.cancelDownload();
                }
            }catch(Exception e)
            {
                ui_utillity.logIt("doStopTask ex: "+ e.ToString(), false);
            }
        }
        
        /// <summary>
        /// The temporary manager gets an empty destination and is used only to measure size and
        /// time; it is never run or stored.
        /// </summary>
        public void GetInfo(List<string> showList)
        {
            ShowList = showList;
            DistributionManager tempManager = new DistributionManager(Pram.DmgPath, "");

            if(ShowList != null && ShowList.Count > 0)
            {
                tempManager.NewInit(Pram.DmgPath, ShowList);
            }

            IosFilesSpace = tempManager.getTotalSourceFileSize();
            EstimateTime = tempManager.getEstimatedTimeBeforeCopy();
        }

        private bool canClick()
        {
            return true;
        }

        /// <summary>
        /// Sets the label first: noStatus gives StartCopy, InProgress or UpToDate gives Complete,
        /// FileMissing gives RetryFailures. For example, FileMissing with a folder set returns
        /// true, shows RetryFailures and makes Settings visible. InProgress returns false and hides
        /// Settings; UpToDate returns true with Settings hidden.
        /// </summary>
        private bool CanCopy()
        {
           
                if (ReportStatus == model_downloadReport.reportStatus.noStatus)
                {
                    ButtonText = "StartCopy";
                    
                }
                else if (ReportStatus == model_downloadReport.reportStatus.InProgress || ReportStatus == model_downloadReport.reportStatus.UpToDate)
                {
                    ButtonText = "Complete";
                    
                }
                else if (ReportStatus == model_downloadReport.reportStatus.FileMissing)
                {
                    ButtonText = "RetryFailures";
                   
                }
                else
                {
                    ButtonText = "";
                   
                }
                // Too little space blocks only the first copy (noStatus); after FileMissing a
                // retry stays allowed whatever WindowInfo says.
                if (string.IsNullOrEmpty(PathDistribution) || (windowInfo.DiskAvaliableFalse == WindowInfo && model_downloadReport.reportStatus.noStatus == ReportStatus))
                {
                    return false;
                
                }
                else if (ReportStatus == model_downloadReport.reportStatus.noStatus || ReportStatus == model_downloadReport.reportStatus.UpToDate || ReportStatus == model_downloadReport.reportStatus.FileMissing)
                {
                    
                    if (_buttonText == "Complete")
                    {
                        SettingEnable = Visibility.Hidden;
                    }
                    else
                    {
                        SettingEnable = Visibility.Visible;
                    }
                    return true;
                }
                else
                {
                    SettingEnable = Visibility.Hidden;
                    return false;
                }
        }

        private bool NotCopying()
        {
            if (ReportStatus == model_downloadReport.reportStatus.InProgress)
                return false;
            return true;
        }
        #region Method


        /// <summary>
        /// A new target resets ReportStatus to noStatus, so the next click starts a fresh copy
        /// rather than closing or retrying.
        /// </summary>
        private void click_changePath()
        {
            ReportStatus = model_downloadReport.reportStatus.noStatus;
            string pathString = "";

            // The loop leaves pathString as the name of the last drive GetDrives returns, and the
            // dialog opens there.
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                pathString = d.Name;
            }

            using var dialog = new FolderBrowserDialog();
            dialog.SelectedPath = pathString;
            // Cancelling the dialog leaves the current folder and its space figures unchanged.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                PathDistribution = dialog.SelectedPath;
            }
           
        }

        private void updateProgress(string  percentage)
        {
          
                TotalDownloadPercentage = Convert.ToDouble(percentage) / 100;
                // Only an exact "100" forces WPF to requery commands, so CanCopy can switch the
                // label to Complete or RetryFailures at the end.
                if ("100" == percentage)
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            
        }

        /// <summary>
        /// Each count report also re-reads free space on the target, which recomputes WindowInfo
        /// and replaces the CopyOK set by click_DoCopy.
        /// </summary>
        private void updateFileCount(string count,string total)
        {
            
                TotalCount = count;
                TotalFiles = total;
                AvaliableSpace = DriveInfoHelper.GetDiskFreeSpace(PathDistribution);

            
        }



        /// <summary>
        /// remainTime is a count of seconds as text; RemainTime turns it into the hh:mm:ss display.
        /// </summary>
        private void updateTime(string remainTime)
        {
            RemainTime = Convert.ToInt64(remainTime);
        }

        /// <summary>
        /// For each incomplete file name, the first VM_ipswItem whose DmgName list holds it, or
        /// whose IpswName equals it, supplies the model group. Two failed images from one group
        /// give a single row; names that match no item are only logged.
        /// </summary>
        private void handelError(ArrayList incompleteFiles)
        {
            ReportStatus = model_downloadReport.reportStatus.FileMissing;
            IpswMissingItems?.Clear();
            missingModelList?.Clear();

            foreach (string filename in incompleteFiles)
            {
                var itemContain = IpswItems_copyVM
                    .Find(p => p.DmgName.FindIndex(x => x == filename) != -1 || p.IpswName == filename);

                if (itemContain != null)
                {
                    if (!missingModelList.Contains(itemContain.ModelGroup))
                    {
                        missingModelList.Add(itemContain.ModelGroup);

                        IpswMissingItems.Add(new MissingItem(
                            itemContain.ModelGroup,
                            itemContain.IpswName
                        ));
                    }
                }
                ui_utillity.logIt("handelError incompleteFiles :" + filename, false);
            }

            // Requery so the button shows RetryFailures and is enabled again.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// noStatus starts a copy and FileMissing retries it, each with a new manager; UpToDate
        /// closes the window through closeEvent; InProgress does nothing.
        /// </summary>
        private void click_DoCopy()
        {
            ui_utillity.logIt("do click_DoCopy", false);

            WindowInfo = windowInfo.CopyOK;

            if (ReportStatus == model_downloadReport.reportStatus.noStatus || ReportStatus == model_downloadReport.reportStatus.FileMissing)
            {
                try
                {

                    manager = new DistributionManager(Pram.DmgPath, PathDistribution);

                    if (ShowList != null && ShowList.Count > 0)
                    {
                        manager.NewInit(Pram.DmgPath, ShowList);
                    }
                     // The handlers are attached before runDownload so its callbacks reach this
                     // view model from the start.
                     manager.updateFileCount += updateFileCount;
                     manager.updateUiProgress += updateProgress;
                     manager.updateUiEstimatedTime += updateTime;
                     manager.updateIncompleteFiles += handelError;
                     manager.runDownload();

                    ReportStatus = model_downloadReport.reportStatus.InProgress;

                }
                catch (Exception e)
                {
                    // A failed start is shown as FileMissing, which leaves the retry button
                    // enabled.
                    ReportStatus = model_downloadReport.reportStatus.FileMissing;

                    ui_utillity.logIt("click_DoCopy" +e.ToString(), false);
                }
            }
            else if (ReportStatus == model_downloadReport.reportStatus.UpToDate)
            {

                closeEvent?.Invoke();
            }
        }


        /// <summary>
        /// Hides the settings control and lets the window open the settings through SettingEvent.
        /// </summary>
        private void click_CopySetting()
        {
            SettingShow = Visibility.Hidden;
            SettingEvent?.Invoke();
        } 
        #endregion

        /// <summary>
        /// One row of the missing-files list: the model group and the IPSW name found for it, with
        /// a fixed failure icon.
        /// </summary>
        public class MissingItem
        {
            
            public string iconError { get; } = "../image/Icon - Fail.png";
            public MissingItem(string _itemModel, string _itemFileName)
            {
                itemModel = _itemModel;
                itemFileName = _itemFileName;
            }
            public string itemModel { get; set; }
            public string itemFileName { get; set; }
        }
    }
    
}
