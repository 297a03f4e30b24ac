/*
 * Drives the main window of a firmware downloader. It loads per-model ipsw and dmg file lists from
 * several ini files into VM_ipswItem rows, filters them for display, and runs the download or copy
 * of the selected rows. Startup goes from the constructor (Init sets the ini paths) to
 * InitializeFD and prepareDownloadAsync, which sync the server ini, fill the lookup dictionaries
 * in LoadiOSModel, rewrite the order file in CheckNewModels and build IpswList in
 * LoadListViewItem. Save goes through button_Save and doSaveAll, which fill PriorityQueue and
 * start t_download. That task walks the buckets, and doDownload creates a task per item whose
 * events end in completeAnItem. DispatcherTimers poll disk space, file presence and progress on
 * the UI thread, the download loop runs on its own task, and the two share the queue lists.
 * Settings round-trip through property setters that write ipsw.ini, and a local HTTP listener
 * reports MainDownloadStatus.
 */
using IosSoftwareManager.DownloadUtility;
using IosSoftwareManager.model;
using IosSoftwareManager.utillity;
using IosSoftwareManager.view;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using static IosSoftwareManager.DownloadUtility.IpswTask;
using static IosSoftwareManager.viewModel.VM_downloadReport;

namespace IosSoftwareManager.viewModel
{
    public class VM_Main : ViewModelBase
    {
        /// <summary>
        /// Each read of this property builds a new command. Its parameter is ignored, so a click
        /// runs button_Save with byAutoUpdate false, and it is enabled only while
        /// IsMainWinDownloading is false.
        /// </summary>
        public ICommand button_save_click
        {
            get
            {
                return new RelayCommand2(parameter => button_Save(), () => { return Get_IsMainWinNotDownloading(); });
            }
        }
        /// <summary>
        /// IsCancelEnable lets Cancel run while a download is in progress or while an import is
        /// pending, so it is the one main action still live during a download.
        /// </summary>
        public ICommand button_cancel_click
        {
            get
            {
                return new RelayCommand(button_Cancel, IsCancelEnable);
            }
        }
        /// <summary>
        /// Select all, deselect all and reset (below) act only on IpswList_Display, so rows hidden
        /// by the filter panel keep their check state.
        /// </summary>
        public ICommand button_selectAll
        {
            get
            {
                return new RelayCommand(SelectAll, () => { return Get_IsMainWinNotDownloading(); });
            }
        }
        public ICommand button_deSelectAll
        {
            get
            {
                return new RelayCommand(DeSelectAll, () => { return Get_IsMainWinNotDownloading(); });
            }
        }

        /// <summary>
        /// Reset checks exactly the rows whose files are already on the PC (downloaded or outDate)
        /// and unchecks the rest, again only among the displayed rows.
        /// </summary>
        public ICommand button_resetSelection
        {
            get
            {
                return new RelayCommand(ResetSelection, () => { return Get_IsMainWinNotDownloading(); });
            }
        }
        /// <summary>
        /// CanClick always returns true, so refiltering is allowed even during a download.
        /// IcommandFilterList raises the blocker and runs FilterList on a pool thread.
        /// </summary>
        public ICommand filerChange
        {
            get
            {
                return new RelayCommand(IcommandFilterList, CanClick);
            }
        }
        /// <summary>
        /// The report button is live only while downloading. AllDownloadComplete opens the same
        /// report itself when the queue drains.
        /// </summary>
        public ICommand button_downloadReport_click
        {
            get
            {
                return new RelayCommand(button_downloadReport, Get_IsMainWinDownloading);
            }
        }
        /// <summary>
        /// Opens the station dialog (cloud or distribution), which also decides which ini source
        /// LoadListViewItem reads on the next reload.
        /// </summary>
        public ICommand button_ConfigureIPSWFileSource_click
        {
            get
            {
                return new RelayCommand(showDefaultConfig, () => { return Get_IsMainWinNotDownloading(); });
            }
        }
        /// <summary>
        /// Copying out to a distribution folder is refused during a download because it reads the
        /// same files that downloads are writing into DmgPath.
        /// </summary>
        public ICommand button_CopyFiles_click
        {
            get
            {
                return new RelayCommand(button_CopyFiles, () => { return Get_IsMainWinNotDownloading(); });
            }
        }
        /// <summary>
        /// Get_isDistributionManagerEnable requires a distribution station that is not downloading.
        /// Import only changes the source folder that later Saves read from.
        /// </summary>
        public ICommand button_ImportFiles_click
        {
            get
            {
                return new RelayCommand(buuton_ImportFiles, () => { return Get_isDistributionManagerEnable(); });
            }
        }
        /// <summary>
        /// Opening the menu first rebuilds VersionsOnPC from the files in DmgPath (see
        /// prepareVersionInfoOnPC).
        /// </summary>
        public ICommand button_menu_click
        {
            get
            {
                return new RelayCommand(OpenMenu, CanClick);
            }
        }
        /// <summary>
        /// The restrictions dialog edits the time window and bandwidth cap. Items pick these values
        /// up only when doSaveAll next queues them.
        /// </summary>
        public ICommand button_downloadRestrictions_click
        {
            get
            {
                return new RelayCommand(button_downloadRestrictions, () => { return Get_IsMainWinNotDownloading(); });
            }
        }
        /// <summary>
        /// Manage Local Files sets IsChangingSetting for as long as it is open, which pauses
        /// fetching, cleanup and the missing-folder prompt.
        /// </summary>
        public ICommand button_ManageLocalFiles_click
        {
            get
            {
                return new RelayCommand(showManageLocalFiles, () => { return Get_IsMainWinNotDownloading(); });
            }
        }
        public ICommand button_BatchCopier_click
        {
            get
            {
                // Like import, the batch copier is offered only on a distribution station that is idle.
                return new RelayCommand(() => { showBatchCopier(_BatchCopier); }, () => { return Get_isDistributionManagerEnable(); });
            }
        }


        /// <summary>
        /// Init fills the four ini paths from the executable's folder before any setter writes
        /// ipsw.ini, which is why the constructor calls Init first.
        /// </summary>
        private string _homePath = "";
        private string _iosOrderIni = "";
        private string _iosFileIni = "";
        private string _ipswIni = "";
        private string _iosDownloadIni = "";
        /// <summary>
        /// When true (set by a confirmed import dialog), checkSource and doDownload read files from
        /// _ImportFiles.PathDistribution instead of PathDistribution. AllDownloadComplete and
        /// Cancel clear it.
        /// </summary>
        private bool _isDoingImportFile = false;
        /// <summary>
        /// Set by any row's selectionChange event and cleared at the end of button_Save and in
        /// AllDownloadComplete. button_Save uses it to decide whether to show the cleanup-pending
        /// alert after a manual Save.
        /// </summary>
        private bool _isSelectionChange = false;
        /// <summary>
        /// The item recursiveDoingDownload started most recently. Pause cancels only this item's
        /// task, resume restarts it, and the shown total speed is its speed.
        /// </summary>
        VM_ipswItem _theOneDownloading = null;
        /// <summary>
        /// The report view model is bound to the report window in the constructor and receives
        /// status, counts, times and missing items from many setters below.
        /// </summary>
        VM_downloadReport _downloadReport = new VM_downloadReport();
        VM_BatchCopier _BatchCopierValue = null;
        /// <summary>
        /// The setter reads the new value's IpswList straight away, so it expects an instance. A
        /// copier without a list is handed the main IpswList so both views share one set of rows.
        /// </summary>
        public VM_BatchCopier _BatchCopier
        {
            get
            {
                return _BatchCopierValue;
            }
            set
            {
                _BatchCopierValue = value;
                if (_BatchCopier.IpswList == null)
                {
                    _BatchCopier.IpswList = IpswList;
                }
            }

        }

        VM_StartWizard _StartWizard = new VM_StartWizard();
        VM_SwitchStation _SwitchStation = new VM_SwitchStation();
        VM_ImportFiles _ImportFiles = new VM_ImportFiles();
        VM_DownloadRestrictions _downloadRestrictions = new VM_DownloadRestrictions();
        VM_ManageLocalFiles _manageLocalFiles = new VM_ManageLocalFiles();
        public bool IsDoingImportFile { get { return _isDoingImportFile; } set { _isDoingImportFile = value; } }

        /// <summary>
        /// Set at the end of InitializeFD even after an exception. Until then getDiskSpace never
        /// opens the missing download folder dialog.
        /// </summary>
        bool _initFinish = false;
        /// <summary>
        /// A latch so that a missing distribution folder cancels downloads and shows its message
        /// once per outage, even though checkSource runs for every row every second. It resets once
        /// the folder exists again.
        /// </summary>
        bool hasAlertSourceIssue = false;
        /// <summary>
        /// Index of the PriorityQueue bucket the download loop is working on. It counts down from
        /// the highest key to 0.
        /// </summary>
        int currenDowloadPriority = 0;
        /// <summary>
        /// A copy of the current bucket. recursiveDoingDownload waits while its head is still in
        /// this list, so completeAnItem, handleStartExtractDMG, resume and doCancelAll remove items
        /// here to let it move on.
        /// </summary>
        List<VM_ipswItem> ListCurrentPriorityItems;
        /// <summary>
        /// The task running the current download loop. Its Id is compared with Task.CurrentId so an
        /// older loop stops once a later Save starts a new one.
        /// </summary>
        Task t_download;
        /// <summary>
        /// Names of ipsw files already queued in this Save. Rows that share one ipsw file are
        /// queued once, and names are removed again on completion or cancel.
        /// </summary>
        List<string> ipswPoolForAvoidRepeatTask;
        /// <summary>
        /// Rows queued by the current Save. updateTotalDownloadProgress divides the summed Progress
        /// of these rows by their count to get TotalDownloadPercentage.
        /// </summary>
        List<VM_ipswItem> DownloadingItems = new List<VM_ipswItem>();
        /// <summary>
        /// Checked rows whose source files were missing (red) in distribution mode.
        /// AllDownloadComplete copies them into the report once the queue is empty.
        /// </summary>
        List<MissingItem> ListTempForMissingFiles = new List<MissingItem>();

        IosSoftwareManager.utillity.WindowService _service;
        string _assemblyVersion;
        public string AssemblyVersion { get { return _assemblyVersion; } set { _assemblyVersion = value; NotifyPropertyChanged("AssemblyVersion"); } }
        Version _lastestIpswVersion;
        /// <summary>
        /// The newest version seen by setPrefrenceFilter, pushed to the batch copier, which uses it
        /// for its latest-version option.
        /// </summary>
        public Version LastestIpswVersion { get { return _lastestIpswVersion; } set { _lastestIpswVersion = value; _BatchCopier.LastestVersion = value; } }
        string _pathDistribution;
        /// <summary>
        /// The setter mirrors the path into the station dialog. On a distribution station it
        /// recolours every row against the new folder through getSourceState, and it stores only
        /// non-empty paths in ipsw.ini.
        /// </summary>
        public string PathDistribution
        {
            get { return _pathDistribution; }
            set
            {
                _pathDistribution = value;
                _SwitchStation.PathDistribution = value;
                if (!DownloadStation)
                {
                    getSourceState(value);
                }

                if (!string.IsNullOrEmpty(PathDistribution))
                {
                    IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                    ini.WriteValue("config", "DistributionPath", PathDistribution);
                }
            }
        }

        private string _saveButtonText = "Save";
        /// <summary>
        /// _saveButtonText is used as a resource key first. When the application resources hold an
        /// entry under that key, its string is shown, otherwise the key text itself, such as
        /// "Update".
        /// </summary>
        public string SaveButtonText {
            get {
                Object o = System.Windows.Application.Current.Resources[_saveButtonText];
                if (o == null)
                    return _saveButtonText;
                else
                    return o as string;
            }
            set { _saveButtonText = value; NotifyPropertyChanged("SaveButtonText"); } }
        private bool _downloadStation = true;
        /// <summary>
        /// The setter runs its side effects on every assignment, including when the value is
        /// unchanged: the ini write, the SaveButtonText change and the fetch timer start. Only a
        /// real change deletes incomplete temporary files in DmgPath, with any failure ignored,
        /// because partial files from one station mode are not continued by the other.
        /// </summary>
        public bool DownloadStation { get { return _downloadStation; } set {
                if (_downloadStation != value)
                {
                    try
                    {
                        HandleIpswHelper helper = new HandleIpswHelper();
                        helper.deleteIncompleteTempFile(IosSoftwareManager.model.Pram.DmgPath);
                    }
                    catch (Exception) { }
                }
                // The station dialog is updated before the branch below, because the distribution
                // branch copies its path back out of that dialog.
                _downloadStation = value; _SwitchStation.DownloadStation = value;

                IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                if (!_downloadStation)
                {
                    // DownloadStation is already false here, so this assignment makes the
                    // PathDistribution setter run getSourceState and recolour every row against
                    // the distribution folder.
                    PathDistribution = _SwitchStation?.PathDistribution;
                    SaveButtonText = "Update";
                    ui_utillity.logIt("change station to distribution station", false);
                    ini.WriteValue("config", "station", "distribution");
                }
                else
                {
                    SaveButtonText = "Save";
                    // A cloud station downloads from URLs and needs no source folder, so every row
                    // is marked blue (available). checkSource does the same on later ticks.
                    foreach (var item in IpswList)
                    {
                        item.CheckBox_Color = checkBox_Color.Blue;
                    }
                    ui_utillity.logIt("change station to cloud station", false);
                    ini.WriteValue("config", "station", "cloud");
                }

                // Timer methods like this one create their DispatcherTimer only on first use and
                // afterwards just call Start, so calling them repeatedly does not add Tick
                // handlers.
                setFetchTimer();
                NotifyPropertyChanged("DownloadStation");
            } }
        private string _latestAppleVersion = string.Empty;
        public string LatestAppleVersion { get { return _latestAppleVersion; } set { _latestAppleVersion = value; NotifyPropertyChanged("LatestAppleVersion"); } }
        private string _latestFDVersion = string.Empty;
        public string LatestFDVersion { get { return _latestFDVersion; } set { _latestFDVersion = value; NotifyPropertyChanged("LatestFDVersion"); } }
        private bool _downloadAnytime = true;
        /// <summary>
        /// Each assignment mirrors the value into the restrictions dialog model and writes it to
        /// ipsw.ini. canDoUpdateNow skips the time window check while this is true.
        /// </summary>
        public bool DownloadAnytime { get { return _downloadAnytime; } set {
                this._downloadAnytime = value;
                _downloadRestrictions.DownloadAnytime = value;
                //Write the DownloadAnytime value to ini
                IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                ini.WriteValue("config", "DownloadAnytime", _downloadAnytime.ToString());
                NotifyPropertyChanged("DownloadAnytime"); } }
        private bool _bandwidthNoRestrction = true;
        /// <summary>
        /// When false, doSaveAll gives each cloud item an int.Parse of MaxBandwidth as its limit,
        /// and the speed handler in doDownload caps the displayed speed at that value.
        /// </summary>
        public bool BandwidthNoRestrction {
            get { return _bandwidthNoRestrction; }
            set { this._bandwidthNoRestrction = value;             
                _downloadRestrictions.BandwidthNoRestrction = value;
                //Write the BandwidthNoRestrction value to ini  
                IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                ini.WriteValue("config", "BandwidthNoRestrction", _bandwidthNoRestrction.ToString());
                NotifyPropertyChanged("BandwidthNoRestrction"); } } // 頻寬限制

        private string _maxBandwidth;
        /// <summary>
        /// Kept as text. Parse failures in doSaveAll and in the speed handler are swallowed, so
        /// non-numeric text means no cap is applied in those places.
        /// </summary>
        public string MaxBandwidth {
            get { return _maxBandwidth; }
            set { this._maxBandwidth = value;
                _downloadRestrictions.MaxBandwidth = value;
                //Write the MaxBandwidth value to ini
                IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                ini.WriteValue("config", "MaxBandwidth", _maxBandwidth);
                NotifyPropertyChanged("MaxBandwidth"); } }

        private string _downloadTimeFrom = string.Empty;
        public string DownloadTimeFrom
        {
            get { return _downloadTimeFrom; }
            // Any input DateTime.TryParse accepts is stored as HH:mm and anything else becomes
            // 21:00. For example "23:15:40" is stored as "23:15", and "" or "abc" as "21:00". The
            // stored text is later parsed again by canDoUpdateNow.
            set { 
                string val = "21:00";
                // 嘗試將輸入字串解析為 DateTime
                if (DateTime.TryParse(value, out DateTime dateTime))
                {
                    val = dateTime.ToString("HH:mm");
                }

                this._downloadTimeFrom = val;
                _downloadRestrictions.DownloadTimeFrom = val;
                //Write the DownloadTimeFrom value to ini                
                IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                ini.WriteValue("config", "DownloadTimeFrom", _downloadTimeFrom);                
                NotifyPropertyChanged("DownloadTimeFrom"); } 
        
        }
        private string _downloadTimeTo = string.Empty;
        public string DownloadTimeTo
        {
            get { return _downloadTimeTo; }
            // Same normalisation as DownloadTimeFrom, with 05:00 as the value for text that does
            // not parse.
            set {
                string val = "05:00";
                // 嘗試將輸入字串解析為 DateTime
                if (DateTime.TryParse(value, out DateTime dateTime))
                {
                    val = dateTime.ToString("HH:mm");
                }  
                this._downloadTimeTo = val;
                _downloadRestrictions.DownloadTimeTo = val;
                //Write the DownloadTimeTo value to ini
                IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                ini.WriteValue("config", "DownloadTimeTo", _downloadTimeTo);
                NotifyPropertyChanged("DownloadTimeTo"); } }// 下載輸入字符，格式為 HH:mm

        /// <summary>
        /// The backing list is a public field as well, but code that reassigns the list goes
        /// through the property so the batch copier keeps pointing at the same rows after sorting.
        /// </summary>
        public List<VM_ipswItem> _IpswList = new List<VM_ipswItem>();
        /// <summary>
        /// LoadListViewItem and doSaveAll replace the list with sorted copies. The setter passes
        /// each new copy to _BatchCopier, so this must not run before the constructor assigns the
        /// copier.
        /// </summary>
        public List<VM_ipswItem> IpswList { get { return _IpswList; } set { _IpswList = value; _BatchCopier.IpswList = value; } }
        List<VM_ipswItem> _IpswList_Display = new List<VM_ipswItem>();
        /// <summary>
        /// Every FilterList run ends by assigning here, and that assignment drops the busy blocker
        /// raised by IcommandFilterList, itemStatusChange or startup.
        /// </summary>
        public List<VM_ipswItem> IpswList_Display
        {
            get { return _IpswList_Display; }
            set
            {
                _IpswList_Display = value;
                NotifyPropertyChanged("IpswList_Display");
                IsShowBlocker = false;
            }
        }        
        public VM_PrefrenceGroup _Vm_PrefrencePanelGroup;
        public VM_PrefrenceGroup Vm_PrefrencePanelGroup
        {
            get { return _Vm_PrefrencePanelGroup; }
            set
            {
                _Vm_PrefrencePanelGroup = value;
                NotifyPropertyChanged("Vm_PrefrencePanelGroup");
            }
        }

        bool _isMainWinDownloading = false;
        /// <summary>
        /// Every row gets the flag. During a pause, checked downloading rows other than the active
        /// one get their checkbox enabled again, so the user can uncheck them. IsAllPauseDownload
        /// then drops those rows when downloads resume.
        /// </summary>
        public bool IsMainWinDownloading
        {
            get
            {
                return _isMainWinDownloading;
            }
            set
            {
                _isMainWinDownloading = value;
                foreach (var item in IpswList)
                {
                    item.IsMainWinDownloading = _isMainWinDownloading;
                    // 如果按暫停，除了正在下載的item以外，20230329 : 加入併發下載項目後，需調整暫停項目
                    if (IsAllPauseDownload && item.IsCheck && item != _theOneDownloading &&
                        item.States_check == IosSoftwareManager.model.states_check.downloading)
                    {
                        item.CheckBoxEnable = true;
                    }
                }
                NotifyPropertyChanged("IsMainWinDownloading");
            }
        }

        bool _isPauseDownload = false;
        /// <summary>
        /// Pausing cancels only the active item's task. Resuming restarts that task and removes
        /// every downloading row the user unchecked during the pause from all queues, so the
        /// download loop never starts it.
        /// </summary>
        public bool IsAllPauseDownload
        {
            get
            {
                return _isPauseDownload;
            }
            set
            {
                _isPauseDownload = value;

                if (_isPauseDownload)
                {
                    foreach (var item in IpswList)
                    {
                        if (item.IsCheck)
                        {
                            // 20230329 : 加入併發下載項目後，需調整暫停項目
                            if (item == _theOneDownloading)
                            {
                                // The other queued rows have no running task yet, since the loop
                                // runs one item at a time, so cancelling the active one is enough
                                // to stop transfer.
                                item?.Task?.cancelDownload();
                            }
                            else if (item.States_check == states_check.downloading)
                            {
                                item.CheckBoxEnable = true;
                            }
                        }
                    }
                    // Reset at once so the UI does not show a stale speed until the next progress
                    // tick. updateTotalDownloadProgress also keeps it at 0 while paused.
                    TotalDownloadSpeed = 0;
                }
                else
                {
                    // 20230329 : 加入併發下載項目後，需調整暫停項目
                    foreach (var item in IpswList)
                    {
                        if (item == _theOneDownloading)
                        {
                            try
                            {
                                // The same task object is restarted rather than rebuilt, so its
                                // event handlers from doDownload stay attached.
                                item?.Task?.runDownload();
                            }catch (Exception exItem) { ui_utillity.logIt("IsAllPauseDownload runDownload" + exItem.ToString()); }
                        }

                        if (states_check.downloading == item.States_check)
                        {
                            // An unchecked downloading row goes back to Closed and leaves every
                            // queue. Removing it from ListCurrentPriorityItems is what lets
                            // recursiveDoingDownload pass over it.
                            if (!item.IsCheck)
                            {
                                item.States_check = states_check.Closed;
                                try
                                {
                                    // The bucket key used here is the raw Priority value. A
                                    // missing key or a null bucket ends up in the empty catch and
                                    // the row stays in no bucket.
                                    PriorityQueue[item.Priority].Remove(item);
                                }
                                catch (Exception) { }
                                TotalDownloadQueue?.Remove(item);
                                ipswPoolForAvoidRepeatTask?.Remove(item.IpswName);
                                ListCurrentPriorityItems?.Remove(item);
                                DownloadingItems?.Remove(item);
                                // The false mode only calls cancelDownload on the row's task, if
                                // it has one.
                                doDownload(item, false);
                            }
                        }
                        item.IsMainWinDownloading = _isMainWinDownloading;
                    }                    
                }
                NotifyPropertyChanged("IsAllPauseDownload");
            }
        }

        IosSoftwareManager.model.enum_MainDownloadStatus _mainDownloadStatus = IosSoftwareManager.model.enum_MainDownloadStatus.None;
        /// <summary>
        /// The setter translates the state into the report before storing it. FilesAreCurrent
        /// becomes UpToDate. SigningWindowClose becomes FileMissing with fails = selected −
        /// succeeded, so 5 selected and 3 done gives 2. downloading becomes InProgress and copies
        /// the percentage. Other values leave the report status as it was.
        /// </summary>
        public IosSoftwareManager.model.enum_MainDownloadStatus MainDownloadStatus
        {
            get { return _mainDownloadStatus; }
            set
            {
                if (_downloadReport != null)
                {
                    if (value == IosSoftwareManager.model.enum_MainDownloadStatus.FilesAreCurrent)
                    {
                        _downloadReport.ReportStatus = model_downloadReport.reportStatus.UpToDate;
                    }
                    else if (value == IosSoftwareManager.model.enum_MainDownloadStatus.SigningWindowClose)
                    {
                        _downloadReport.ReportStatus = model_downloadReport.reportStatus.FileMissing;
                        _downloadReport.FailFiles = _downloadReport.SelectedFiles - _downloadReport.SucessFiles;
                    }
                    else if (value == IosSoftwareManager.model.enum_MainDownloadStatus.downloading)
                    {
                        _downloadReport.ReportStatus = model_downloadReport.reportStatus.InProgress;

                        _downloadReport.TotalDownloadPercentage = TotalDownloadPercentage;
                        
                        // The batch copier only follows the percentage while it shows its own
                        // download on a distribution station.
                        if (!DownloadStation && _BatchCopier.WindowStatus == enum_BatchWindowStatus.downloading)
                        {
                            _BatchCopier.TotalDownloadPercentage = TotalDownloadPercentage;
                        }
                    }
                }
                _mainDownloadStatus = value;
                NotifyPropertyChanged("MainDownloadStatus");
            }
        }

        bool _isShowMask = false;
        /// <summary>
        /// Grey overlay behind modal dialogs. Each dialog method sets it before showing and clears
        /// it after.
        /// </summary>
        public bool IsShowMask
        {
            get { return _isShowMask; }
            set
            {
                _isShowMask = value;
                NotifyPropertyChanged("IsShowMask");
            }
        }

        bool _isShowMask2 = false;
        /// <summary>
        /// Second overlay that toggles together with the side menu in OpenMenu and CloseMenu.
        /// </summary>
        public bool IsShowMask2
        {
            get { return _isShowMask2; }
            set
            {
                _isShowMask2 = value;
                NotifyPropertyChanged("IsShowMask2");
            }
        }

        bool _isShowMenu = false;
        public bool IsShowMenu
        {
            get { return _isShowMenu; }
            set
            {
                _isShowMenu = value;
                NotifyPropertyChanged("IsShowMenu");
            }
        }

        private bool _isShowBlocker = true;
        /// <summary>
        /// Starts true, so the busy blocker covers the list from construction until the first
        /// IpswList_Display assignment.
        /// </summary>
        public bool IsShowBlocker
        {
            get { return _isShowBlocker; }
            set
            {
                _isShowBlocker = value;
                NotifyPropertyChanged("IsShowBlocker");
            }
        }

        int _totalRemainDownloadFiles = 0;
        /// <summary>
        /// Rebuilt on every 3-second progress tick as the count of checked rows in the downloading
        /// state.
        /// </summary>
        public int TotalRemainDownloadFiles
        {
            get
            {
                return _totalRemainDownloadFiles;
            }
            set
            {
                _totalRemainDownloadFiles = value;
                NotifyPropertyChanged("TotalRemainDownloadFiles");
            }
        }

        double _totalDownloadPercentage = 0;
        /// <summary>
        /// The value is a fraction in 0–1, because item Progress is the task's percent text divided
        /// by 100. It is also written to model_downloadReport's static TotalDownloadPercentage.
        /// </summary>
        public double TotalDownloadPercentage
        {
            get
            {
                return _totalDownloadPercentage;
            }
            set
            {
                _totalDownloadPercentage = value;
                model_downloadReport.TotalDownloadPercentage = value;
                if (_BatchCopier.WindowStatus == enum_BatchWindowStatus.downloading)
                {
                    _BatchCopier.TotalDownloadPercentage = value;
                }
                NotifyPropertyChanged("TotalDownloadPercentage");
            }
        }

        double _totalDownloadSpeed = 0;
        /// <summary>
        /// The value comes from the active item's DownloadSpeed, which is the task's reported
        /// number divided by 1024. It is rounded to two decimals, so 12.3456 becomes 12.35.
        /// </summary>
        public double TotalDownloadSpeed
        {
            get
            {
                return _totalDownloadSpeed;
            }
            set
            {
                _totalDownloadSpeed = value;
                _totalDownloadSpeed = Math.Round(_totalDownloadSpeed, 2, MidpointRounding.AwayFromZero);
                NotifyPropertyChanged("TotalDownloadSpeed"); // MB
            }
        }

        long _currentDownloadQueueRemainSecond = 0;
        /// <summary>
        /// The value passed in is the largest estimate among running rows. The setter adds the
        /// estimates of rows still waiting in List_RemainFiles. For example, 300 s for the running
        /// file plus 512 s queued gives 812 s in TotalDownloadRemainSecond_sec.
        /// </summary>
        public long CurrentDownloadItemRemainSecond
        {
            get
            {
                return _currentDownloadQueueRemainSecond;
            }
            set
            {
                // Each remaining item's estimate is its size in MB divided by the total speed in
                // MB/s. For example, 6,442,450,944 bytes is 6144 MB, and at 12 MB/s that is 512 s.
                // While nothing moves there is no estimate (0).
                long estimatedSec = 0;
                foreach (VM_ipswItem item in List_RemainFiles)
                {
                    item.EstimatedTime = TotalDownloadSpeed > 0 ? (long)((item.Size / 1024.0 / 1024.0) / TotalDownloadSpeed) : 0;
                    estimatedSec += item.EstimatedTime;
                }
                _currentDownloadQueueRemainSecond = value;
                TotalDownloadRemainSecond_sec = estimatedSec + _currentDownloadQueueRemainSecond;
            }
        }

        long _totalDownloadRemainSecond_sec = 0;
        /// <summary>
        /// The value goes to the report and the batch copier, and then becomes an hh:mm:ss text for
        /// the main window.
        /// </summary>
        public long TotalDownloadRemainSecond_sec
        {
            get
            {
                return _totalDownloadRemainSecond_sec;
            }
            set
            {
                try
                {
                    _totalDownloadRemainSecond_sec = value;
                    _downloadReport.RemainTime = TotalDownloadRemainSecond_sec;
                    _BatchCopier.RemainTime = TotalDownloadRemainSecond_sec;
                    
                    // Estimate time
                    if (_BatchCopier.WindowStatus == enum_BatchWindowStatus.downloading)
                    {
                        _BatchCopier.EstimateTime = value;
                    }                                        
                    // Days count as hours, so 90,061 s (1 day 1 h 1 min 1 s) is displayed as
                    // "25:01:01".
                    var t = TimeSpan.FromSeconds(value);
                    TotalDownloadRemainSecond = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)t.TotalHours, t.Minutes, t.Seconds);
                }
                catch
                {
                    // TimeSpan.FromSeconds throws for values outside the TimeSpan range. The text
                    // then shows "..." instead of a time.
                    ui_utillity.logIt("[TotalDownloadRemainSecond_sec] exception");
                    TotalDownloadRemainSecond = "...";
                }

            }
        }

        private string _totalDownloadRemainSecond = string.Empty;
        public string TotalDownloadRemainSecond
        {
            get { return _totalDownloadRemainSecond; }
            set
            {
                _totalDownloadRemainSecond = value;
                NotifyPropertyChanged("TotalDownloadRemainSecond");
            }
        }

        DateTime _lastDownloadDate = new DateTime();
        /// <summary>
        /// Set by doDownload each time a task starts while downloads are not paused, and forwarded
        /// to the report's DownloadDate.
        /// </summary>
        public DateTime LastDownloadDate
        {
            get
            {
                return _lastDownloadDate;
            }
            set
            {
                if (_downloadReport != null)
                {
                    _downloadReport.DownloadDate = value;
                }
                _lastDownloadDate = value;
            }
        }

        double _totalNewFileSize = 0;
        public double TotalNewFileSize
        {
            get
            {
                return _totalNewFileSize;
            }
            set
            {
                _totalNewFileSize = value;
            }
        }
        double _totalSelectedFileSize = 0;
        /// <summary>
        /// Total bytes of the distinct selected files not yet on disk, from
        /// updateTotalSelectedFileSize. IsSpaceAvaliable compares it with DiskSpace.
        /// </summary>
        public double TotalSelectedFileSize
        {
            get
            {
                return _totalSelectedFileSize;
            }
            set
            {
                _totalSelectedFileSize = value;
                NotifyPropertyChanged("TotalSelectedFileSize");
                NotifyPropertyChanged("TotalSelectedFileSizeGB");
            }
        }

        public string TotalSelectedFileSizeGB
        {
            get
            {
                return ui_utillity.sizeToGBDisplay(_totalSelectedFileSize);
            }
        }

        ulong _diskSpace = 0;
        /// <summary>
        /// Free bytes on the drive holding DmgPath, refreshed every 3 seconds. It is 0 when the
        /// folder is missing or the query fails, and it is also pushed to the batch copier.
        /// </summary>
        public ulong DiskSpace
        {
            get
            {
                return _diskSpace;
            }
            set
            {
                _diskSpace = value;
                if (_BatchCopier != null)
                {
                    _BatchCopier.AvaliableSpace = value;
                }                
                NotifyPropertyChanged("DiskSpace");
                NotifyPropertyChanged("DiskSpaceGB");
            }
        }
        public string DiskSpaceGB
        {
            get
            {
                return ui_utillity.sizeToGBDisplay(_diskSpace);
            }
        }
        int _diskSpacePecentage = 0;
        public int DiskSpacePecentage
        {
            get
            {
                return _diskSpacePecentage;
            }
            set
            {
                _diskSpacePecentage = value;
                NotifyPropertyChanged("DiskSpacePecentage");
            }
        }

        bool _isAutoUpdate = false;
        /// <summary>
        /// getManagerConfig reassigns this from ipsw.ini after every 10-minute fetch. A stored true
        /// therefore reruns Save after each fetch once a list is loaded and nothing is busy, and
        /// this is what makes automatic updates happen.
        /// </summary>
        public bool IsAutoUpdate
        {
            get
            {
                return _isAutoUpdate;
            }
            set
            {
                _isAutoUpdate = value;
                ui_utillity.logIt(string.Format("set IsAutoUpdate to {0}", _isAutoUpdate));
                try
                {
                    IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                    ini.WriteValue("config", "IsAutoUpdate", IsAutoUpdate.ToString());
                }
                catch (Exception ea)
                {
                    ui_utillity.logIt("RecordManagerConfig exception " + ea.ToString());
                }
                if (_isAutoUpdate) {
                    ui_utillity.logIt("turn on AutoUpdate");
                    if (!this.IsAllPauseDownload && !IsMainWinDownloading &&!IsDoingImportFile && IpswList.Count>0)
                    {
                        // byAutoUpdate limits the no-space alert to once per 8 hours and skips the
                        // cleanup-pending prompt in button_Save.
                        button_Save(true);
                    }
                }
                NotifyPropertyChanged("IsAutoUpdate");
            }
        }
        bool _isAutoRemove = false;
        /// <summary>
        /// Turning this on cleans up at once (when doTask_CleanOldFiles allows it) and starts the
        /// one-minute cleanup timer. Turning it off stops both that timer and the 8-hour cleanup
        /// reminder.
        /// </summary>
        public bool IsAutoRemove
        {
            get
            {
                return _isAutoRemove;
            }
            set
            {
                _isAutoRemove = value;
                ui_utillity.logIt(string.Format("set IsAutoRemove to {0}", _isAutoRemove));
                try
                {
                    IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                    ini.WriteValue("config", "IsAutoRemove", IsAutoRemove.ToString());
                }
                catch (Exception ea)
                {
                    ui_utillity.logIt("RecordManagerConfig exception " + ea.ToString());
                }
                if (_isAutoRemove)
                {
                    doTask_CleanOldFiles();
                    startAutoCleanTimer();
                }
                else
                {
                    stopAutoCleanTimer();
                    stoptRemindCleanupPendingTimer();
                }
                NotifyPropertyChanged("IsAutoRemove");
            }
        }
        bool _isKeepOnlyNewest = false;
        /// <summary>
        /// The cleanup triggered here runs only when auto remove is already on. getManagerConfig
        /// assigns this before IsAutoRemove, so at startup this call sees the previous IsAutoRemove
        /// value.
        /// </summary>
        public bool IsKeepOnlyNewest
        {
            get
            {
                return _isKeepOnlyNewest;
            }
            set
            {
                _isKeepOnlyNewest = value;
                ui_utillity.logIt(string.Format("set IsKeepOnlyNewest to {0}", _isKeepOnlyNewest));
                if (_isKeepOnlyNewest)
                {
                    doTask_CleanOldFiles();
                }
                try
                {
                    IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                    ini.WriteValue("config", "IsKeepOnlyNewest", IsKeepOnlyNewest.ToString());
                }
                catch (Exception ea)
                {
                    ui_utillity.logIt("RecordManagerConfig exception " + ea.ToString());
                }
                NotifyPropertyChanged("IsKeepOnlyNewest");
            }
        }

        bool _onlyDownloadFDApprovedRelease = true;
        /// <summary>
        /// Used by a cloud station. When false, LoadListViewItem takes names, URLs, sizes and
        /// versions from ios_download.ini instead of the IOSFile.ini maps.
        /// </summary>
        public bool OnlyDownloadFDApprovedRelease
        {
            get
            {
                return _onlyDownloadFDApprovedRelease;
            }
            set
            {
                _onlyDownloadFDApprovedRelease = value;
                _SwitchStation.OnlyDownloadFDApprovedRelease = value;
                ui_utillity.logIt(string.Format("set OnlyDownloadFDApprovedRelease to {0}", _onlyDownloadFDApprovedRelease));
                try
                {
                    IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                    ini.WriteValue("config", "OnlyDownloadFDApprovedRelease", _onlyDownloadFDApprovedRelease.ToString());
                }
                catch (Exception ea)
                {
                    ui_utillity.logIt("RecordManagerConfig exception " + ea.ToString());
                }
                NotifyPropertyChanged("OnlyDownloadFDApprovedRelease");
            }
        }

        bool _distributionOnlyDownloadFDApprovedRelease = true;
        /// <summary>
        /// The same choice as OnlyDownloadFDApprovedRelease, read when the station is a
        /// distribution station.
        /// </summary>
        public bool DistributionOnlyDownloadFDApprovedRelease
        {
            get
            {
                return _distributionOnlyDownloadFDApprovedRelease;
            }
            set
            {
                _distributionOnlyDownloadFDApprovedRelease = value;
                _SwitchStation.DistributionOnlyDownloadFDApprovedRelease = value;
                ui_utillity.logIt(string.Format("set DistributionOnlyDownloadFDApprovedRelease to {0}", _distributionOnlyDownloadFDApprovedRelease));
                try
                {
                    IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                    ini.WriteValue("config", "DistributionOnlyDownloadFDApprovedRelease", _distributionOnlyDownloadFDApprovedRelease.ToString());
                }
                catch (Exception ea)
                {
                    ui_utillity.logIt("RecordManagerConfig exception " + ea.ToString());
                }
                NotifyPropertyChanged("DistributionOnlyDownloadFDApprovedRelease");
            }
        }

        bool _isChangingSetting = false;
        public bool IsChangingSetting
        {
            get
            {
                return _isChangingSetting;
            }
            set
            {
                _isChangingSetting = value;
                NotifyPropertyChanged("IsChangingSetting");
            }
        }

        bool _saveDMGToDefaultFolder = true;
        /// <summary>
        /// Mirrored into the Manage Local Files model. showManageLocalFiles hides that dialog's
        /// Cancel button when this is false and LocalIpswPath does not exist.
        /// </summary>
        public bool SaveDMGToDefaultFolder
        {
            get
            {
                return _saveDMGToDefaultFolder;
            }
            set
            {
                _saveDMGToDefaultFolder = value;
                _manageLocalFiles.SaveDMGToDefaultFolder = value;
                ui_utillity.logIt(string.Format("set SaveDMGToDefaultFolder to {0}", _saveDMGToDefaultFolder));
                try
                {
                    IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                    ini.WriteValue("config", "SaveDMGToDefaultFolder", _saveDMGToDefaultFolder.ToString());
                }
                catch (Exception ea)
                {
                    ui_utillity.logIt("SaveDMGToDefaultFolder exception " + ea.ToString());
                }
                NotifyPropertyChanged("SaveDMGToDefaultFolder");
            }
        }


        string _localIpswPath;
        /// <summary>
        /// A null path throws on the ToString below, and that is only logged, so nothing is written
        /// to ipsw.ini in that case.
        /// </summary>
        public string LocalIpswPath
        {
            get
            {
                return _localIpswPath;
            }
            set
            {
                _localIpswPath = value;
                _manageLocalFiles.LocalIpswPath = value;
                ui_utillity.logIt("set LocalIpswPath to " + _localIpswPath);
                try
                {
                    IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                    ini.WriteValue("config", "LocalIpswPath", _localIpswPath.ToString());
                }
                catch (Exception ea)
                {
                    ui_utillity.logIt("LocalIpswPath exception " + ea.ToString());
                }
                NotifyPropertyChanged("LocalIpswPath");
            }
        }

        ObservableCollection<string> _versionsOnPC = new ObservableCollection<string>();
        /// <summary>
        /// Menu lines describing each version found in DmgPath. prepareVersionInfoOnPC clears and
        /// refills this collection in place.
        /// </summary>
        public ObservableCollection<string> VersionsOnPC { get => _versionsOnPC; set
            {
                _versionsOnPC = value;
                NotifyPropertyChanged("VersionsOnPC");
            } }

        /// <summary>
        /// These maps are keyed by model identifier and filled by LoadiOSModel from IOSFile.ini
        /// sections (iosmodel, ipsw, ipswurl, latestiOSVersion, v2_iOSVersion, dmg, last_ipsw,
        /// last_dmg). Empty values are never stored.
        /// </summary>
        public Dictionary<string, string> _diciOSModelName = new Dictionary<string, string>();        
        public Dictionary<string, string> _dicDmg = new Dictionary<string, string>();
        /// <summary>
        /// The extra maps hold keys that contain "extra". LoadListViewItem splits a key on "_extra"
        /// and matches the part before it to the model, so "X_extra_2" belongs to model "X".
        /// </summary>
        public Dictionary<string, string> _dicDmgExtra = new Dictionary<string, string>();
        public Dictionary<string, string> _dicLastIpsw = new Dictionary<string, string>();
        public Dictionary<string, string> _dicLastDmg = new Dictionary<string, string>();
        public Dictionary<string, string> _dicLastDmgExtra = new Dictionary<string, string>();
        public Dictionary<string, string> _dicIpsw = new Dictionary<string, string>();
        public Dictionary<string, string> _dicIpswUrl = new Dictionary<string, string>();
        public Dictionary<string, string> _dicLatestiOSVersion = new Dictionary<string, string>();
        public Dictionary<string, string> _dicv2_iOSVersion = new Dictionary<string, string>();

        /// <summary>
        /// Filled by CheckNewModels from each model's ios_download.ini section.
        /// prepareVersionInfoOnPC matches ipsw file names against it first.
        /// </summary>
        public Dictionary<string, iOSDownloadIniObject> _diciOSDownloadIni = new Dictionary<string, iOSDownloadIniObject>();

        /// <summary>
        /// Mirrors of the ipsw.ini [ipsw], [dmg] and [dmg2] sections, which record what was
        /// actually downloaded per model. prepareVersionInfoOnPC uses them as its last lookup for
        /// dmg names.
        /// </summary>
        public Dictionary<string, string> _dicIpswIni_ipsw = new Dictionary<string, string>();
        public Dictionary<string, string> _dicIpswIni_dmg = new Dictionary<string, string>();
        public Dictionary<string, string> _dicIpswIni_dmg2 = new Dictionary<string, string>();

        /// <summary>
        /// A holder for one ios_download.ini section. Keys missing from the section become empty
        /// strings.
        /// </summary>
        public class iOSDownloadIniObject
        {
            public string ipsw;
            public string url;
            public string size;
            public string version;
            public iOSDownloadIniObject()
            {

            }
        }
        
        /// <summary>
        /// Rows queued in this Save whose task has not started yet. doDownload removes a row when
        /// it begins, and the remaining-time estimate sums what is left here.
        /// </summary>
        List<VM_ipswItem> List_RemainFiles = new List<VM_ipswItem>();
        // for index queue
        public Dictionary<int, List<VM_ipswItem>> PriorityQueue;
        /// <summary>
        /// Every row queued by the current Save. PriorityQueue holds the same rows split into
        /// buckets 0–n by priority. completeAnItem removes a row from here, and AllDownloadComplete
        /// runs when this list becomes empty.
        /// </summary>
        public List<VM_ipswItem> TotalDownloadQueue;
        System.Windows.Window _owner = null;
        /// <summary>
        /// Alert fields are non-null only while their window is open, which keeps a timer tick or a
        /// second event from opening another copy.
        /// </summary>
        IosSoftwareManager.view.NoSpaceForDownloadAlert _noSpaceForDownloadAlert = null;
        NoSpaceForDownloadAlert2 _noSpaceForDownloadAlert2 = null;
        CleanupPendingAlert _cleanupPendingAlert = null;
        DownloadDestinationAlert _downloadDestinationAlert = null;
        /// <summary>
        /// Both start at construction time, so the 8-hour throttles count from startup. After a
        /// start at 09:00, an automatic Save at 12:00 shows no space alert, because only 3 hours
        /// have passed.
        /// </summary>
        private DateTime lastTimeShowDownloadAlert2 = DateTime.Now;
        private DateTime lastTimeShowCleanupPendingAlert = DateTime.Now;
        /// <summary>
        /// The order of steps matters. Init must set the ini paths before any setter writes, and
        /// _BatchCopier must exist before setters that touch it, such as IpswList and
        /// TotalDownloadPercentage, run during startup.
        /// </summary>
        public VM_Main(System.Windows.Window owner)
        {
            AssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ui_utillity.logIt("Version:"+ AssemblyVersion);
            _owner = owner;
            _service = new IosSoftwareManager.utillity.WindowService(_owner);

            // Init fills the ini paths that the setters below write to.
            Init();
            _BatchCopier = new VM_BatchCopier(IpswList);

            
            _service.setBindingReportWindow(_downloadReport);            
            _service.CollapsedEvent_donwloadReport += CloseGrayBackground;
            _downloadReport.delegateContinue += _downloadReport_delegateContinue;

            try
            {
                // The try covers only scheduling the task. Errors inside the server loop are
                // handled in startHttpServer itself.
                Task.Run(()=> { startHttpServer(); });
            }
            catch (Exception ea)
            {
                ui_utillity.logIt(string.Format("VM_Main:{0}", ea));
            }
        }

        HttpListener _listener = new HttpListener();
        /// <summary>
        /// Blocks a pool thread on GetContext forever. GET /getIPSWStatus returns
        /// {"status":"downloading"}-style JSON built from MainDownloadStatus, and every other
        /// request gets a 404 with a JSON error body.
        /// </summary>
        void startHttpServer()
        {
            string url = "http://localhost:14300/";
            _listener.Prefixes.Add(url);
            try
            {
                _listener.Start();
                ui_utillity.logIt("startHttpServer HTTP server started on 14300. Waiting for requests...");

                // The loop leaves only through an HttpListenerException, for example when Start
                // cannot bind the prefix, and the finally block then stops the listener.
                while (true)
                {
                    HttpListenerContext context = _listener.GetContext();

                    HttpListenerRequest request = context.Request;
                    HttpListenerResponse response = context.Response;

                    if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/getIPSWStatus")
                    {
                        // MainDownloadStatus is read here on the listener thread, while the UI
                        // timers write it on the UI thread.
                        var jsonObject = new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty("status", MainDownloadStatus.ToString()));
                        string response_str = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObject, Newtonsoft.Json.Formatting.None);

                        byte[] buffer = Encoding.UTF8.GetBytes(response_str);

                        response.ContentType = "application/json";
                        response.ContentEncoding = Encoding.UTF8;
                        response.ContentLength64 = buffer.Length;

                        response.OutputStream.Write(buffer, 0, buffer.Length);
                        ui_utillity.logIt("Responded to /getStatus with: " + response_str);
                    }
                    else
                    {
                        response.StatusCode = (int)HttpStatusCode.NotFound;
                        byte[] buffer = Encoding.UTF8.GetBytes(@"{""error"":""Not Found""}");
                        response.OutputStream.Write(buffer, 0, buffer.Length);
                    }

                    // Close sends the response and frees the connection. Without it the client
                    // would keep waiting.
                    response.Close();
                }
            }
            catch (HttpListenerException ex)
            {
                ui_utillity.logIt("HTTP Listener exception: " + ex.Message);
            }
            finally
            {
                _listener.Stop();
            }
        }

        /// <summary>
        /// Sets the ini paths relative to the running executable, so the files move with the
        /// install folder. The APSTHOME config only produces a log line here.
        /// </summary>
        private void Init()
        {
            try
            {
                // MainModule.FileName gives the full path of the running executable, and its
                // folder is the base for all four ini files.
                _homePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                _iosOrderIni = Path.Combine(_homePath, "ios_order.ini");
                _iosFileIni = Path.Combine(_homePath, "IOSFile.ini");
                _ipswIni = Path.Combine(_homePath, "ipsw.ini");
                _iosDownloadIni = Path.Combine(_homePath, "ios_download.ini");

                string apsthome = Environment.GetEnvironmentVariable("APSTHOME");
                if (!string.IsNullOrEmpty(apsthome))
                {
                    string configPath = Path.Combine(apsthome, "config.ini");
                    if (File.Exists(configPath))
                    {
                        IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(configPath);
                        string _showbackup = ini.GetString("ipswDownloader", "showbackup", "false");
                        if (string.Compare(_showbackup, "true", true) != 0)
                        {
                            ui_utillity.logIt(string.Format("can't show backup checkbox, because showbackup is {0}", _showbackup));
                        }
                    }
                }
            }
            catch (Exception ea)
            {
                ui_utillity.logIt(string.Format("delete bigger log exception - {0}", ea.ToString()));
            }
        }

        /// <summary>
        /// Called from outside after construction. The disk space timer starts before the list
        /// loads so DiskSpace is known before any Save. If the update download returns false, a
        /// 2-hour retry timer starts.
        /// </summary>
        public async Task InitializeFD()
        {
            try
            {
                ui_utillity.logIt("savePath: " + model.Pram.DmgPath.ToString());                            
                setDiskSpaceTimer();

                // prepareDownloadAsync can shut the application down when the server ini cannot be
                // synced.
                await prepareDownloadAsync();
                setFetchTimer();

                // The update event listener loops forever, so it gets its own pool thread instead
                // of being awaited.
                Task.Run(()=> { startCheckingUpdateEvent(); });

                if (!await Task.Run(() => { return new CheckUpdateHelper().downloadNewUpdate(); }))
                    setCheckUpdateTimer();
                
            }
            catch (Exception ea) { ui_utillity.logIt(string.Format("InitializeFD exception - {0}", ea.ToString()));}
            // Set in every case, including after an exception, so the missing-folder prompt is
            // allowed from now on.
            _initFinish = true;
        }

        /// <summary>
        /// Waits on a named, machine-wide auto-reset event that any process opening the same name
        /// can set. The 1-second timeout only keeps the loop waking up, and the method never
        /// returns.
        /// </summary>
        void startCheckingUpdateEvent()
        {
            ui_utillity.logIt("startCheckingUpdateEvent: ++");
            EventWaitHandle newUpdateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\FD_IPSW_DOWNLOADER_NEW_UPDATE");
            while (true)
            {
                // 等待事件被觸發
                if (newUpdateEvent.WaitOne(1000))
                {
                    // showNewUpdateAlert creates windows, so it has to run on the UI thread.
                    // Invoke marshals the call there and blocks this thread until it finishes.
                    Application.Current.Dispatcher.Invoke(new System.Action(() => { showNewUpdateAlert(); }));  // make sure adopt the main thread
                }
            }
        }

        /// <summary>
        /// The timer is stopped while the prompt is open. If the user accepts, every download is
        /// cancelled off the UI thread before the update starts and the app shuts down. If the user
        /// declines, the 2-hour timer resumes.
        /// </summary>
        async void showNewUpdateAlert()
        {
            stopCheckUpdateTimer();
            ui_utillity.ShowMainWindowToForground();
            IsShowMask = true;
            if (_service.showNewUpdateAlert(System.Windows.Application.Current.Properties["newUpdateVersion"].ToString()))
            {
                IsShowBlocker = true;
                // doCancelAll is awaited before the update starts, so the tasks have been asked to
                // stop before the files may be replaced.
                await Task.Run(() => { doCancelAll(); }); 
                new CheckUpdateHelper().doUpdate();
                Application.Current.Shutdown();
            }
            IsShowMask = false;
            setCheckUpdateTimer();
        }
        DispatcherTimer _checkUpdateTimer;
        void setCheckUpdateTimer()
        {
            if (_checkUpdateTimer == null)
            {
                _checkUpdateTimer = new DispatcherTimer();
                // Every 2 hours the tick downloads an update in the background and discards the
                // result. The named event is the path that shows the prompt.
                _checkUpdateTimer.Interval = TimeSpan.FromHours(2);
                _checkUpdateTimer.Tick += _checkUpdateTimer_Tick;
            }
            _checkUpdateTimer.Start();
        }        
        void stopCheckUpdateTimer()
        {
            if (_checkUpdateTimer != null)
                _checkUpdateTimer.Stop();
        }
        private void _checkUpdateTimer_Tick(object sender, EventArgs e)
        {
            Task.Run(() => { return new CheckUpdateHelper().downloadNewUpdate(); });
        }

        /// <summary>
        /// The report window's continue action hides the report and runs a normal Save again.
        /// </summary>
        private void _downloadReport_delegateContinue()
        {
            _service.CollapseReportWindow();
            button_Save();
        }

        /// <summary>
        /// Raised when the report window collapses, to lift the grey overlay that
        /// button_downloadReport set.
        /// </summary>
        private void CloseGrayBackground(Visibility visibility)
        {
            IsShowMask = false;
        }

        DispatcherTimer _fetchIPSWTimer;
        void setFetchTimer()
        {
            if (_fetchIPSWTimer == null)
            {
                _fetchIPSWTimer = new DispatcherTimer();
                // A fetch every 10 minutes. Each tick checks the allowed time window before doing
                // anything.
                _fetchIPSWTimer.Interval = TimeSpan.FromMinutes(10);
                _fetchIPSWTimer.Tick += _fetchIPSWTimer_Tick;
            }
            _fetchIPSWTimer.Start();
        }

        private void _fetchIPSWTimer_Tick(object sender, EventArgs e)
        {
            if (canDoUpdateNow())
            {
                FetchIPSW();
            }
        }

        /// <summary>
        /// True when downloads may run now: always if DownloadAnytime is on, otherwise only when
        /// isTimeBetween accepts the current time against the From and To texts. An open settings
        /// dialog blocks it in both cases, and a parse error gives false.
        /// </summary>
        bool canDoUpdateNow()
        {
            //Start to download if it in download time range
            bool isTimeCanDownLoad = false;
            try
            {
                // DateTime.Parse of "21:00" gives today's date at 21:00. How a window that crosses
                // midnight is treated is left to isTimeBetween.
                if (DownloadAnytime || ui_utillity.isTimeBetween(DateTime.Now, DateTime.Parse(DownloadTimeFrom), DateTime.Parse(DownloadTimeTo)))
                {
                    if (!IsChangingSetting)
                    {
                        isTimeCanDownLoad = true;
                    }

                }
            }
            catch (Exception ea)
            { }
            return isTimeCanDownLoad;
        }

        /// <summary>
        /// Every setting is reassigned from ipsw.ini through its setter, so each one is written
        /// back and its side effects run on every call, such as cleanup or an automatic Save.
        /// IsAutoUpdate is assigned before the time window, anytime and bandwidth values, so a Save
        /// it triggers uses the values those properties held before this call.
        /// </summary>
        void getManagerConfig()
        {
            SaveDMGToDefaultFolder = IosSoftwareManager.model.Pram.GetSaveDMGToDefaultFolder(_ipswIni);
            LocalIpswPath = IosSoftwareManager.model.Pram.GetLocalIpswPath(_ipswIni);
            IsKeepOnlyNewest = IosSoftwareManager.model.Pram.GetKeepOnlyNewest(_ipswIni);
            IsAutoRemove = IosSoftwareManager.model.Pram.GetAutoRemove(_ipswIni);
            IsAutoUpdate = IosSoftwareManager.model.Pram.GetAutoUpdate(_ipswIni);
            OnlyDownloadFDApprovedRelease = IosSoftwareManager.model.Pram.GetOnlyDownloadFDApprovedRelease(_ipswIni);
            DistributionOnlyDownloadFDApprovedRelease = IosSoftwareManager.model.Pram.GetDistributionOnlyDownloadFDApprovedRelease(_ipswIni);
            DownloadTimeFrom = IosSoftwareManager.model.Pram.GetDownloadTimeFrom(_ipswIni);
            DownloadTimeTo = IosSoftwareManager.model.Pram.GetDownloadTimeTo(_ipswIni);
            DownloadAnytime = IosSoftwareManager.model.Pram.GetDownloadAnytime(_ipswIni);
            MaxBandwidth = IosSoftwareManager.model.Pram.GetMaxBandwidth(_ipswIni);
            BandwidthNoRestrction = IosSoftwareManager.model.Pram.getBandwidthNoRestrction(_ipswIni);
        }

        /// <summary>
        /// async void because it is a timer handler. It is skipped entirely while downloading. The
        /// list is rebuilt only when the server ini sync returns 0, otherwise the old list stays.
        /// </summary>
        async void FetchIPSW()
        {
            ui_utillity.logIt("[FetchIPSW] ++");            
            if (!IsMainWinDownloading)
            {
                try
                {
                    IsShowBlocker = true;

                    // Sync File Server Donwload ini first
                    int _syncFileDownloadResult = await Task.Run(() => { return new IniFileHelper().syncFileDownloadIni(); });
                    // 0 is the success code of syncFileDownloadIni. Any other value leaves the
                    // dictionaries and the list as they were.
                    if (_syncFileDownloadResult == 0)
                    {
                        // sync 完，即執行讀取
                        await Task.Run(() => { LoadiOSModel(); });

                        // CheckNewModels rewrites ios_order.ini, and LoadListViewItem inside
                        // reloadUIList reads that file, so this order is required.
                        CheckNewModels();
                        reloadUIList();
                        // Reapplying the settings after the reload lets IsAutoUpdate start a Save
                        // against the fresh list.
                        getManagerConfig();
                        IsShowBlocker = false;
                    }
                    else
                    {
                        IsShowBlocker = false;
                        ui_utillity.logIt("[FetchIPSW] Get download list fail, run prepare command failure,\r\nPlease restart and try again.");
                    }
                }
                catch (Exception ea) {
                    IsShowBlocker = false;
                    ui_utillity.logIt(string.Format("[FetchIPSW] exception - {0},\r\nPlease restart and try again.", ea.ToString()));
                }
            }
            else
            {
                ui_utillity.logIt("[FetchIPSW] FetchIPSW fail,the main window is downloading");
            }
            ui_utillity.logIt("[FetchIPSW]--");
        }

        DispatcherTimer _DiskSpaceTimer;
        /// <summary>
        /// Reads once before the timer starts, so DiskSpace is valid immediately instead of after
        /// the first 3-second tick.
        /// </summary>
        void setDiskSpaceTimer()
        {
            getDiskSpace();
            if (_DiskSpaceTimer == null)
            {
                _DiskSpaceTimer = new DispatcherTimer();
                _DiskSpaceTimer.Interval = TimeSpan.FromSeconds(3);
                _DiskSpaceTimer.Tick += _DiskSpaceTimer_Tick;
            }
            _DiskSpaceTimer.Start();
        }
        private void _DiskSpaceTimer_Tick(object sender, EventArgs e)
        {
            getDiskSpace();
        }

        DispatcherTimer _autoCleanTimer;
        /// <summary>
        /// The timer fires every minute, but doTask_CleanOldFiles does nothing while downloading,
        /// importing, in settings or while LOT is running.
        /// </summary>
        void startAutoCleanTimer()
        {
            if (_autoCleanTimer == null)
            {
                _autoCleanTimer = new DispatcherTimer();
                _autoCleanTimer.Interval = TimeSpan.FromMinutes(1);
                _autoCleanTimer.Tick += _autoCleanTimer_Tick;
            }
            _autoCleanTimer.Start();
        }

        void stopAutoCleanTimer()
        {
            _autoCleanTimer?.Stop();
        }

        DispatcherTimer _checkSourceTimer;
        /// <summary>
        /// Every second the tick re-derives row states and colours from the file system through
        /// updateView.
        /// </summary>
        void setCheckSourceTimer()
        {
            if (_checkSourceTimer == null)
            {
                _checkSourceTimer = new DispatcherTimer();
                _checkSourceTimer.Interval = TimeSpan.FromSeconds(1);
                _checkSourceTimer.Tick += _SourceTimer_Tick;
            }
            _checkSourceTimer.Start();
        }

        private void _SourceTimer_Tick(object sender, EventArgs e)
        {
            updateView();
        }

        /// <summary>
        /// While nothing downloads, each row's state is rebuilt from DmgPath, and on a distribution
        /// station its colour from the source folder. The selected size is refreshed even during
        /// downloads. Any exception ends this pass silently and the next tick tries again.
        /// </summary>
        void updateView()
        {
            try
            {
                // FileExistForStatus overwrites States_check, so running it during a download
                // would turn downloading rows into Closed ones.
                if (!IsMainWinDownloading)
                {
                    // 20230505 : 檢查畫面
                    foreach (VM_ipswItem item in IpswList)
                    {                        
                        FileExistForStatus(item);
                        if (!DownloadStation)
                        {
                            checkSource(item);
                        }                        
                    }
                }
                updateTotalSelectedFileSize(IpswList);
            }
            catch { }
        }

        DispatcherTimer _updateProgressTimer;
        /// <summary>
        /// Every 3 seconds the tick recomputes totals, the overall status and the report counts.
        /// </summary>
        void setUpdateProgressTimer()
        {
            if (_updateProgressTimer == null)
            {
                _updateProgressTimer = new DispatcherTimer();
                _updateProgressTimer.Interval = TimeSpan.FromSeconds(3);
                _updateProgressTimer.Tick += _updateProgressTimer_Tick;
            }
            _updateProgressTimer.Start();
        }

        private void _updateProgressTimer_Tick(object sender, EventArgs e)
        {
            updateDownloadStatus();
        }

        /// <summary>
        /// Progress runs first, so the status and report are computed from the same tick's values.
        /// </summary>
        void updateDownloadStatus()
        {
            updateTotalDownloadProgress(IpswList);
            updateTotalDownloadStatus(IpswList);
            updateDownloadReport(IpswList);
        }

        /// <summary>
        /// Cleanup runs only when the conditions inside doTask_CleanOldFiles hold.
        /// </summary>
        private void _autoCleanTimer_Tick(object sender, EventArgs e)
        {
            doTask_CleanOldFiles();
        }

        DispatcherTimer _remindDownloadAlert2Timer;

        /// <summary>
        /// Every 8 hours the no-space alert is repeated while a download is still short of space
        /// and LOT is running.
        /// </summary>
        void startRemindDownloadAlert2Timer()
        {
            if (_remindDownloadAlert2Timer == null)
            {
                _remindDownloadAlert2Timer = new DispatcherTimer();
                _remindDownloadAlert2Timer.Interval = TimeSpan.FromHours(8);
                _remindDownloadAlert2Timer.Tick += _remindDownloadAlert2Timer_Tick;
            }
            _remindDownloadAlert2Timer.Start();
        }

        private void _remindDownloadAlert2Timer_Tick(object sender, EventArgs e)
        {
            // The reminder reappears only while all three conditions still hold. Otherwise the
            // tick does nothing and the timer keeps running.
            if (IsMainWinDownloading && !IsSpaceAvaliable() && ui_utillity.isLOTRunning())
            {
                showNoSpaceForDownloadAlert2();
            }
        }

        /// <summary>
        /// The field is set back to null, not just stopped. The on-hold handler in doDownload
        /// treats null as "no reminder active" and then shows the alert again.
        /// </summary>
        void stopRemindDownloadAlert2Timer()
        {
            _remindDownloadAlert2Timer?.Stop();
            _remindDownloadAlert2Timer = null;
        }

        DispatcherTimer _remindCleanupPendingTimer;
        /// <summary>
        /// Every 8 hours the cleanup-pending alert is repeated while LOT is running. Stopping it
        /// also nulls the field.
        /// </summary>
        void startRemindCleanupPendingTimer()
        {
            if (_remindCleanupPendingTimer == null)
            {
                _remindCleanupPendingTimer = new DispatcherTimer();
                _remindCleanupPendingTimer.Interval = TimeSpan.FromHours(8);
                _remindCleanupPendingTimer.Tick += _remindCleanupPendingTimer_Tick;
            }
            _remindCleanupPendingTimer.Start();
        }

        private void _remindCleanupPendingTimer_Tick(object sender, EventArgs e)
        {
            if (ui_utillity.isLOTRunning())
            {
                showCleanupPendingAlert();
            }
        }

        /// <summary>
        /// Also called when auto remove is turned off or when a cleanup actually runs.
        /// </summary>
        void stoptRemindCleanupPendingTimer()
        {
            _remindCleanupPendingTimer?.Stop();
            _remindCleanupPendingTimer = null;
        }

        /// <summary>
        /// Blue means the ipsw and every dmg of the row exist in the source folder, and red means
        /// at least one is missing. For example, a row with a.ipsw and [b.dmg, c.dmg] is blue only
        /// if all three files are there. An empty DmgName list checks only the ipsw.
        /// </summary>
        void checkSource(VM_ipswItem item)
        {
            if (DownloadStation)
            {
                item.CheckBox_Color = checkBox_Color.Blue;
                return;
            }

            string path = string.Empty;
            // During an import the import dialog's folder is the source, otherwise the configured
            // distribution folder.
            if (_isDoingImportFile && !string.IsNullOrEmpty(_ImportFiles.PathDistribution))
            {
                path = _ImportFiles.PathDistribution;
            }
            else
            {
                path = _pathDistribution;
            }

            // A missing folder turns every row red. The first detection also cancels all downloads
            // and shows a message, and hasAlertSourceIssue keeps later checks quiet.
            if (!System.IO.Directory.Exists(path))
            {
                if (!hasAlertSourceIssue)
                {
                    hasAlertSourceIssue = true;
                    // Runs on the UI thread from the 1-second timer or from loading, and stops
                    // whatever is in flight because its source is gone.
                    button_Cancel();
                    System.Windows.MessageBox.Show("Please Select New Path for Distrubution");
                }
                item.CheckBox_Color = checkBox_Color.Red;
                return;
            }
            // The folder exists again, so the next outage will alert again.
            hasAlertSourceIssue = false;

            bool isAllFileExist = true;
            for (int i = 0; i < item.DmgName.Count; i++)
            {
                if (!File.Exists(Path.Combine(path, item.DmgName[i])))
                {
                    isAllFileExist = false; break;
                }
            }
            if (isAllFileExist && File.Exists(Path.Combine(path, item.IpswName)))
            {
                item.CheckBox_Color = checkBox_Color.Blue;
            }
            else
            {
                item.CheckBox_Color = checkBox_Color.Red;
            }
        }
        
        /// <summary>
        /// downloaded needs the ipsw and every dmg in DmgPath. Otherwise the row is outDate when
        /// the previous ipsw, or the complete previous dmg set, is present. Otherwise it is Closed.
        /// </summary>
        void FileExistForStatus(VM_ipswItem item)
        {
            // ipsw file exist
            bool isIpswExist = File.Exists(Path.Combine(model.Pram.DmgPath, item.IpswName));

            // Starts true, so a row with no dmg names depends only on its ipsw.
            bool isDmgExist = true;
            for (int i = 0; i < item.DmgName.Count; i++)
            {
                isDmgExist = File.Exists(Path.Combine(model.Pram.DmgPath, item.DmgName[i]));
                if (!isDmgExist)
                {
                    break;
                }

            }

            if (isIpswExist & isDmgExist)
            {
                item.States_check = model.states_check.downloaded;
                return;
            }

            // 20230324 : 判斷後版也在電腦裡，顯示過期
            //  20230403 : 增加判斷 lastIpsw 中是否有下載過內容
            if (checkOldipswfileExist(Pram.DmgPath, item.lastIpsw) ||
                checkOldDmgfileExist(Pram.DmgPath, item.lastDmg))
            {
                item.States_check = model.states_check.outDate;
                return;
            }

            // Closed is the state doSaveAll picks up for download, along with outDate.
            item.States_check = model.states_check.Closed;
        }

        /// <summary>
        /// A missing DmgPath sets both values to 0 and may prompt for a new folder. A failed query
        /// also gives 0 but only logs.
        /// </summary>
        void getDiskSpace()
        {
            if (System.IO.Directory.Exists(Pram.DmgPath))
            {
                try
                {
                    DiskSpace = (ulong)DriveInfoHelper.GetDiskFreeSpace(Pram.DmgPath);
                    DiskSpacePecentage = DriveInfoHelper.getDiskFreeSpacePercentage(Pram.DmgPath);
                }catch(Exception ea)
                {
                    DiskSpace = 0;
                    DiskSpacePecentage = 0;
                    ui_utillity.logIt(ea.ToString());
                }
                
            }
            else
            {
                DiskSpace = 0;
                DiskSpacePecentage = 0;
                showDMGPathNotAvailableAlert();
            }
        }

        void showDMGPathNotAvailableAlert()
        {
            // Asks only when startup is done, nothing is downloading or importing, Manage Local
            // Files is not open, and no such dialog is already open. Confirming quits the app.
            if (_initFinish & !_isMainWinDownloading && !IsDoingImportFile && !IsChangingSetting && _downloadDestinationAlert == null)
            {
                // The field stays set while ShowDialog runs. The 3-second disk timer keeps ticking
                // during the modal dialog, and the field stops those ticks from opening a second
                // dialog.
                _downloadDestinationAlert = new DownloadDestinationAlert(Pram.DmgPath);
                if (_downloadDestinationAlert.ShowDialog().Value)
                {
                    Application.Current.Shutdown();
                }
                _downloadDestinationAlert = null;
            }
        }

        /// <summary>
        /// Builds the filter panel from the distinct versions, sorted ascending, and the model
        /// groups in list order. It also raises LastestIpswVersion to the newest row version. A row
        /// with a null Version throws, and the old panel is kept.
        /// </summary>
        void setPrefrenceFilter()
        {
            try
            {
                List<Version> list_enumVersion = new List<Version>();
                List<string> list_enumModel = new List<string>();
                foreach (var item in IpswList)
                {
                    // LastestIpswVersion starts null and Version.CompareTo(null) is positive, so
                    // the first row always sets it.
                    if (item.Version.CompareTo(LastestIpswVersion) > 0)
                    {
                        LastestIpswVersion = item.Version;
                    }
                    if (!list_enumVersion.Contains(item.Version))
                    {
                        list_enumVersion.Add(item.Version);
                        ui_utillity.logIt("[setPrefrenceFilter] list_enumVersion add " + item.Version.ToString());
                    }
                    if (!list_enumModel.Contains(item.ModelGroup.ToString()))
                    {
                        list_enumModel.Add(item.ModelGroup.ToString());
                        ui_utillity.logIt("[setPrefrenceFilter] list_enumModel add " + item.ModelGroup.ToString());
                    }
                }
                list_enumVersion.Sort();

                // A new panel replaces the old one, so earlier filter choices are rebuilt by
                // VM_PrefrenceGroup, not kept here.
                Vm_PrefrencePanelGroup = new VM_PrefrenceGroup(list_enumVersion, list_enumModel);
            }
            catch (System.Exception ea)
            {
                ui_utillity.logIt("[setPrefrenceFilter] ex:" + ea.ToString());
            }
        }

        /// <summary>
        /// Called when the queue empties. It clears the download and import flags, adds missing
        /// source items to the report and opens the report window. With auto remove on and LOT
        /// running it shows the cleanup-pending alert, at most once per 8 hours, and starts its
        /// reminder.
        /// </summary>
        void AllDownloadComplete()
        {
            ui_utillity.logIt("[AllDownloadComplete]");
            _isSelectionChange = false;
            IsMainWinDownloading = false;
            IsDoingImportFile = false;
            // Rows with missing source files are added only now, so the report lists them once the
            // run is over.
            foreach(var missItem in ListTempForMissingFiles)
            {
                _downloadReport.IpswMissingItems.Add(missItem);
            }
            // button_downloadReport refreshes status and counts before showing, so the report
            // reflects the final states.
            button_downloadReport();

            // 20230219 : 當選取的下載項目已在電腦內時，第2次按下Save，不進行清除動作
            if (!IsMainWinDownloading)
            { 
                DownloadingItems.Clear();
            }

            if (IsAutoRemove)
            {
                // 20230131 ，相隔太短時間不跳出 Alert
                bool isShouldShowAlert = true;
                try
                {
                    // For example, if the last alert was at 09:00, a completion at 15:00 (6 hours)
                    // shows nothing and one at 17:30 does.
                    if (DateTime.Now.Subtract(lastTimeShowCleanupPendingAlert).TotalHours < 8) { isShouldShowAlert = false; }
                }
                catch (Exception) { }
                if (isShouldShowAlert && ui_utillity.isLOTRunning())
                {
                    lastTimeShowCleanupPendingAlert = DateTime.Now;
                    showCleanupPendingAlert();
                    startRemindCleanupPendingTimer();
                }
            }
        }

        /// <summary>
        /// Called after each finished or failed item. An empty TotalDownloadQueue ends the run,
        /// otherwise the downloading flag is set again because other items are still queued.
        /// </summary>
        void reCheckFileExist() {
            ui_utillity.logIt(string.Format("[reCheckFileExist] Count:{0}", TotalDownloadQueue.Count()));
            if (TotalDownloadQueue.Count() == 0) {
                AllDownloadComplete();
            }
            else
            {
                IsMainWinDownloading = true;
            }
        }

        /// <summary>
        /// Rebuilds IpswList from ios_order.ini, whose [downloadorder] keys are positions and whose
        /// values are model identifiers. Each row gets names, URL, size and version from one of two
        /// sources, then its dmg lists, on-disk state, saved checkbox and priority. Nothing changes
        /// when the order file does not exist.
        /// </summary>
        void LoadListViewItem()
        {
            // read from ini and run in 1st time
            try
            {
                if (File.Exists(_iosOrderIni))
                {
                    // The list is cleared in place before the rows are rebuilt. Rows from the
                    // previous load are dropped.
                    IpswList.Clear();

                    IosSoftwareManager.model.IniFile downloadIni = new IosSoftwareManager.model.IniFile(_iosDownloadIni);
                    IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                    IosSoftwareManager.model.IniFile orderIni = new IosSoftwareManager.model.IniFile(_iosOrderIni);

                    // CheckNewModels writes these keys as 1, 2, 3… in sorted model order, so they
                    // become each row's Order.
                    string[] keyArry = orderIni.GetKeyNames("downloadorder");
                    // new Version() is 0.0. These two values only grow as rows with larger parsed
                    // versions are read.
                    Version newestAppleVersion = new Version();
                    Version newestFdVersion = new Version();
                    foreach (string key in keyArry)
                    {
                        VM_ipswItem valueElement = new VM_ipswItem();
                        valueElement.Main_VM = this;
                        try
                        {
                            // A key that is not a number leaves Order at its default and the row
                            // is still added.
                            valueElement.Order = short.Parse(key);
                        }
                        catch (Exception) { }
                        string valueKey = orderIni.GetString("downloadorder", key, string.Empty);
                        valueElement.identifier = valueKey;
                        // Models without a name in [iosmodel] get an empty ModelGroup.
                        valueElement.ModelGroup = _diciOSModelName.ContainsKey(valueKey) ? _diciOSModelName[valueKey] : string.Empty;

                        // ParseVersion returns null for bad text. Version.CompareTo(null) is
                        // positive, so newestAppleVersion and newestFdVersion keep their values.
                        Version appleVersion = ParseVersion(downloadIni.GetString(valueKey, "version", string.Empty));
                        Version fdVersion = ParseVersion(_dicLatestiOSVersion.ContainsKey(valueKey) ? _dicLatestiOSVersion[valueKey] : string.Empty);

                        try
                        {
                            if (newestAppleVersion.CompareTo(appleVersion) < 0)
                            {
                                newestAppleVersion = appleVersion;
                            }
                        }
                        catch (Exception) { }

                        try
                        {
                            if (newestFdVersion.CompareTo(fdVersion) < 0)
                            {
                                newestFdVersion = fdVersion;
                            }
                        }
                        catch (Exception) { }

                        // The ios_download.ini values are used when the current station's
                        // approved-only flag is off: a cloud station with
                        // OnlyDownloadFDApprovedRelease false, or a distribution station with
                        // DistributionOnlyDownloadFDApprovedRelease false. Every other case uses
                        // the IOSFile.ini maps.
                        if (((!OnlyDownloadFDApprovedRelease) && DownloadStation)|| (!DistributionOnlyDownloadFDApprovedRelease && !DownloadStation))
                        {
                            valueElement.IpswName = downloadIni.GetString(valueKey, "ipsw", string.Empty);
                            valueElement.IpswUrl = downloadIni.GetString(valueKey, "url", string.Empty);
                            valueElement.Version = appleVersion;
                            try
                            {
                                valueElement.Size = Convert.ToDouble(downloadIni.GetString(valueKey, "size", "0"));
                            }
                            catch (Exception) { valueElement.Size = 0; }
                        }
                        else
                        {   
                            // Approved source. A model missing from these maps gets empty name and
                            // URL, and size 0 further down.
                            valueElement.IpswName = _dicIpsw.ContainsKey(valueKey) ? _dicIpsw[valueKey] : string.Empty;
                            valueElement.IpswUrl = _dicIpswUrl.ContainsKey(valueKey) ? _dicIpswUrl[valueKey] : string.Empty;
                            valueElement.Version = fdVersion;
                            if (!string.IsNullOrEmpty(valueElement.IpswName))
                            {
                                // When the approved ipsw is the same file as the ios_download.ini
                                // one, ignoring case, its size is reused. Otherwise it is looked
                                // up in the [size] cache of ipsw.ini, keyed by ipsw file name.
                                if (string.Compare(valueElement.IpswName, downloadIni.GetString(valueKey, "ipsw", string.Empty), true) == 0)
                                {
                                    try
                                    {
                                        valueElement.Size = Convert.ToDouble(downloadIni.GetString(valueKey, "size", "0"));
                                    }
                                    catch (Exception) { valueElement.Size = 0; }
                                }
                                else
                                {
                                    string fileSizeStr = ini.GetString("size", valueElement.IpswName, string.Empty);
                                    if (!string.IsNullOrEmpty(fileSizeStr))
                                    {
                                        try { valueElement.Size = Convert.ToDouble(fileSizeStr); } catch (Exception) { valueElement.Size = 0; }                                        
                                    }
                                    
                                    // On a cache miss with a known URL, the size is requested over
                                    // the network during loading, and only a positive answer is
                                    // cached in ipsw.ini for later loads.
                                    if (0 == valueElement.Size && !string.IsNullOrEmpty(valueElement.IpswUrl))
                                    {
                                        long size = ui_utillity.GetFileSize(valueElement.IpswUrl);
                                        if (size > 0)
                                        {
                                            valueElement.Size = size;
                                            ini.WriteValue("size", valueElement.IpswName, size.ToString());
                                        }
                                    }
                                }
                            }
                            else
                            {
                                valueElement.Size = 0;
                            }
                        }
                        
                        // DmgName is built from the main dmg first and then the extras, each added
                        // once. The extras come from keys whose part before "_extra" equals this
                        // identifier, ignoring case.
                        string dmgName = _dicDmg.ContainsKey(valueKey) ? _dicDmg[valueKey] : string.Empty;
                        if (!string.IsNullOrEmpty(dmgName))
                        {
                            valueElement.DmgName.Add(dmgName);
                        }
                        List<string> list_extraDmg = new List<string>();
                        foreach (var extraEntry in _dicDmgExtra)
                        {
                            // For example "X_extra_2" splits into "X" and "_2". A key without
                            // "_extra" gives one part and is skipped.
                            string[] keyParts = extraEntry.Key.Split(new string[] { "_extra" }, StringSplitOptions.None);
                            if (keyParts.Length > 1)
                            {
                                if (string.Compare(keyParts[0], valueKey, true) == 0)
                                {
                                    if (!(list_extraDmg.Contains(extraEntry.Value)))
                                    {
                                        list_extraDmg.Add(extraEntry.Value);
                                    }
                                }
                            }
                        }
                        if (list_extraDmg.Count > 0)
                        {
                            for (int i_dx = 0; i_dx < list_extraDmg.Count; i_dx++)
                            {
                                if (!valueElement.DmgName.Contains(list_extraDmg[i_dx]))
                                {
                                    valueElement.DmgName.Add(list_extraDmg[i_dx]);
                                }
                            }
                        }

                        // The previous version's files are built the same way from the last_ipsw
                        // and last_dmg maps. FileExistForStatus and getSourceState read them for
                        // the outDate state.
                        valueElement.lastIpsw = _dicLastIpsw.ContainsKey(valueKey) ? _dicLastIpsw[valueKey] : string.Empty;
                        string lastDmgName = _dicLastDmg.ContainsKey(valueKey) ? _dicLastDmg[valueKey] : string.Empty;
                        if (!string.IsNullOrEmpty(lastDmgName))
                        {
                            valueElement.lastDmg.Add(lastDmgName);
                        }
                        List<string> list_extraDmg2 = new List<string>();
                        foreach (var extraEntry in _dicLastDmgExtra)
                        {
                            string[] keyParts = extraEntry.Key.Split(new string[] { "_extra" }, StringSplitOptions.None);
                            if (keyParts.Length > 1)
                            {
                                if (string.Compare(keyParts[0], valueKey, true) == 0)
                                {
                                    if (!(list_extraDmg2.Contains(extraEntry.Value)))
                                    {
                                        list_extraDmg2.Add(extraEntry.Value);
                                    }
                                }
                            }
                        }
                        if (list_extraDmg2.Count > 0)
                        {
                            for (int i_dx = 0; i_dx < list_extraDmg2.Count; i_dx++)
                            {
                                if (!valueElement.lastDmg.Contains(list_extraDmg2[i_dx]))
                                {
                                    valueElement.lastDmg.Add(list_extraDmg2[i_dx]);
                                }
                            }
                        }
                        // The first entry comes from [dmg] and is added even when empty. Then
                        // [dmg2], [dmg3]… are read until the first empty one, so dmg=a, dmg2=b and
                        // no dmg3 gives ["a","b"].
                        valueElement.downloadedDmg.Add(ini.GetString("dmg", valueKey, string.Empty));
                        int dmgSectionIndex = 2;
                        while (true)
                        {
                            String downloadedDmgName = ini.GetString("dmg" + dmgSectionIndex.ToString(), valueKey, string.Empty);
                            if(string.IsNullOrEmpty(downloadedDmgName))
                            {
                                break;
                            }
                            valueElement.downloadedDmg.Add(downloadedDmgName);
                            dmgSectionIndex++;
                        }
                        valueElement.downloadedIpsw = ini.GetString("ipsw", valueKey, string.Empty);
                        
                        // Same test as FileExistForStatus, done inline here so the
                        // ios_download.ini status can be written in the same pass.
                        bool isIpswExist = File.Exists(Path.Combine(model.Pram.DmgPath, valueElement.IpswName));
                        bool isDmgExist = true;
                        for (int i = 0; i < valueElement.DmgName.Count; i++)
                        {
                            if (!File.Exists(Path.Combine(model.Pram.DmgPath, valueElement.DmgName[i])))
                            {
                                isDmgExist = false;
                                break;
                            }

                        }

                        // The numbers 30 and 0 are the values recorded in this model's
                        // ios_download.ini section for the two outcomes.
                        if (isIpswExist & isDmgExist)
                        {
                            valueElement.States_check = model.states_check.downloaded;
                            downloadIni.WriteValue(valueKey, "status", 30);
                        }
                        else
                        {
                            // The previous dmg set is checked only when the previous ipsw file is
                            // missing.
                            bool isOldIpswExist = true;

                            isOldIpswExist = checkOldipswfileExist(Pram.DmgPath, valueElement.lastIpsw);

                            if(!isOldIpswExist)
                            {
                                isOldIpswExist = checkOldDmgfileExist(Pram.DmgPath, valueElement.lastDmg);
                            }

                            // Unlike FileExistForStatus, outDate here also needs a non-empty
                            // last_ipsw name, so a row with only previous dmgs on disk becomes
                            // Closed.
                            if (!string.IsNullOrEmpty(valueElement.lastIpsw) & isOldIpswExist)
                            {
                                valueElement.States_check = model.states_check.outDate;
                            }
                            else
                            {
                                valueElement.States_check = model.states_check.Closed;
                            }
                            downloadIni.WriteValue(valueKey, "status", 0);
                        }

                        // "Yes" is compared ignoring case, and anything else unchecks.
                        // _lastCheckStaus is set to match, so the load itself does not count as a
                        // user change.
                        if (string.Compare(ini.GetString("checkbox", valueKey, ""), "Yes", true) == 0)
                        {
                            valueElement.IsCheck = true;
                            valueElement._lastCheckStaus = true;
                        }
                        else
                        {
                            valueElement.IsCheck = false;
                            valueElement._lastCheckStaus = false;
                        }
                        // Unknown or missing priority text leaves the row's default Priority.
                        // CheckNewModels writes "Normal" for new models.
                        string PriorityStr = ini.GetString("priority", valueKey, "");
                        if (string.Compare(PriorityStr, "Normal", true) == 0)
                        {
                            valueElement.Priority = (int)priority.Normal;
                        }
                        else if (string.Compare(PriorityStr, "High", true) == 0)
                        {
                            valueElement.Priority = (int)priority.High;
                        }
                        else if (string.Compare(PriorityStr, "Low", true) == 0)
                        {
                            valueElement.Priority = (int)priority.Low;
                        }
                        // Rows are added in file order here and sorted by Order after filtering.
                        IpswList.Add(valueElement);
                        valueElement.PropertyChanged += Item_PropertyChanged;
                        valueElement.selectionChange += listItemSelectionChange;
                        valueElement.statusChange += itemStatusChange;

                        try
                        {
                            ui_utillity.logIt(string.Format("[LoadListViewItem] IpswName:{0} DmgName:{1} Version:{2} OldVersion:{3} ModelGroup:{4} Category:{5} identifier:{6}"
                                                                , valueElement.IpswName.ToString()
                                                                , string.Join(",", valueElement.DmgName)
                                                                , valueElement.Version?.ToString()
                                                                , valueElement.lastIpsw.ToString()
                                                                , valueElement.ModelGroup.ToString()
                                                                , valueElement.Category.ToString()
                                                                , valueElement.identifier));
                        }
                        catch (Exception) { }
                        // Colour is set right after loading. On a cloud station checkSource just
                        // marks the row blue.
                        checkSource(valueElement);
                    }
                    // Rows with incomplete data are dropped first, and then variant rows whose
                    // names end in "(n)" are merged by RemoveRepeatModel.
                    RemoveInfoIncompleteModel();
                    RemoveRepeatModel();
                    IpswList = IpswList.OrderBy(o => o.Order).ToList();
                    // The start wizard lists are rebuilt from the sorted list, so each category's
                    // default choice is its lowest Order.
                    _StartWizard.clearItems();
                    foreach(VM_ipswItem item in IpswList)
                    {
                        SetStartWizrdDict(_StartWizard, item);
                    }
                    // 20230330 : 改變最新資訊，以抓滑鼠滑入時的訊息
                    LatestAppleVersion = newestAppleVersion.ToString();
                    // Both latest-version texts are maxima over every row read, including rows
                    // removed above. With no version parsed they stay "0.0".
                    LatestFDVersion = newestFdVersion.ToString();
                }
            }
            catch (Exception ea)
            {
                ui_utillity.logIt("[LoadListViewItem] exception " + ea.ToString());
            }
        }

        /// <summary>
        /// Only marks that the user changed a selection. button_Save reads this flag after starting
        /// downloads.
        /// </summary>
        private void listItemSelectionChange(VM_ipswItem ipswItem)
        {
            _isSelectionChange = true; // 註記有修改
        }

        /// <summary>
        /// Rows outside the three categories are ignored. The first row seen in each category
        /// becomes the wizard's preselected model.
        /// </summary>
        void SetStartWizrdDict(VM_StartWizard vm, VM_ipswItem item)
        {
            if(item.Category==model.category.iPhone)
            {
                VM_StartWizard.ItemModel tmpItemModel = new VM_StartWizard.ItemModel();
                tmpItemModel.identifier = item.identifier;
                tmpItemModel.GeneralModelName = item.ModelGroup;
                vm.IPhonesItems.Add(tmpItemModel);
                if (vm.SelecteIphone == null)
                    vm.SelecteIphone = tmpItemModel;
            }
            else if (item.Category == model.category.iPad)
            {
                VM_StartWizard.ItemModel tmpItemModel = new VM_StartWizard.ItemModel();
                tmpItemModel.identifier = item.identifier;
                tmpItemModel.GeneralModelName = item.ModelGroup;
                vm.IPadsItems.Add(tmpItemModel);
                if (vm.SelecteIpad == null)
                    vm.SelecteIpad = tmpItemModel;
            }
            else if (item.Category == model.category.iPod)
            {
                VM_StartWizard.ItemModel tmpItemModel = new VM_StartWizard.ItemModel();
                tmpItemModel.identifier = item.identifier;
                tmpItemModel.GeneralModelName = item.ModelGroup;
                vm.IPodsItems.Add(tmpItemModel);
                if (vm.SelecteIpod == null)
                    vm.SelecteIpod = tmpItemModel;
            }
        }

        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Counts checked rows and checked rows already downloaded. For example, 5 checked with 3
        /// downloaded gives 5 selected and 3 successful. MainDownloadStatus derives the failures
        /// from these counts.
        /// </summary>
        void updateDownloadReport(List<VM_ipswItem> ipswItems)
        {
            if (_downloadReport != null)
            {
                _downloadReport.SelectedFiles = 0;
                _downloadReport.SucessFiles = 0;

                foreach (VM_ipswItem item in ipswItems)
                {
                    if (item.IsCheck)
                    {
                        _downloadReport.SelectedFiles++;
                        if (item.States_check == states_check.downloaded)
                        {
                            _downloadReport.SucessFiles++;
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Adds up each distinct (ipsw name, size) pair among checked blue rows. A pair counts when
        /// some row with that name and size is not downloaded. For example, two checked models
        /// sharing one 5 GB ipsw add 5 GB, not 10.
        /// </summary>
        void updateTotalSelectedFileSize(List<VM_ipswItem> ipswItems)
        {
            TotalSelectedFileSize = 0;

            // Distinct 出想要處理的檔案
            List<Tuple<string, double>> distinctList = new List<Tuple<string, double>>();
            foreach (VM_ipswItem item in ipswItems)
            {
                if (item.IsCheck)
                {
                    foreach (VM_ipswItem item2 in ipswItems)
                    {
                        // The inner loop also meets the row itself, so a single checked, blue,
                        // not-downloaded row is counted through its own pass.
                        if (item.IpswName == item2.IpswName && item.Size == item2.Size)
                        {                           
                            if (item2.States_check != states_check.downloaded &&
                                item.CheckBox_Color == checkBox_Color.Blue)
                            {
                                Tuple<string, double> fileEntry = new Tuple<string, double>(item.IpswName, item.Size);
                                if (!distinctList.Contains(fileEntry))
                                {
                                    distinctList.Add(fileEntry);
                                }
                            }                            
                        }
                        
                    }
                }
            }
          
            // Sizes are bytes, so the total can be compared directly with DiskSpace.
            foreach (Tuple<string, double> fileEntry in distinctList)
            {
                TotalSelectedFileSize += fileEntry.Item2;
            }
            
        }        

        /// <summary>
        /// Recomputes the remaining-file count, the remaining-time seed, the overall percentage and
        /// the speed from the rows. Paused, empty or not yet started runs show speed 0 and
        /// remaining time 0, and the percentage keeps its last value.
        /// </summary>
        void updateTotalDownloadProgress(List<VM_ipswItem> ipswItems)
        {
            TotalRemainDownloadFiles = 0;
            double donwloadProgress = 0;

            int DownloadingItemCount = 0;
            if (DownloadingItems?.Count() > 0)
            {
                DownloadingItemCount = DownloadingItems.Count();
            }

            // 20230329 : 加入併發下載項目後，需調整計算方式
            double DownloadedSize = 0;
            long maxEstimatedTime = 0;
            if (ipswItems.Count > 0)
            {
                // The maximum is seeded with the first list row's estimate, whether or not that
                // row is downloading.
                maxEstimatedTime = (ipswItems?.FirstOrDefault())?.EstimatedTime ?? 0;
            }
            foreach (VM_ipswItem item in ipswItems)
            {
                if (item.IsCheck)
                {
                    if (item.States_check == states_check.downloading)
                    {
                        TotalRemainDownloadFiles++;
                        // Ties also update it. Each larger or equal estimate is pushed into
                        // CurrentDownloadItemRemainSecond, which rebuilds the total remaining
                        // time.
                        if (maxEstimatedTime <= item.EstimatedTime)
                        {
                            maxEstimatedTime = item.EstimatedTime;
                            CurrentDownloadItemRemainSecond = maxEstimatedTime;    
                        }
                    }

                    // Only checked rows from this Save add progress and size. Unchecked rows still
                    // count in the divisor below.
                    if (DownloadingItems != null && DownloadingItems.Contains(item) )
                    {
                        donwloadProgress += item.Progress;                        
                        DownloadedSize += item.Size;
                    }        

                }
            }
            if (DownloadingItemCount > 0 && !IsAllPauseDownload && _theOneDownloading != null)
            {
                // The percentage is the average Progress over the queued rows. For example, three
                // rows at 1.0, 0.5 and 0 give 0.5.
                TotalDownloadPercentage = (donwloadProgress / DownloadingItemCount);
                TotalDownloadSpeed = _theOneDownloading.DownloadSpeed;
            }
            else
            {
                TotalDownloadSpeed = 0;
                TotalDownloadRemainSecond_sec = 0;
            }
        }

        /// <summary>
        /// The status is chosen by precedence over checked rows: any downloading row, then nothing
        /// checked, then any Closed row, then any outDate row, then downloaded. When none of these
        /// applies, MainDownloadStatus keeps its value.
        /// </summary>
        void updateTotalDownloadStatus(List<VM_ipswItem> ipswItems)
        {
            bool hasComplete = false;
            bool hasDownloading = false;
            bool hasClosed = false;
            bool hasOutdate = false;
            bool selectNone = true;
            foreach (VM_ipswItem item in ipswItems)
            {
                if (item.IsCheck)
                {
                    selectNone = false;
                    if (item.States_check == states_check.downloaded)
                    {
                        hasComplete = true;
                    }
                    else
                    {
                        hasComplete = false;
                    }

                    if (item.States_check == states_check.downloading)
                    {
                        hasDownloading = true;
                    }

                    if (item.States_check == states_check.outDate)
                    {
                        hasOutdate = true;
                    }

                    if (item.States_check == states_check.Closed)
                    {
                        hasClosed = true;
                    }
                }
            }

            // Downloading wins, so the report and the HTTP status say downloading as long as any
            // checked row is still in flight.
            if (hasDownloading)
            {
                MainDownloadStatus = enum_MainDownloadStatus.downloading;
            }
            else if (selectNone)
            {
                MainDownloadStatus = enum_MainDownloadStatus.None;
            }
            else if (hasClosed)
            {
                MainDownloadStatus = enum_MainDownloadStatus.SigningWindowClose;
            }
            else if (hasOutdate)
            {
                MainDownloadStatus = enum_MainDownloadStatus.NewFilesAvailable;
            }
            else if (hasComplete)
            {
                MainDownloadStatus = enum_MainDownloadStatus.FilesAreCurrent;
            }
        }

        /// <summary>
        /// False for an empty folder, an empty name or any I/O exception, so rows without a
        /// previous version never look outDate from this check.
        /// </summary>
        bool checkOldipswfileExist(string dmgPath, string lastIpsw)
        {
            bool isOldIpswExist = false;
            if (!string.IsNullOrEmpty(dmgPath) && !string.IsNullOrEmpty(lastIpsw))
            {
                try
                {
                    isOldIpswExist = File.Exists(Path.Combine(dmgPath, lastIpsw));
                }
                catch (Exception ea) { isOldIpswExist = false; }
            }
            return isOldIpswExist;
        }

        /// <summary>
        /// Empty entries are skipped, and the first missing file stops the loop. For example ["",
        /// "a.dmg"] with a.dmg present gives true, and an empty list gives false.
        /// </summary>
        bool checkOldDmgfileExist(string dmgPath, List<string> lastDmg)
        {
            bool isOldDmgExist = false;
            try
            { 
                for (int i = 0; i < lastDmg.Count; i++)
                {
                    if (!string.IsNullOrEmpty(lastDmg[i]))
                    {
                        isOldDmgExist = File.Exists(Path.Combine(dmgPath, lastDmg[i]));
                        if (!isOldDmgExist)
                        {
                            break;
                        }
                    }
                }
            }catch (Exception ea) { isOldDmgExist = false; }
            return isOldDmgExist;
        }

        /// <summary>
        /// True only when the ipsw and every dmg exist in the given folder. A null path or name
        /// throws inside the try and gives false with a log line.
        /// </summary>
        bool checkFileExist(string dmgPath, VM_ipswItem item)
        {
            try
            {
                if (!File.Exists(Path.Combine(dmgPath, item.IpswName)))
                {
                    return false;
                }

                foreach (string dmg in item.DmgName)
                {
                    if (!File.Exists(Path.Combine(dmgPath, dmg)))
                    {
                        return false;
                    }
                }
                return true;
            }catch(Exception ea)
            {
                ui_utillity.logIt("checkFileExist" + ea.ToString());
                return false;
            }
        }

        /// <summary>
        /// Failure of the server ini sync, or any exception, shows a message and shuts the
        /// application down, so the rest of startup runs only with a synced ini. On success it
        /// loads the list, picks the station, may open the folder and wizard dialogs, and starts
        /// the timers.
        /// </summary>
        async Task prepareDownloadAsync()
        {
            try
            {
                ui_utillity.logIt("prepareDownload ++");                
                IsShowBlocker = true;
                // The sync runs on a pool thread so the blocker stays responsive, and its return
                // code 0 means success.
                int ret = await Task.Run(() => { return new IniFileHelper().syncFileDownloadIni(); });
                if (ret == 0)
                {
                    // Settings load before the model data because LoadListViewItem's choice of
                    // source depends on the station and approved-only flags.
                    getManagerConfig();

                    // 解壓及讀取 file ini
                    await Task.Run(() => { LoadiOSModel(); });                    

                    CheckNewModels();

                    IsShowBlocker = false;

                    // The path is assigned while DownloadStation still has its value from before,
                    // so on a first run the path setter does not recolour against it yet.
                    string station = IosSoftwareManager.model.Pram.GetStation(_ipswIni);
                    PathDistribution = IosSoftwareManager.model.Pram.GetDistributionPath(_ipswIni);
                    // "distribution" is honoured only with a stored path. Without one the station
                    // keeps its previous value, and no station at all opens the station dialog.
                    if (!string.IsNullOrEmpty(station))
                    {
                        if (station == "cloud")
                        {
                            DownloadStation = true;
                        }
                        else if (station == "distribution" && !string.IsNullOrEmpty(PathDistribution))
                        {
                            DownloadStation = false;
                        }
                    }
                    else
                    {
                        showDefaultConfig();
                    }

                    //显示到下载盘的设置
                    if (!System.IO.Directory.Exists(IosSoftwareManager.model.Pram.DmgPath))
                    {
                        // A missing download folder forces the Manage Local Files dialog before
                        // the list is built, because row states are read from that folder.
                        showManageLocalFiles();
                    }

                    // The list is built and the file states checked immediately, so the first
                    // screen does not wait for the 1-second source timer.
                    reloadUIList();
                    updateView();

                    setCheckSourceTimer();
                    setUpdateProgressTimer();

                    // The second pass runs with a loaded list, so a stored IsAutoUpdate true can
                    // now start a Save (the first pass had no rows).
                    getManagerConfig();

                    // The start wizard appears only once, and the flag written to ipsw.ini right
                    // after keeps it from reappearing.
                    if (IosSoftwareManager.model.Pram.GetEverShowStartWiard(_ipswIni) == false)
                    {
                        ui_utillity.logIt("showDownloadStart");
                        showStartWiard(_StartWizard);
                        IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                        ini.WriteValue("config", "GetEverShowStartWiard", "true");
                    }
                }
                else
                {
                    IsShowBlocker = false;
                    ui_utillity.logIt("Get download list fail, run prepare command failure,\r\nPlease restart and try again.");
                    System.Windows.MessageBox.Show(string.Format("Connect to server failed. Please check network then try again.\n\nError:{0}",ret));
                    // Shutdown ends the application after the message is dismissed, so no timers
                    // are ever started on this path.
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ea)
            {
                IsShowBlocker = false;
                ui_utillity.logIt(string.Format("prepareDownload exception - {0},\r\nPlease restart and try again.", ea.ToString()));
                System.Windows.MessageBox.Show("Connect to server failed. Please check network then try again.");
                Application.Current.Shutdown();
            }
            ui_utillity.logIt("prepareDownload--");

        }

        /// <summary>
        /// The list is loaded first, then the filter panel is built from its versions and groups,
        /// then the displayed list is filtered. FilterList runs on the calling thread here.
        /// </summary>
        void reloadUIList()
        {
            LoadListViewItem();
            setPrefrenceFilter();
            FilterList();
        }

        /// <summary>
        /// Returns null instead of throwing for any unparsable text. Version.Parse needs two to
        /// four numeric parts, so "17" gives null and "17.1" gives 17.1.
        /// </summary>
        static Version ParseVersion(string input)
        {
            Version resultVersion = null;
            try
            {
                resultVersion = Version.Parse(input);
                Console.WriteLine("Converted '{0} to {1}.",
                                  input, resultVersion);
            }
            catch (ArgumentNullException)
            {
                Console.WriteLine("Error: String to be parsed is null.");
            }
            catch (ArgumentOutOfRangeException)
            {
                Console.WriteLine("Error: Negative value in '{0}'.", input);
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Error: Bad number of components in '{0}'.",
                                  input);
            }
            catch (FormatException)
            {
                Console.WriteLine("Error: Non-integer value in '{0}'.", input);
            }
            catch (OverflowException)
            {
                Console.WriteLine("Error: Number out of range in '{0}'.", input);
            }
            return resultVersion;
        }

        /// <summary>
        /// Runs on a pool thread. It refills the identifier-keyed maps from IOSFile.ini, then
        /// reconciles ipsw.ini's downloaded-file records against ios_download.ini, and finally
        /// mirrors ipsw.ini's [dmg], [dmg2] and [ipsw] sections.
        /// </summary>
        public void LoadiOSModel()
        {
            IosSoftwareManager.model.IniFile ini3 = new IosSoftwareManager.model.IniFile(_iosFileIni);
            try
            {
                // Each map is cleared before it is refilled, so models dropped from the ini
                // disappear. An exception part way through leaves later maps empty.
                _diciOSModelName.Clear();
                string[] keyArr2 = ini3.GetKeyNames("iosmodel");
                foreach (string key in keyArr2)
                {
                    string _value = ini3.GetString("iosmodel", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        _diciOSModelName[key] = _value;
                    }
                }

                _dicIpsw.Clear();
                string[] keyArr4 = ini3.GetKeyNames("ipsw");
                foreach (string key in keyArr4)
                {
                    string _value = ini3.GetString("ipsw", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        _dicIpsw[key] = _value;
                    }
                }

                _dicIpswUrl.Clear();
                string[] keyArr4_url = ini3.GetKeyNames("ipswurl");
                foreach (string key in keyArr4_url)
                {
                    string _value = ini3.GetString("ipswurl", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        _dicIpswUrl[key] = _value;
                    }
                }

                _dicLatestiOSVersion.Clear();
                string[] keyArr4_versionFD = ini3.GetKeyNames("latestiOSVersion");
                foreach (string key in keyArr4_versionFD)
                {
                    string _value = ini3.GetString("latestiOSVersion", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        _dicLatestiOSVersion[key] = _value;
                    }
                }

                _dicv2_iOSVersion.Clear();
                string[] keyArr4_versionV2 = ini3.GetKeyNames("v2_iOSVersion");
                foreach (string key in keyArr4_versionV2)
                {
                    string _value = ini3.GetString("v2_iOSVersion", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        _dicv2_iOSVersion[key] = _value;
                    }
                }

                _dicDmg.Clear();
                _dicDmgExtra.Clear();
                string[] keyArr5 = ini3.GetKeyNames("dmg");
                foreach (string key in keyArr5)
                {
                    string _value = ini3.GetString("dmg", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        // Any key containing "extra" goes to the extra map, matching how
                        // LoadListViewItem and prepareVersionInfoOnPC search the two maps
                        // separately.
                        if (!key.Contains("extra"))
                        {
                            _dicDmg[key] = _value;
                        }
                        else
                        {
                            _dicDmgExtra[key] = _value;
                        }
                    }
                }
                _dicLastIpsw.Clear();
                string[] keyArr6 = ini3.GetKeyNames("last_ipsw");

                foreach (string key in keyArr6)
                {
                    string _value = ini3.GetString("last_ipsw", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        _dicLastIpsw[key] = _value;
                    }
                }
                _dicLastDmg.Clear();
                _dicLastDmgExtra.Clear();
                string[] keyArr7 = ini3.GetKeyNames("last_dmg");
                foreach (string key in keyArr7)
                {
                    string _value = ini3.GetString("last_dmg", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        if (!key.Contains("extra"))
                        {
                            _dicLastDmg[key] = _value;
                        }
                        else
                        {
                            _dicLastDmgExtra[key] = _value;
                        }
                    }
                }
            }
            catch (Exception ea)
            {
                ui_utillity.logIt("LoadiOSModel exception " + ea.ToString());
            }
            #region 加入下載狀態記錄
            //加入下載狀態記錄
            if (File.Exists(_iosDownloadIni))
            {
                IosSoftwareManager.model.IniFile ini2 = new IosSoftwareManager.model.IniFile(_ipswIni);
                IosSoftwareManager.model.IniFile ini4 = new IosSoftwareManager.model.IniFile(_iosDownloadIni);

                // For each model: when IOSFile.ini's ipsw equals ios_download.ini's ipsw (ignoring
                // case), its downloaded records are deleted from ipsw.ini. When they differ and
                // nothing is recorded yet, the extracted dmg names are looked up and recorded.
                string[] keyArr2 = ini3.GetKeyNames("iosmodel");

                foreach (string key in keyArr2)
                {
                    string ipswInI = ini3.GetString("ipsw", key, string.Empty);
                    string ipswMacIni = ini4.GetString(key, "ipsw", string.Empty);
                    if (!string.IsNullOrEmpty(ipswInI) &&
                        !string.IsNullOrEmpty(ipswMacIni) &&
                        string.Compare(ipswInI, ipswMacIni,true) == 0)
                    {
                        //ipsw
                        ini2.DeleteKey("ipsw", key);
                        //dmg
                        ini2.DeleteKey("dmg", key);
                        //dmg2
                        ini2.DeleteKey("dmg2", key);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(ipswMacIni) &&
                        string.IsNullOrEmpty(ini2.GetString("ipsw", key, "")))
                        {
                            // The tuple carries success, the first dmg name and the second dmg
                            // name. Only a success writes anything, and empty names are skipped.
                            var _tupleIpsw = IpswDmgInfoHelper.getExtractedDmgs(ipswMacIni);
                            bool _tupleIpsw_Result = _tupleIpsw.Item1;
                            string _tupleIpsw_dmg = _tupleIpsw.Item2;
                            string _tupleIpsw_dmg2 = _tupleIpsw.Item3;
                            if (_tupleIpsw_Result)
                            {
                                //ipsw
                                ini2.WriteValue("ipsw", key, ipswMacIni);
                                //dmg
                                if (!string.IsNullOrEmpty(_tupleIpsw_dmg))
                                {
                                    ini2.WriteValue("dmg", key, _tupleIpsw_dmg);
                                }
                                //dmg2
                                if (!string.IsNullOrEmpty(_tupleIpsw_dmg2))
                                {
                                    ini2.WriteValue("dmg2", key, _tupleIpsw_dmg2);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // These mirrors are read after the reconciliation above, so they include any records
            // it just wrote or deleted.
            IosSoftwareManager.model.IniFile ini5 = new IosSoftwareManager.model.IniFile(_ipswIni);
            try
            {
                string[] keyArr2 = ini5.GetKeyNames("dmg");
                _dicIpswIni_dmg.Clear();
                foreach (string key in keyArr2)
                {
                    string _value = ini5.GetString("dmg", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        _dicIpswIni_dmg[key] = _value;
                    }
                }

                string[] keyArr3 = ini5.GetKeyNames("dmg2");
                _dicIpswIni_dmg2.Clear();
                foreach (string key in keyArr3)
                {
                    string _value = ini5.GetString("dmg2", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        _dicIpswIni_dmg2[key] = _value;
                    }
                }

                string[] keyArr4 = ini5.GetKeyNames("ipsw");
                _dicIpswIni_ipsw.Clear();
                foreach (string key in keyArr4)
                {
                    string _value = ini5.GetString("ipsw", key, "");
                    if (!string.IsNullOrEmpty(_value))
                    {
                        _dicIpswIni_ipsw[key] = _value;
                    }
                }
            }
            catch (Exception ea)
            {
                ui_utillity.logIt("LoadIpsw.Ini exception " + ea.ToString());
            }
        }

        /// <summary>
        /// The signature fits CancelEventHandler, so it can be attached to a window's Closing event
        /// as well as called directly. It writes Yes/No and High/Normal/Low for each row whose
        /// trimmed identifier is a known model.
        /// </summary>
        public void RecordItemStatus(object sender = null, CancelEventArgs e = null)
        {

            try
            {
                ui_utillity.logIt("Do RecordItemStatus");
                IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);

                int count = IpswList.Count;
                for (int i = 0; i < count; i++)
                {
                    if (IpswList[i] != null)
                    {
                        string identifier = IpswList[i].identifier;
                        bool isCheck = IpswList[i].IsCheck;
                        priority priority_x;
                        // Any Priority other than High or Normal is stored as "Low".
                        if (IpswList[i].Priority == (int)model.priority.High) { priority_x = model.priority.High; }
                        else if (IpswList[i].Priority == (int)model.priority.Normal ) { priority_x = model.priority.Normal; }
                        else  { priority_x = model.priority.Low; }
                        string key = identifier.Trim();
                        // Rows whose identifier is not in [iosmodel] are not written, which keeps
                        // stale models out of ipsw.ini.
                        if (_diciOSModelName.ContainsKey(key))
                        {
                            if (!string.IsNullOrEmpty(key))
                            {
                                if (isCheck)
                                {
                                    ini.WriteValue("checkbox", key, "Yes");
                                }
                                else
                                {
                                    ini.WriteValue("checkbox", key, "No");
                                }

                                if (priority_x == model.priority.High)
                                {
                                    ini.WriteValue("priority", key, "High");
                                }
                                else if (priority_x == model.priority.Normal)
                                {
                                    ini.WriteValue("priority", key, "Normal");
                                }
                                else if (priority_x == model.priority.Low)
                                {
                                    ini.WriteValue("priority", key, "Low");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ea)
            {
                ui_utillity.logIt("RecordItemStatus exception " + ea.ToString());
            }
        }

        /// <summary>
        /// Splits identifiers by prefix and orders each group by the numbers after it, read as a
        /// Version. For example "iPhone14,2" becomes 14.2, and "iPhone9,10" (9.10) sorts after
        /// "iPhone9,2" (9.2). The result lists iPhone, then iPad, then iPod.
        /// </summary>
        List<string> sortiOSModels(string[] models)
        {
            List<KeyValuePair<string, Version>> iPhonesets = new List<KeyValuePair<string, Version>>();
            List<KeyValuePair<string, Version>> iPadsets = new List<KeyValuePair<string, Version>>();
            List<KeyValuePair<string, Version>> iPodsets = new List<KeyValuePair<string, Version>>();
            List<string> results = new List<string>();

            for (int i = 0; i < models.Length; i++)
            {
                try
                {
                    if (models[i].StartsWith("iPhone"))
                    {
                        // Identifiers that do not parse are logged and left out of the result, as
                        // are identifiers with any other prefix, so they get no row position.
                        iPhonesets.Add(new KeyValuePair<string, Version>(models[i], new Version(models[i].Replace("iPhone", string.Empty).Replace(",", "."))));

                    }
                    else if (models[i].StartsWith("iPad"))
                    {
                        iPadsets.Add(new KeyValuePair<string, Version>(models[i], new Version(models[i].Replace("iPad", string.Empty).Replace(",", "."))));
                    }
                    else if (models[i].StartsWith("iPod"))
                    {
                        iPodsets.Add(new KeyValuePair<string, Version>(models[i], new Version(models[i].Replace("iPod", string.Empty).Replace(",", "."))));
                    }
                }
                catch (Exception ea)
                {
                    ui_utillity.logIt("sortiOSModels exception " + ea.ToString());
                }
            }
            iPhonesets.Sort(delegate (KeyValuePair<string, Version> x, KeyValuePair<string, Version> y)
            {
                return x.Value.CompareTo(y.Value);
            });

            iPadsets.Sort(delegate (KeyValuePair<string, Version> x, KeyValuePair<string, Version> y)
            {
                return x.Value.CompareTo(y.Value);
            });

            iPodsets.Sort(delegate (KeyValuePair<string, Version> x, KeyValuePair<string, Version> y)
            {
                return x.Value.CompareTo(y.Value);
            });

            // Distinct removes duplicate identifiers after sorting, keeping the first.
            results.AddRange(iPhonesets.Select(kvp => kvp.Key).Distinct().ToList());
            results.AddRange(iPadsets.Select(kvp => kvp.Key).Distinct().ToList());
            results.AddRange(iPodsets.Select(kvp => kvp.Key).Distinct().ToList());

            return results;
        }

        /// <summary>
        /// Gives new models default checkbox "No" and priority "Normal" in ipsw.ini. It then
        /// deletes and rewrites ios_order.ini with positions 1, 2, 3… in sorted order and refills
        /// _diciOSDownloadIni from each model's ios_download.ini section.
        /// </summary>
        private void CheckNewModels()
        {
            try
            {
                IosSoftwareManager.model.IniFile ini3 = new IosSoftwareManager.model.IniFile(_iosFileIni);
                IosSoftwareManager.model.IniFile ini4 = new IosSoftwareManager.model.IniFile(_ipswIni);

                string[] keyArr2 = ini3.GetKeyNames("iosmodel");

                List<string> sortresult = sortiOSModels(keyArr2);

                foreach (var key in sortresult)
                {
                    string status = ini4.GetString("checkbox", key, string.Empty);
                    if (string.IsNullOrEmpty(status))
                    {
                        ini4.WriteValue("checkbox", key, "No");
                    }
                    string priority_x = ini4.GetString("priority", key, string.Empty);
                    if (string.IsNullOrEmpty(priority_x))
                    {
                        ini4.WriteValue("priority", key, "Normal");
                    }
                }

                // 20230303 : 有新增時，進行資料異動
                IosSoftwareManager.model.IniFile ini5 = new IosSoftwareManager.model.IniFile(_iosDownloadIni);
                // The file is deleted first, so positions of models that disappeared do not remain
                // in it.
                File.Delete(_iosOrderIni);
                IosSoftwareManager.model.IniFile ios_Order_Ini = new IosSoftwareManager.model.IniFile(_iosOrderIni);
                // Positions start at 1 and follow the sorted order, and LoadListViewItem turns
                // them into each row's Order.
                int count = 1;
                _diciOSDownloadIni.Clear();
                foreach (var key in sortresult)
                {
                    ios_Order_Ini.WriteValue("downloadorder", count.ToString(), key);
                    count++;

                    var _section = ini5.GetSectionValues(key);
                    iOSDownloadIniObject iOSDownloadIniObject_val = new iOSDownloadIniObject();
                    //ipsw
                    iOSDownloadIniObject_val.ipsw = _section.ContainsKey("ipsw") ? _section["ipsw"] : string.Empty;
                    //url
                    iOSDownloadIniObject_val.url = _section.ContainsKey("url") ? _section["url"] : string.Empty;
                    //size
                    iOSDownloadIniObject_val.size = _section.ContainsKey("size") ? _section["size"] : string.Empty;
                    //version
                    iOSDownloadIniObject_val.version = _section.ContainsKey("version") ? _section["version"] : string.Empty;
                    _diciOSDownloadIni.Add(key, iOSDownloadIniObject_val);
                }

            }
            catch (Exception ea)
            {
                ui_utillity.logIt("CheckNewModels exception " + ea.ToString());
            }

        }

        /// <summary>
        /// Marks the row downloading and adds it to the total and remaining lists, then to its
        /// bucket: High goes to key 2, Normal to 1, anything else to 0. The ipsw name is recorded
        /// so rows sharing the file are not queued again.
        /// </summary>
        protected void putToDonwloadQueue(VM_ipswItem item)
        {
            try
            {
                ui_utillity.logIt(string.Format("putToDonwloadQueue put {0} to queue", item.IpswName));

                // The flag goes up before the bucket is chosen, so the UI disables its actions
                // even if the bucket step fails.
                IsMainWinDownloading = true;
                
                item.States_check = states_check.downloading;
                TotalDownloadQueue.Add(item);
                List_RemainFiles.Add(item);

                // The bucket keys come from doSaveAll. The method returns after the first match,
                // and with no matching key the row stays only in the total lists.
                foreach (var bucket in PriorityQueue)
                {
                    int itemIndex;
                    if(item.Priority == (int)model.priority.High) { itemIndex = 2; }
                    else if(item.Priority == (int)model.priority.Normal) { itemIndex = 1; }
                    else { itemIndex = 0; }
                    if (itemIndex == bucket.Key)
                    {
                        ui_utillity.logIt(string.Format("put {0} to numer {1} queue", item.IpswName, bucket.Key.ToString()));
                        PriorityQueue[bucket.Key].Add(item);

                        // 20230303 : 排除重複的下載
                        ipswPoolForAvoidRepeatTask.Add(item.IpswName);

                        return;
                    }
                }
            }
            catch (Exception ea) {
                ui_utillity.logIt("putToDonwloadQueue ex:" +ea.ToString());
            }
        }
        
        /// <summary>
        /// Runs as t_download on its own thread. It goes from the highest bucket down to 0, copies
        /// each bucket into ListCurrentPriorityItems and downloads those rows one after another
        /// through recursiveDoingDownload.
        /// </summary>
        private void downloadQueueAll_async()
        {
            priority[] arr = (priority[])Enum.GetValues(typeof(priority));
            try
            {
                ui_utillity.logIt("downloadQueueAll_async");

                // The enum value count minus one is the highest bucket key that doSaveAll creates.
                currenDowloadPriority = arr.Count() - 1;
                // A cancel clears PriorityQueue. The indexer then throws, which ends the loop
                // through the catch. A loop that a later Save has replaced (t_download) stops
                // before it touches the new queues.
                while (currenDowloadPriority > -1 && Task.CurrentId == t_download.Id)
                {
                    if (PriorityQueue.Count > 0)
                    {
                        if (PriorityQueue[currenDowloadPriority] != null)
                        {
                            ui_utillity.logIt("currenDowloadPriority is level: " + currenDowloadPriority.ToString());
                            ListCurrentPriorityItems = new List<VM_ipswItem>();
                            // The bucket is copied so that removals from ListCurrentPriorityItems,
                            // used to move on, do not change PriorityQueue.
                            foreach (VM_ipswItem item in PriorityQueue[currenDowloadPriority])
                            {
                                ListCurrentPriorityItems.Add(item);
                                IsMainWinDownloading = true;
                                ui_utillity.logIt(string.Format("add {0} to ListCurrentPriorityItems", item.IpswName));
                            }
                            recursiveDoingDownload();
                            // Checked again after each bucket so a replaced loop stops without
                            // going on to the next bucket.
                            if (Task.CurrentId != t_download.Id) return;
                        }
                    }
                    currenDowloadPriority = currenDowloadPriority - 1;
                }
            }
            catch (Exception ea) { ui_utillity.logIt("downloadQueueAll ex: " + ea.ToString()); }
        }

        /// <summary>
        /// Starts the first item and waits until completion, error, extraction start or cancel
        /// removes it from ListCurrentPriorityItems, then repeats. The recursion gets one level
        /// deeper for each item, and ends once a later Save has started another loop.
        /// </summary>
        private void recursiveDoingDownload()
        {
            try
            {
                if(ListCurrentPriorityItems.Count() > 0 && Task.CurrentId == t_download.Id)
                {
                    VM_ipswItem item = ListCurrentPriorityItems[0];
                    _theOneDownloading = item;
                    doDownload(item, true);
                    // Polls once a second. The row leaves the list when it finishes, fails, starts
                    // dmg extraction or is cancelled.
                    while (ListCurrentPriorityItems.Contains(item))
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    // Every started item adds one level of recursion, so a bucket of n rows goes n
                    // levels deep.
                    recursiveDoingDownload();
                }
            }catch (Exception ea) { ui_utillity.logIt("recursiveDoingDownload" + ea.ToString()); }
        }

        private void waitForPriorityDownload(int priority)
        {
            try
            {
                ui_utillity.logIt("waitForPriorityDownload ++");
                if (PriorityQueue.Count > 0)
                {
                    List<VM_ipswItem> tempList = new List<VM_ipswItem>(PriorityQueue[priority]);
                    while (tempList.Count != 0)
                    {
                        foreach (VM_ipswItem item in PriorityQueue[priority])
                        {
                            //take a look if complete
                            if (item.States_check == states_check.downloaded)
                            {
                                tempList.Remove(item);
                            }
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                ui_utillity.logIt("waitForPriorityDownload --");
            }catch(Exception ea)
            {
                ui_utillity.logIt("waitForPriorityDownload ex:" + ea.ToString());
            }
        }
        /// <summary>
        /// Cleans only when auto remove is on and nothing else touches the files: no settings
        /// dialog, no import, no download, and LOT not running. When DoCleanUp returns true, the
        /// menu's version list is rebuilt.
        /// </summary>
        void doTask_CleanOldFiles()
        {
            if (_isAutoRemove && !IsChangingSetting && !IsDoingImportFile & !IsMainWinDownloading && !ui_utillity.isLOTRunning()) {
                // Stopping the reminder here keeps the cleanup-pending alert from appearing for
                // files this cleanup is about to remove.
                stoptRemindCleanupPendingTimer();
                if (new CleanUpOldFiles(this.IpswList).DoCleanUp(_isKeepOnlyNewest))
                {
                    prepareVersionInfoOnPC();
                }
            }
        }


        /// <summary>
        /// Writes checkboxes and priorities to ipsw.ini and records the current check state on each
        /// row, so later selection changes are measured against this Save.
        /// </summary>
        void saveLastSelection()
        {
            ui_utillity.logIt("Do saveLastSelection");
            RecordItemStatus();
            foreach (var item in IpswList)
            {
                item._lastCheckStaus = item.IsCheck;
            }
        }

        /// <summary>
        /// Persists the selection, cleans up, and then starts downloads only inside the allowed
        /// time window. Without enough space it either refuses (auto remove off), starts with items
        /// on hold (auto remove on and LOT running) or starts anyway. Outside the window nothing
        /// starts and no alert is shown.
        /// </summary>
        private void button_Save(bool byAutoUpdate= false)
        {
            ui_utillity.logIt($"[button_Save] Do button_Save IsDoingImportFile:{IsDoingImportFile}");
            bool isPopupWindow = false;

            try
            {
                // Without a download folder the Manage Local Files dialog appears first, so the
                // rest of Save has a DmgPath to compare against.
                if (!System.IO.Directory.Exists(IosSoftwareManager.model.Pram.DmgPath))
                {
                    showManageLocalFiles();
                }
                // The selection is saved before cleanup so that CleanUpOldFiles sees the current
                // checkboxes.
                saveLastSelection();
                // 20221107 ： 在自動移除開啟狀態下的save，進行移除先
                doTask_CleanOldFiles();

                //Select Alert
                if (canDoUpdateNow())
                {
                    if (!IsSpaceAvaliable())
                    {
                        // Without auto remove the alert is modal and no download starts.
                        // isPopupWindow then suppresses the cleanup prompt below.
                        if (!_isAutoRemove)
                        {
                            if (_noSpaceForDownloadAlert == null)
                            {
                                IsShowMask = true;
                                _noSpaceForDownloadAlert = new NoSpaceForDownloadAlert();
                                _noSpaceForDownloadAlert.ShowDialog();
                                _noSpaceForDownloadAlert = null;
                                IsShowMask = false;
                                isPopupWindow = true;
                            }
                        }
                        else if (ui_utillity.isLOTRunning())
                        {
                            // 20230131 ，相隔太短時間不跳出 Alert
                            bool isShouldShowAlert = true;
                            // Only automatic Saves are throttled, so a manual Save always shows
                            // the alert. For example, an alert at 08:00 blocks automatic repeats
                            // until 16:00.
                            if (byAutoUpdate)
                            {
                                try
                                {
                                    if (DateTime.Now.Subtract(lastTimeShowDownloadAlert2).TotalHours < 8) { isShouldShowAlert = false; }
                                }
                                catch (Exception) { }
                            }
                            // The true argument marks every queued item onHoldIfLOTRunning, so its
                            // task can wait instead of failing for lack of space while LOT is
                            // running.
                            doSaveAll(true);
                            if (isShouldShowAlert)
                            {
                                isPopupWindow = true;
                                showNoSpaceForDownloadAlert2();
                                startRemindDownloadAlert2Timer();
                            }

                            
                        }
                        else
                        {
                            // With auto remove on but LOT not running, the reminder is stopped and
                            // downloads start normally.
                            stopRemindDownloadAlert2Timer();
                            doSaveAll();
                        }
                        ui_utillity.logIt("[button_Save] Not Enough Disk Space.");
                    }
                    else
                    {
                        doSaveAll();
                    }

                    // The cleanup-pending prompt shows only after a manual Save that started
                    // downloads or changed the selection, with auto remove on and LOT running.
                    if (!isPopupWindow && !byAutoUpdate)
                    {
                        if (IsMainWinDownloading || _isSelectionChange)
                        {
                            if (_isAutoRemove)
                            {
                                if (ui_utillity.isLOTRunning())
                                {
                                    IsShowMask = true;
                                    new CleanupPendingAlert2().ShowDialog();
                                    IsShowMask = false;
                                }
                            }
                        }
                
                    }
                }
            }
            catch (Exception ea) { ui_utillity.logIt("button_Save ex:" + ea.ToString()); }
            // Runs after the try, so the change marker is cleared even when Save fails part way.
            _isSelectionChange = false; // 復歸
        }

        /// <summary>
        /// A modal dialog, shown only when no copy is open. The show time is recorded for the
        /// 8-hour throttle in button_Save.
        /// </summary>
        void showNoSpaceForDownloadAlert2()
        {
            if (_noSpaceForDownloadAlert2 == null)
            {                
                IsShowMask = true;
                lastTimeShowDownloadAlert2 = DateTime.Now;
                _noSpaceForDownloadAlert2 = new NoSpaceForDownloadAlert2();
                _noSpaceForDownloadAlert2.ShowDialog();
                _noSpaceForDownloadAlert2 = null;
                IsShowMask = false;
                
            }            
        }

        /// <summary>
        /// Unlike the space alert this one is modeless. The field is cleared on Closed, which is
        /// what allows it to appear again.
        /// </summary>
        void showCleanupPendingAlert()
        {
            if (_cleanupPendingAlert == null)
            {
                _cleanupPendingAlert = new CleanupPendingAlert();
                _cleanupPendingAlert.Closed += _cleanupPendingAlert_Closed;
                _cleanupPendingAlert.Show();
            }
        }

        private void _cleanupPendingAlert_Closed(object sender, EventArgs e)
        {
            _cleanupPendingAlert = null;
        }
        /// <summary>
        /// Both values are bytes, and equality counts as enough, so 10 GB selected against 10 GB
        /// free passes.
        /// </summary>
        Boolean IsSpaceAvaliable()
        {
            ui_utillity.logIt(string.Format("IsSpaceAvaliable TotalSelectedFileSize:{0}, DiskSpace:{1}", TotalSelectedFileSize, DiskSpace));
            if (TotalSelectedFileSize <= DiskSpace)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces every queue with new lists, so a loop from an earlier Save drops its old lists.
        /// Then it queues checked rows in Closed or outDate state and starts a new t_download. The
        /// new task starts even when nothing was queued, and then it just ends.
        /// </summary>
        private void doSaveAll(bool onHoldIfLOTRunning= false)
        {
            try
            {
                // New list objects, not cleared ones, so a download loop still running from the
                // previous Save keeps its own lists until it notices t_download changed.
                DownloadingItems = new List<VM_ipswItem>();

                ui_utillity.logIt("doSaveAll");
                TotalDownloadQueue = new List<VM_ipswItem>();
                PriorityQueue = new Dictionary<int, List<VM_ipswItem>>();
                priority[] arr = (priority[])Enum.GetValues(typeof(priority));
                List_RemainFiles = new List<VM_ipswItem>();
                ListTempForMissingFiles = new List<MissingItem>();
                ipswPoolForAvoidRepeatTask = new List<string>();
                // One bucket per priority enum value, keyed 0 to n−1 by position, which are the
                // keys putToDonwloadQueue maps High, Normal and other priorities onto.
                for (int i = 0; i < arr.Length; i++)
                {
                    try
                    {
                        PriorityQueue.Add(i, new List<VM_ipswItem>());
                    }catch (Exception ea) { ui_utillity.logIt("doSaveAll" + ea.ToString()); }
                }

                // Sorted by priority descending, so higher-priority rows claim a shared ipsw name
                // first. The setter hands the new list to the batch copier.
                IpswList = IpswList.OrderByDescending(a => a.Priority).ToList();

                if (DownloadStation)
                {
                    foreach (VM_ipswItem item in IpswList)
                    {
                        if (item.IsCheck)
                        {
                            // Only rows missing from disk (Closed) or replaced by a newer release
                            // (outDate) are queued. Downloaded rows are left alone.
                            if (item.States_check == states_check.Closed || item.States_check == states_check.outDate)
                            {
                                IsMainWinDownloading = true;
                                item.States_check = states_check.downloading;
                                // 20230403 : add downloadRestriction
                                item.onHoldIfLOTRunning = onHoldIfLOTRunning;
                                // Each cloud item gets a fresh restriction: a bandwidth cap only
                                // when restrictions are on, and the time window only when
                                // DownloadAnytime is off.
                                item.downloadRestriction = new DownloadRestriction();
                                if (!BandwidthNoRestrction)
                                {
                                    try
                                    {
                                        item.downloadRestriction.mMaxBandwidth = int.Parse(MaxBandwidth);
                                    }catch(Exception ex) { }
                                }
                                if(!DownloadAnytime)
                                {
                                    item.downloadRestriction.DownloadTimeFrom = DownloadTimeFrom;
                                    item.downloadRestriction.DownloadTimeTo = DownloadTimeTo;
                                }

                                // A row whose ipsw name is already queued stays marked downloading
                                // but is not queued or counted in DownloadingItems, because it
                                // receives the same file.
                                if (!ipswPoolForAvoidRepeatTask.Contains(item.IpswName))
                                {
                                    // The missing-items collection is bound to the report window,
                                    // so it is cleared through the UI dispatcher. It is cleared
                                    // once per queued row.
                                    System.Windows.Application.Current.Dispatcher.Invoke(() => { _downloadReport.IpswMissingItems.Clear(); });
                                    putToDonwloadQueue(item);
                                    DownloadingItems.Add(item);  // 20230329 : 加入併發下載項目後，需調整計算方式
                                }
                                
                            }
                        }
                    }
                }
                else
                {
                    foreach (VM_ipswItem item in IpswList)
                    {

                        // A distribution station copies only rows whose files exist in the source
                        // (blue). Checked red rows are listed as missing instead.
                        if (item.IsCheck && item.CheckBox_Color == checkBox_Color.Blue)
                        {
                            if (item.States_check == states_check.Closed || item.States_check == states_check.outDate)
                            {
                                IsMainWinDownloading = true;
                                item.States_check = states_check.downloading;
                                
                                item.onHoldIfLOTRunning = onHoldIfLOTRunning;
                                if (!ipswPoolForAvoidRepeatTask.Contains(item.IpswName))
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(() => { _downloadReport.IpswMissingItems.Clear(); });
                                    putToDonwloadQueue(item);
                                    DownloadingItems.Add(item);  // 20230329 : 加入併發下載項目後，需調整計算方式
                                }
                                
                            }

                        }
                        if (item.IsCheck && item.CheckBox_Color == checkBox_Color.Red)
                        {

                            MissingItem missItem = new MissingItem(item.ModelGroup, item.IpswName, item.SizeForDisplay);
                            ListTempForMissingFiles.Add(missItem);

                        }
                    }
                }
                // A new Task object gives a new Id. Older loops compare their Task.CurrentId with
                // t_download.Id and stop.
                t_download = new Task(downloadQueueAll_async);
                t_download.Start();

            }
            catch (Exception ea)
            {
                ui_utillity.logIt("doSaveAll" + ea.ToString());
                IsMainWinDownloading = false;
            }
            

        }

        /// <summary>
        /// Stops the space reminder and closes its alert. The queues are torn down on a pool
        /// thread, while the flags drop at once so the buttons re-enable.
        /// </summary>
        private void button_Cancel()
        {
            stopRemindDownloadAlert2Timer();
            _noSpaceForDownloadAlert2?.Close();
            Task.Run(() => { doCancelAll(); });

            IsMainWinDownloading = false;
            IsDoingImportFile = false;
        }

        /// <summary>
        /// Clears every queue, which ends a waiting recursiveDoingDownload and makes its loop throw
        /// out through its catch. Checked rows not yet downloaded go back to Closed, and every row
        /// with a task gets a cancel, including finished ones.
        /// </summary>
        public void doCancelAll()
        {            
            ui_utillity.logIt("[doCancelAll]");
            if (PriorityQueue != null)
            {
                PriorityQueue.Clear();
            }
            if (TotalDownloadQueue != null)
            {
                TotalDownloadQueue.Clear();
            }
            if (ipswPoolForAvoidRepeatTask != null)
            {
                ipswPoolForAvoidRepeatTask.Clear();
            }
            if (ListCurrentPriorityItems != null)
            {
                ListCurrentPriorityItems.Clear();
            }
            // 20230303 : 如果外掛 Timer 清除失敗，下載無法停止，導致無限迴圈，
            foreach (VM_ipswItem item in IpswList)
            {
                // Only checked, not downloaded rows are reset. Unchecked rows keep whatever state
                // they had.
                if (item.IsCheck && item.States_check != states_check.downloaded)
                {
                    item.States_check = states_check.Closed;
                }
                if (item.Task != null)
                {
                    doDownload(item, false);
                }
            }
        }

        /// <summary>
        /// Counts and status are refreshed first, so the report opens with current numbers. The
        /// grey overlay is lifted by CloseGrayBackground when the report collapses.
        /// </summary>
        private void button_downloadReport()
        {
            IsShowMask = true;
            updateDownloadStatus();
            _service.ShowReportWindow();
            CloseMenu();
        }

        private void button_downloadRestrictions()
        {
            IsShowMask = true;
            // OK copies the dialog values through the main setters, which write ipsw.ini. Cancel
            // copies the main values back into the dialog model so it opens unchanged next time.
            if (_service.ShowDownloadRestrictions(_downloadRestrictions))
            {
                DownloadTimeFrom = _downloadRestrictions.DownloadTimeFrom;
                DownloadTimeTo = _downloadRestrictions.DownloadTimeTo;
                DownloadAnytime = _downloadRestrictions.DownloadAnytime;
                MaxBandwidth = _downloadRestrictions.MaxBandwidth;
                BandwidthNoRestrction = _downloadRestrictions.BandwidthNoRestrction;
            }
            else
            {
                _downloadRestrictions.DownloadTimeFrom = DownloadTimeFrom;
                _downloadRestrictions.DownloadTimeTo = DownloadTimeTo;
                _downloadRestrictions.DownloadAnytime = DownloadAnytime;
                _downloadRestrictions.MaxBandwidth = MaxBandwidth;
                _downloadRestrictions.BandwidthNoRestrction = BandwidthNoRestrction;
            }                                    
            IsShowMask = false;
            CloseMenu();
        }

        /// <summary>
        /// After OK, the list reloads only when the station changed or the approved-only flag for
        /// the unchanged station changed, because those decide LoadListViewItem's source. Cancel
        /// restores the dialog model from the current settings.
        /// </summary>
        void showDefaultConfig()
        {
            IsShowMask = true;
            if (_service.ShowSwitchStation(_SwitchStation))
            {
                // Measured before DownloadStation is assigned, because assigning it updates
                // _SwitchStation.DownloadStation as well.
                bool isStationChanged = (DownloadStation != _SwitchStation.DownloadStation);
                bool isOnleyDownloadFDApprovedRelease = false;
                DownloadStation = _SwitchStation.DownloadStation;
                if (!isStationChanged)
                {
                    if ((DownloadStation && OnlyDownloadFDApprovedRelease != _SwitchStation.OnlyDownloadFDApprovedRelease) ||
                            (!DownloadStation && DistributionOnlyDownloadFDApprovedRelease != _SwitchStation.DistributionOnlyDownloadFDApprovedRelease))
                    {
                        isOnleyDownloadFDApprovedRelease = true;
                    }
                }
                
                if (DownloadStation)
                {
                    _SwitchStation.PathDistribution = PathDistribution;
                }
                else
                {
                    // The path is trimmed of spaces, and its setter recolours rows on the
                    // distribution station and stores it.
                    PathDistribution = _SwitchStation.PathDistribution.Trim();
                }
                OnlyDownloadFDApprovedRelease = _SwitchStation.OnlyDownloadFDApprovedRelease;
                DistributionOnlyDownloadFDApprovedRelease = _SwitchStation.DistributionOnlyDownloadFDApprovedRelease;

                if (isStationChanged || isOnleyDownloadFDApprovedRelease)
                {
                    reloadUIList();
                }
            }
            else
            {
                _SwitchStation.PathDistribution = PathDistribution;
                _SwitchStation.DownloadStation = DownloadStation;
                _SwitchStation.OnlyDownloadFDApprovedRelease = OnlyDownloadFDApprovedRelease;
                _SwitchStation.DistributionOnlyDownloadFDApprovedRelease = DistributionOnlyDownloadFDApprovedRelease;
            }
            IsShowMask = false;
            CloseMenu();
        }

        /// <summary>
        /// IsChangingSetting stays true while the dialog is open, which blocks fetches, cleanup and
        /// the missing-folder prompt. Afterwards disk space is read again for the possibly new
        /// folder.
        /// </summary>
        void showManageLocalFiles()
        {
            IsChangingSetting = true;
            IsShowMask = true;            
            _manageLocalFiles.SaveDMGToDefaultFolder = SaveDMGToDefaultFolder;
            _manageLocalFiles.LocalIpswPath = LocalIpswPath;
            // With a custom folder that does not exist, Cancel is hidden so the user has to pick a
            // folder.
            if (!SaveDMGToDefaultFolder && !System.IO.Directory.Exists(LocalIpswPath))
            {
                _manageLocalFiles.ShowCancelButton = false;
            }
            else
            {
                _manageLocalFiles.ShowCancelButton = true;
            }

            if (_service.ShowManageLocalFiles(_manageLocalFiles))
            {
                SaveDMGToDefaultFolder = _manageLocalFiles.SaveDMGToDefaultFolder;
                LocalIpswPath = _manageLocalFiles.LocalIpswPath;
                // Pram.Init(null) is called after the new choice is stored, so Pram.DmgPath, used
                // by getDiskSpace below, is refreshed.
                IosSoftwareManager.model.Pram.Init(null);
            }
            else
            {
                _manageLocalFiles.SaveDMGToDefaultFolder = SaveDMGToDefaultFolder;
                _manageLocalFiles.LocalIpswPath = LocalIpswPath;
            }
            IsShowMask = false;
            IsChangingSetting = false;
            getDiskSpace();
            CloseMenu();
        }

        /// <summary>
        /// Only records whether an import folder was confirmed. Later checkSource and doDownload
        /// calls read from the import folder while the flag is set.
        /// </summary>
        void buuton_ImportFiles()
        {
            IsShowMask = true;
            if (_service.ShowImoportFiles(_ImportFiles))
            {
                _isDoingImportFile = true;
            }
            else
            {
                _isDoingImportFile = false;
            }
            IsShowMask = false;
            CloseMenu();

        }

        void button_CopyFiles()
        {
            IsShowMask = true;
            // The selection is written to ipsw.ini before the copy dialog opens with the same row
            // list.
            RecordItemStatus();
            VM_CopyToDistribution distrubuteObject = new VM_CopyToDistribution();

            if (_service.ShowCopyFiles(distrubuteObject, IpswList))
            {
                _SwitchStation.PathDistribution = distrubuteObject.PathDistribution;
                PathDistribution = distrubuteObject.PathDistribution;
            }
            else {
                distrubuteObject.PathDistribution = PathDistribution;
            }
            IsShowMask = false;
            CloseMenu();
        }

        /// <summary>
        /// After the wizard is confirmed, its "oldest model" choices check rows through
        /// SelectedByOldest.
        /// </summary>
        void showStartWiard(VM_StartWizard vm)
        {
            IsShowMask = true;
            if (_service.ShowStartWizardWindow(vm))
            {
                SelectedByOldest();
            }
            IsShowMask = false;
            CloseMenu();
        }

        void showBatchCopier(VM_BatchCopier vm)
        {
            IsShowMask = true;
            // Handlers from an earlier opening are taken off first, so each fires once.
            vm.delegateBatchDistribution -= Vm_delegateBatchDistribution;
            vm.delegateClose -= Vm_delegateClose;
            vm.delegateCancelCopy -= Vm_delegateCancelCopy;
            vm.delegateBatchDistribution += Vm_delegateBatchDistribution;
            vm.delegateClose += Vm_delegateClose;
            vm.delegateCancelCopy += Vm_delegateCancelCopy;

            _service.ShowBatchCopier(vm);
            IsShowMask = false;
            CloseMenu();
        }

        /// <summary>
        /// Cancel in the copier runs the main Cancel and resets the copier to its initial state.
        /// </summary>
        private void Vm_delegateCancelCopy()
        {
            button_Cancel();
            _BatchCopier.WindowStatus = enum_BatchWindowStatus.inti;
        }

        private void Vm_delegateClose()
        {
            _service.CloseBatchCopier(_BatchCopier);
        }

        /// <summary>
        /// Only on a distribution station. Every row is unchecked, then blue rows of the chosen
        /// categories are checked and counted. Rows of another version are dropped when the
        /// latest-version option is on, and rows already downloaded are discounted before Save
        /// runs.
        /// </summary>
        private void Vm_delegateBatchDistribution(bool iphone, bool ipad, bool ipod, bool lastestVersionCheck, Version version)
        {
            // On a cloud station the request is ignored and the copier's state is not changed.
            if (!DownloadStation)
            {
                // With no category chosen there is nothing to copy, and the copier shows finished
                // at once.
                if (!iphone && !ipad && !ipod)
                {
                    _BatchCopier.WindowStatus = enum_BatchWindowStatus.donwloadFinish;
                    return;
                }
                foreach (VM_ipswItem item in IpswList)
                {
                    // Every row starts unchecked, so only the categories picked in the copier are
                    // copied.
                    item.IsCheck = false;

                    if (iphone && item.Category == category.iPhone && item.CheckBox_Color == checkBox_Color.Blue)
                    {
                        item.IsCheck = true;
                        _BatchCopier.TotalFiles++;
                    }
                    if (ipad && item.Category == category.iPad && item.CheckBox_Color == checkBox_Color.Blue)
                    {
                        item.IsCheck = true;
                        _BatchCopier.TotalFiles++;
                    }
                    if (ipod && item.Category == category.iPod && item.CheckBox_Color == checkBox_Color.Blue)
                    {
                        item.IsCheck = true;
                        _BatchCopier.TotalFiles++;
                    }
                    // Version's != compares values. For example, with version 17.1, a checked 17.0
                    // row is unchecked and the count drops by one.
                    if (lastestVersionCheck && version != null && item.IsCheck && item.Version != version)
                    {
                        item.IsCheck = false;
                        _BatchCopier.TotalFiles--;
                    }
                    // Already-downloaded rows stay checked but are not expected to finish. For
                    // example, 4 blue rows with one of another version and one downloaded leave
                    // TotalFiles at 2, since TotalFiles is added to here, not reset.
                    if (item.IsCheck && item.States_check == states_check.downloaded)
                    {
                        _BatchCopier.TotalFiles--;
                    }
                }
                if (_BatchCopier.TotalFiles <= 0)
                {
                    _BatchCopier.WindowStatus = enum_BatchWindowStatus.donwloadFinish;
                    return;
                }
                // button_Save runs with the new checks. completeAnItem counts FinishFiles up to
                // TotalFiles to mark the copier finished.
                button_Save();
                _BatchCopier.WindowStatus = enum_BatchWindowStatus.downloading;
            }
        }

        /// <summary>
        /// For each category with its oldest box set, checks every row whose Order is at or after
        /// the chosen model's Order. A choice not found gives index 0, which checks the whole
        /// category.
        /// </summary>
        void SelectedByOldest()
        {
            int list_iPhoneIndex = 0;
            int list_iPadIndex = 0;
            int list_iPodIndex = 0;

            if (_StartWizard.IsOldestIphoneCheck && _StartWizard.SelecteIphone != null)
            {
                VM_ipswItem _iphone = IpswList.Find(p => (p.identifier.Equals(_StartWizard.SelecteIphone.identifier)));
                list_iPhoneIndex = (_iphone != null) ? _iphone.Order : 0;
            }
            if (_StartWizard.IsOldestIpadCheck && _StartWizard.SelecteIpad != null)
            {
                VM_ipswItem _ipad = IpswList.Find(p => (p.identifier.Equals(_StartWizard.SelecteIpad.identifier)));
                list_iPadIndex = (_ipad != null) ? _ipad.Order : 0;
            }
            if (_StartWizard.IsOldestIpodCheck && _StartWizard.SelecteIpod != null)
            {
                VM_ipswItem _ipod = IpswList.Find(p => (p.identifier.Equals(_StartWizard.SelecteIpod.identifier)));
                list_iPodIndex = (_ipod != null) ? _ipod.Order : 0;
            }



            try
            {
                foreach (VM_ipswItem item in IpswList)
                {
                    // iPhone
                    if (item.Category == category.iPhone)
                    {
                        // Rows are sorted by Order from the sorted identifiers, so "≥ index" means
                        // the chosen model and every model sorted after it. For example, a choice
                        // with Order 5 checks Orders 5, 6, 7 and so on.
                        if (_StartWizard.IsOldestIphoneCheck && item.Order >= list_iPhoneIndex)
                        {
                            item.IsCheck = true;
                        }
                    }
                    if (category.iPad == item.Category)
                    {
                        if (_StartWizard.IsOldestIpadCheck && item.Order >= list_iPadIndex)
                        {
                            item.IsCheck = true;
                        }
                    }
                    if (category.iPod == item.Category)
                    {
                        if (_StartWizard.IsOldestIpodCheck && item.Order >= list_iPodIndex)
                        {
                            item.IsCheck = true;
                        }
                    }
                }
            }
            catch (Exception ea) {
                ui_utillity.logIt("SelectedByOldest" + ea.ToString());
            }
            // OrderByDescending is stable, so checked rows move to the top and keep their relative
            // order.
            IpswList_Display = IpswList_Display.OrderByDescending(a => a.IsCheck).ToList();
        }

        private void SelectAll()
        {
            foreach (VM_ipswItem item in IpswList_Display)
            {
                item.IsCheck = true;
            }
        }

        private void DeSelectAll()
        {
            foreach (VM_ipswItem item in IpswList_Display)
            {
                item.IsCheck = false;
            }
        }
        private void ResetSelection()
        {
            foreach (VM_ipswItem item in IpswList_Display)
            {
                
                // 20221229 : add outdate check
                if (item.States_check == states_check.downloaded || item.States_check == states_check.outDate)
                {
                    item.IsCheck = true;
                }
                else
                {
                    item.IsCheck = false;
                }
            }
        }

        /// <summary>
        /// infoIncomplete belongs to VM_ipswItem, and rows for which it returns true are dropped
        /// before merging and sorting.
        /// </summary>
        void RemoveInfoIncompleteModel()
        {
            IpswList?.RemoveAll(p => p.infoIncomplete());
        }
        /// <summary>
        /// Rows whose ModelGroup contains "(digit)" are variants. The suffix is removed, and each
        /// variant is merged with later ones of the same cleaned name: ipsw names are joined with
        /// ", " and sizes added. Only variants that found a partner are added back, after the plain
        /// rows.
        /// </summary>
        void RemoveRepeatModel()
        {
            var tempList1 = new List<VM_ipswItem>(IpswList);
            IpswList.Clear();
            List<VM_ipswItem> _listRepeat = new List<VM_ipswItem>();

            // Matches one digit in parentheses, so "Foo (1)" becomes "Foo " (keeping the space),
            // while "(12)" does not match.
            string r_pattern = @"\((\d)\)";

            foreach (var item in tempList1)
            {
                if (Regex.Match(item.ModelGroup, r_pattern).Success)
                {
                    ui_utillity.logIt("[RemoveRepeatModel] found repeat model name: " + item.ModelGroup);
                    item.ModelGroup = Regex.Replace(item.ModelGroup, r_pattern, "");
                    _listRepeat.Add(item);
                }
                else
                {
                    IpswList.Add(item);
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            List<VM_ipswItem> _repeatedItem = new List<VM_ipswItem>();
            for (int i = 0; i < _listRepeat.Count; i++)
            {
                var firstItem = _listRepeat.ElementAt(i);

                for (int j = i + 1; j < _listRepeat.Count; j++)
                {
                    if ((_listRepeat.ElementAt(i).ModelGroup).SequenceEqual(_listRepeat.ElementAt(j).ModelGroup) && !_listRepeat.ElementAt(i).Equals(_listRepeat.ElementAt(j)))
                    {
                        var item = _listRepeat.ElementAt(j);
                        // For example "Foo (1)" with a.ipsw of 5 GB and "Foo (2)" with b.ipsw of 6
                        // GB become one row "Foo " with "a.ipsw, b.ipsw" and 11 GB.
                        if (firstItem.IpswName != item.IpswName)
                        {
                            firstItem.IpswName = firstItem.IpswName + ", " + item.IpswName;
                            firstItem.IpswUrl = firstItem.IpswUrl;
                            firstItem.Size = firstItem.Size + item.Size;
                        }
                        if (!_repeatedItem.Contains(firstItem))
                        {
                            _repeatedItem.Add(firstItem);
                        }
                    }
                }
            }
            foreach (var item in _repeatedItem)
            {
                IpswList.Add(item);
                item.PropertyChanged += Item_PropertyChanged;
            }
        }

        /// <summary>
        /// Scans DmgPath and assigns each ipsw, dmg or aea file a model and version. It then writes
        /// one menu line per distinct version, newest first: "version  (checked of models)  size".
        /// For example, 17.1 with 5 models, 2 of them checked, gives "17.1  (2 of 5)  " followed by
        /// the size text.
        /// </summary>
        void prepareVersionInfoOnPC()
        {
            try
            {
                VersionsOnPC.Clear();
                List<Tuple<Version, string, string>> versions = new List<Tuple<Version, string, string>>();
                // Only the top folder is listed, so files in subfolders are not counted.
                string[] files = Directory.GetFiles(Pram.DmgPath);
                foreach (string file in files)
                {
                    if (string.Compare(Path.GetExtension(file), ".ipsw", true) == 0)
                    {
                        string fileName = Path.GetFileName(file);
                        // An ipsw is matched first against the ios_download.ini names, ignoring
                        // case, and then against the approved names with exact case.
                        var vendorEntry = _diciOSDownloadIni.FirstOrDefault(kv => string.Compare(kv.Value.ipsw, fileName, true) == 0);
                        if (!vendorEntry.Equals(default(KeyValuePair<string, iOSDownloadIniObject>)))
                        {
                            // An entry whose version does not parse is left out, like the approved ones below.
                            try
                            {
                                versions.Add(new Tuple<Version, string, string>(Version.Parse(vendorEntry.Value.version), vendorEntry.Key, file));
                            }
                            catch (Exception ea) { }
                        }
                        else
                        {
                            var approvedEntry = _dicIpsw.FirstOrDefault(x => x.Value == fileName);
                            if (!approvedEntry.Equals(default(KeyValuePair<string, string>)))
                            {
                                string _key = approvedEntry.Key;
                                string versionText = _dicLatestiOSVersion.ContainsKey(_key) ? _dicLatestiOSVersion[_key] : string.Empty;
                                if (!string.IsNullOrEmpty(versionText))
                                {
                                    try
                                    {
                                        Version _version = Version.Parse(versionText);
                                        versions.Add(new Tuple<Version, string, string>(_version, _key, file));
                                    }
                                    catch (Exception ea) { }
                                }
                            }
                        }
                    }
                    else if (string.Compare(Path.GetExtension(file), ".dmg", true) == 0 || string.Compare(Path.GetExtension(file), ".aea", true) == 0)
                    {
                        int versionSource = 0;

                        string fileName = Path.GetFileName(file);
                        // A dmg name is looked up in order: the current maps, the previous maps,
                        // then the downloaded records in ipsw.ini. The first hit decides the model
                        // key and where its version comes from.
                        var dmgEntry = _dicDmg.FirstOrDefault(x => x.Value == fileName);
                        if (dmgEntry.Equals(default(KeyValuePair<string, string>)))
                        {
                            dmgEntry = _dicDmgExtra.FirstOrDefault(x => x.Value == fileName);
                        }

                        // A dmg's version source depends on where its name was found. Current maps
                        // use approved versions (versionSource 0), previous maps use v2 versions
                        // (versionSource 1), and download records use the latest vendor version
                        // (versionSource 2).
                        if (dmgEntry.Equals(default(KeyValuePair<string, string>)))
                        {
                            dmgEntry = _dicLastDmg.FirstOrDefault(x => x.Value == fileName);
                            if (!dmgEntry.Equals(default(KeyValuePair<string, string>)))
                            {
                                versionSource = 1;
                            }
                        }

                        if (dmgEntry.Equals(default(KeyValuePair<string, string>)))
                        {
                            dmgEntry = _dicLastDmgExtra.FirstOrDefault(x => x.Value == fileName);
                            if (!dmgEntry.Equals(default(KeyValuePair<string, string>)))
                            {
                                versionSource = 1;
                            }
                        }

                        // downloaded_dmg
                        if (dmgEntry.Equals(default(KeyValuePair<string, string>)))
                        {                                        
                            dmgEntry = _dicIpswIni_dmg.FirstOrDefault(x => x.Value == fileName);
                            if (!dmgEntry.Equals(default(KeyValuePair<string, string>)))
                            {
                                versionSource = 2;
                            }
                        }                        
                        if (dmgEntry.Equals(default(KeyValuePair<string, string>)))
                        {
                            dmgEntry = _dicIpswIni_dmg2.FirstOrDefault(x => x.Value == fileName);
                            if (!dmgEntry.Equals(default(KeyValuePair<string, string>)))
                            {
                                versionSource = 2;
                            }
                        }
                        if (!dmgEntry.Equals(default(KeyValuePair<string, string>)))
                        {
                            // Removing "_extra_1" lets an extra dmg's key be found in the version
                            // maps, which are keyed by model identifier.
                            string key = dmgEntry.Key.Replace("_extra_1", "");

                            string versionText = string.Empty;
                            if (versionSource == 0)
                            {
                                versionText = _dicLatestiOSVersion.ContainsKey(key) ? _dicLatestiOSVersion[key] : string.Empty;
                            }                                
                            else if (1 == versionSource)
                            {
                                versionText = _dicv2_iOSVersion.ContainsKey(key) ? _dicv2_iOSVersion[key] : string.Empty;
                            }
                            else
                            {
                                // Downloaded-record dmgs have no per-model version here, so they
                                // take the newest version seen during the last list load.
                                versionText = LatestAppleVersion;
                            }

                            if (!string.IsNullOrEmpty(versionText))
                            {
                                try
                                {
                                    Version _version = Version.Parse(versionText);
                                    versions.Add(new Tuple<Version, string, string>(_version, key, file));
                                }
                                catch (Exception ea) { }
                            }
                        }
                    }
                }

                // Distinct works on Version values, and sorting then reversing puts the newest
                // first.
                List<Version> versionList = versions.Select(tuple => tuple.Item1).Distinct().ToList();
                versionList.Sort();
                versionList.Reverse();

                IosSoftwareManager.model.IniFile ini4 = new IosSoftwareManager.model.IniFile(_ipswIni);
                // Checked models are read from ipsw.ini, not from the rows, so the count reflects
                // the last saved selection.
                List<string> checkedModels = ini4.GetSectionValuesAsList("checkbox")
                                                .Where(kv => string.Compare(kv.Value,"Yes",true) == 0)
                                                .Select(kvp => kvp.Key).ToList();
                foreach(var version in versionList)
                {
                    List<string> modelsOfVersion = new List<string>();
                    try
                    {
                        // Models are matched by text equal to version.ToString(), so a map value
                        // "17.1.0" matches only the version 17.1.0, not 17.1.
                        List<string> vendorModels = _diciOSDownloadIni.Where(kv => kv.Value.version == version.ToString()).Select(kv => kv.Key).ToList();
                        if (vendorModels != null && vendorModels.Count > 0)
                        {
                            modelsOfVersion = modelsOfVersion.Concat(vendorModels).Distinct().ToList();
                        }

                        List<string> approvedModels = _dicLatestiOSVersion.Where(kv => kv.Value == version.ToString()).Select(kv => kv.Key).ToList();
                        if (approvedModels != null && approvedModels.Count > 0)
                        {
                            modelsOfVersion = modelsOfVersion.Concat(approvedModels).Distinct().ToList();
                        }

                        List<string> v2Models = _dicv2_iOSVersion.Where(kv => kv.Value == version.ToString()).Select(kv => kv.Key).ToList();
                        if (v2Models != null && v2Models.Count > 0)
                        {
                            modelsOfVersion = modelsOfVersion.Concat(v2Models).Distinct().ToList();
                        }
                    }
                    catch (Exception ea) { }

                    int haveFilesCount = 0;
                    try
                    {
                        // For example, models {A,B,C} for a version with A and C checked give 2.
                        haveFilesCount = modelsOfVersion.Intersect(checkedModels).Count();
                    }
                    catch (Exception ea) { }

                    long fileSize = 0;
                    // Sizes of all files mapped to this version are added. A file that disappeared
                    // since the scan is skipped.
                    foreach (var _t in versions.FindAll(tuple => tuple.Item1.Equals(version)))
                    {
                        try
                        {
                            fileSize += new FileInfo(_t.Item3).Length;
                        }
                        catch (Exception ea) { }                        
                    }

                    VersionsOnPC.Add(string.Format("{0}  ({1} of {2})  {3}", version, haveFilesCount, modelsOfVersion.Count, ui_utillity.sizeToGBDisplay(fileSize)));
                }                
            }
            catch (Exception ea)
            {
                ui_utillity.logIt(string.Format("prepareVersionInfoOnPC :ex{0}",ea));
            }
        }

        /// <summary>
        /// The version list is rebuilt on every toggle, including when the toggle closes the menu.
        /// </summary>
        private void OpenMenu()
        {
            prepareVersionInfoOnPC();
            IsShowMask2 = !IsShowMask2;
            IsShowMenu = !IsShowMenu;
        }

        public void CloseMenu()
        {
            IsShowMask2 = false;
            IsShowMenu = false;
        }

        /// <summary>
        /// Refilters only when the row's previous status is not among the selected status filters.
        /// Filtering runs on a pool thread under the blocker.
        /// </summary>
        private async void itemStatusChange(VM_ipswItem item)
        {
            Boolean filerList = true;
            foreach (KeyValuePair<String, Object> kv in Vm_PrefrencePanelGroup.vm_status.SelectedItems)
            {
                states_check value;
                Enum.TryParse(kv.Key, out value);
                if (item.lastStatusCheck == value)
                {
                    filerList = false;
                    break;
                }
            }
            if (filerList)
            {
                IsShowBlocker = true;
                await Task.Run(() => { FilterList(); });
            }
        }

        /// <summary>
        /// async void because it is a command handler. The blocker comes down when FilterList
        /// assigns IpswList_Display.
        /// </summary>
        private async void IcommandFilterList()
        {
            IsShowBlocker = true;
            await Task.Run(() => { FilterList(); });
        }

        /// <summary>
        /// A row is shown only if it matches at least one selected entry in each of the five
        /// groups: category, model group, version, priority and status. A group with nothing
        /// selected hides every row. Runs on a pool thread and swaps in the finished list at the
        /// end.
        /// </summary>
        private void FilterList()
        {
            try
            {
                var tmp_IpswList_Display = new List<VM_ipswItem>();

                foreach (VM_ipswItem item in IpswList)
                {
                    bool category = false, priority = false, status = false, version = false, modelGroup = false;
                    foreach (KeyValuePair<String, Object> kv in Vm_PrefrencePanelGroup.vm_category.SelectedItems)
                    {
                        IosSoftwareManager.model.category selectedCategory;
                        // A key that fails to parse leaves the enum's default value, which is then
                        // compared like any other.
                        Enum.TryParse(kv.Key, out selectedCategory);
                        if (item.Category == selectedCategory)
                        {
                            category = true;
                            break;
                        }
                    }

                    foreach (KeyValuePair<String, Object> kv in Vm_PrefrencePanelGroup.vm_modelGroup.SelectedItems)
                    {
                        if (item.ModelGroup.ToString() == kv.Value.ToString())
                        {
                            modelGroup = true;
                            break;
                        }
                    }

                    foreach (KeyValuePair<String, Object> kv in Vm_PrefrencePanelGroup.vm_version.SelectedItems)
                    {
                        if (item.Version.ToString() == kv.Value.ToString())
                        {
                            version = true;
                            break;
                        }
                    }

                    foreach (KeyValuePair<String, Object> kv in Vm_PrefrencePanelGroup.vm_priority.SelectedItems)
                    {
                        IosSoftwareManager.model.priority _priority;
                        Enum.TryParse(kv.Key, out _priority);
                        if (item.Priority == (int)_priority)
                        {
                            priority = true;
                            break;
                        }
                    }

                    foreach (KeyValuePair<String, Object> kv in Vm_PrefrencePanelGroup.vm_status.SelectedItems)
                    {
                        states_check _state;
                        Enum.TryParse(kv.Key, out _state);
                        if (item.States_check == _state)
                        {
                            status = true;
                            break;
                        }
                    }

                    if (category && priority && status && version && modelGroup)
                    {
                        tmp_IpswList_Display.Add(item);
                    }
                }
                // A new list is assigned, not the temporary one, so the setter's change
                // notification refreshes the bound view.
                IpswList_Display = new List<VM_ipswItem>(tmp_IpswList_Display);
            }
            catch (Exception ea)
            {
                ui_utillity.logIt(string.Format("FilterList:{0}", ea));
            }
        }        

        /// <summary>
        /// Runs when a task reports 100% or an error. It removes the row from the queues (which
        /// releases recursiveDoingDownload), advances the batch copier, may clean old versions,
        /// ends the run if the queue is now empty, and refreshes the menu versions.
        /// </summary>
        void completeAnItem(VM_ipswItem item)
        {
            ui_utillity.logIt("completeAnItem . item ipsw:" + item.IpswName + ",item dmg:" + string.Join(",", item.DmgName));
            if (TotalDownloadQueue != null)
            {
                TotalDownloadQueue.Remove(item);
            }
            // 20230303 : 排除重複的下載

            if (ipswPoolForAvoidRepeatTask != null) { 
                ipswPoolForAvoidRepeatTask.Remove(item.IpswName); 
            }

            // 20230304 : 完成之後移除繼續下載的 Task 
            if (ListCurrentPriorityItems != null) { 
                ListCurrentPriorityItems.Remove(item);
            }

            // The copier counts finished files only while it shows its own download, and it turns
            // finished when the count reaches TotalFiles.
            if (!DownloadStation && _BatchCopier.WindowStatus == enum_BatchWindowStatus.downloading)
            {
                _BatchCopier.FinishFiles++;
                if (_BatchCopier.FinishFiles == _BatchCopier.TotalFiles)
                {
                    _BatchCopier.WindowStatus = enum_BatchWindowStatus.donwloadFinish;
                }
            }

            // 20230310:在完成時，檢查是否ok
            deleteOldVersionAfterDownloadComplete(item);
            // reCheckFileExist calls AllDownloadComplete when TotalDownloadQueue is empty.
            reCheckFileExist();

            prepareVersionInfoOnPC();
        }

        /// <summary>
        /// Unlike doTask_CleanOldFiles, this cleans even while other downloads are running. It
        /// needs only auto remove on and LOT not running.
        /// </summary>
        void deleteOldVersionAfterDownloadComplete(VM_ipswItem item)
        {
            ui_utillity.logIt("deleteOldVersionAfterDownloadComplete " + item.identifier);
            if (_isAutoRemove && !ui_utillity.isLOTRunning())
            {
                new CleanUpOldFiles(IpswList).DoCleanUp(_isKeepOnlyNewest);
            }
        }
  

        /// <summary>
        /// Extraction is the last step of an item. Removing the row from the current bucket lets
        /// the next download start while its dmgs are still being extracted, and it stays in
        /// TotalDownloadQueue until completion.
        /// </summary>
        void handleStartExtractDMG(VM_ipswItem item)
        {
            ui_utillity.logIt("handleStartExtractDMG . item ipsw:" + item.IpswName + ",item dmg:" + string.Join(",", item.DmgName));
            // 20230304 : 完成之後移除繼續下載的 Task 
            if (ListCurrentPriorityItems != null)
            {
                ListCurrentPriorityItems.Remove(item);
            }
        }

        /// <summary>
        /// Colours each row against the given folder and sets downloaded when DmgPath holds all its
        /// files. outDate needs a different previous ipsw name with both that ipsw and all previous
        /// dmgs present. In any other case the state is not changed.
        /// </summary>
        private void getSourceState(string path)
        {

            foreach (VM_ipswItem item in IpswList)
            {
                bool status = checkFileExist(path, item);
                if (status)
                {
                    item.CheckBox_Color = checkBox_Color.Blue;
                }
                else
                {
                    item.CheckBox_Color = checkBox_Color.Red;
                }

                // ipsw file exist
                bool isIpswExist = File.Exists(Path.Combine(Pram.DmgPath, item.IpswName));

                bool isDmgExist = true;
                for (int i = 0; i < item.DmgName.Count; i++)
                {
                    if (!File.Exists(Path.Combine(Pram.DmgPath, item.DmgName[i])))
                    {
                        isDmgExist = false;
                        break;
                    }

                }

                if (isIpswExist & isDmgExist)
                {
                    item.States_check = states_check.downloaded;
                }
                else
                {
                    if (item.lastIpsw != item.IpswName)
                    {
                        bool isOldIpswExist = checkOldipswfileExist(Pram.DmgPath, item.lastIpsw);
                        // The previous dmg set counts here only when the previous ipsw exists too.
                        // FileExistForStatus accepts either one.
                        if (isOldIpswExist)
                        {
                            isOldIpswExist = checkOldDmgfileExist(Pram.DmgPath, item.lastDmg);
                        }

                        if (isOldIpswExist)
                        {
                            item.States_check = states_check.outDate;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// true starts a task for the row: a URL download on a cloud station, or a folder copy on a
        /// distribution station. It then attaches the progress, speed, time, error, extraction and
        /// on-hold events and runs it. false only cancels the row's task.
        /// </summary>
        protected void doDownload(VM_ipswItem item, bool ModeDownloadOrPause)
        {
            // The row leaves the waiting list in both modes, so it no longer adds to the
            // remaining-time estimate.
            List_RemainFiles.Remove(item);
            if (ModeDownloadOrPause)
            {
                // Without enough free space the item is put on hold, whatever doSaveAll set.
                if (!IsSpaceAvaliable())
                {
                    item.onHoldIfLOTRunning = true;

                }
                if (DownloadStation)
                {
                    ui_utillity.logIt("doDownload :" + item.IpswName + " in cloud mode");
                    item.Task = new DownloadIpswTask(item.IpswUrl, item.IpswName, item.identifier, item.Size, item.onHoldIfLOTRunning, item.downloadRestriction);

                    
                }
                else
                {
                    
                    // 20230223 : Only do action when checkbox color is blue
                    if (item.CheckBox_Color == checkBox_Color.Blue)
                    {
                        string srcPath = string.Empty;
                        // The import folder is used as the source only while an import is pending
                        // and the import dialog has a folder.
                        if (_isDoingImportFile && !string.IsNullOrEmpty(_ImportFiles.PathDistribution))
                        {
                            srcPath = _ImportFiles.PathDistribution;
                        }
                        else
                        {
                            srcPath = this.PathDistribution;
                        }
                        ui_utillity.logIt("doDownload :" + item.IpswName + " in distribution mode. Source is " + srcPath);
                        List<string> ipswNames = new List<string>();
                        ipswNames.Add(item.IpswName);
                        List<string> dmgNames = new List<string>();
                        dmgNames.AddRange(item.DmgName);

                        // Unless only the newest version is kept, the previous version's ipsw and
                        // dmgs are copied too, and only when all of them exist in the source.
                        if (!_isKeepOnlyNewest)
                        {
                            bool _oldIpswExistInSrc = System.IO.File.Exists(
                                                                     System.IO.Path.Combine(srcPath, item.lastIpsw)
                                                                    );
                            bool _allOldDmgsExistInSrc = true;
                            foreach (string _dmgName in item.lastDmg)
                            {
                                if (!System.IO.File.Exists(System.IO.Path.Combine(srcPath, _dmgName)))
                                {
                                    _allOldDmgsExistInSrc = false;
                                    break;
                                }
                            }
                            if (_oldIpswExistInSrc && _allOldDmgsExistInSrc)
                            {
                                ipswNames.Add(item.lastIpsw);
                                // Union drops dmg names present in both lists, so a shared dmg is
                                // copied once.
                                dmgNames = dmgNames.Union(item.lastDmg).ToList();
                            }
                        }

                        item.Task = new DistributionIpswTask(ipswNames, dmgNames, srcPath, IosSoftwareManager.model.Pram.DmgPath, item.onHoldIfLOTRunning);
                    }
                }

                // The task reports percent text. "50" becomes 0.5 and "100" reaches 1, which
                // completes the item.
                item.Task.updateUiProgress += (progress) =>
                {
                    if (!string.IsNullOrEmpty(progress))
                    {
                        item.Progress = Convert.ToDouble(progress) / 100.0;
                        if (item.Progress >= 1)
                        {
                            completeAnItem(item);

                        }

                    }
                };
                item.Task.updateUiDownloadSpeed += (Speed) =>
                {
                    if (!string.IsNullOrEmpty(Speed))
                    {
                        // The reported number is divided by 1024 for display. On a cloud station
                        // with a cap, the shown speed is clamped to MaxBandwidth: a reported 20480
                        // shows 20, or 10 with a cap of 10. The actual limit is whatever the task
                        // received in downloadRestriction.
                        item.DownloadSpeed = Convert.ToDouble(Speed) / 1024.0;
                        
                        // 20221229 : 頻寬控制
                        try
                        {
                            if (DownloadStation && !BandwidthNoRestrction)
                            {
                                if (item.DownloadSpeed > double.Parse(MaxBandwidth))
                                {
                                    item.DownloadSpeed = double.Parse(MaxBandwidth);
                                }
                            }
                        }
                        catch (Exception ea) { }
                        
                    }
                };
                item.Task.updateUiEstimatedTime += (sec) =>
                {
                    if (!string.IsNullOrEmpty(sec))
                    {
                        // Estimates come as seconds in text form and feed the remaining-time
                        // totals on the next progress tick.
                        item.EstimatedTime = Convert.ToInt64(sec);
                    }
                };
                // An error is treated as a finished attempt: the row goes back to Closed, is added
                // to the report's missing list, and completeAnItem moves the queue on.
                item.Task.handleDownloadError += (error) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        ui_utillity.logIt("[doDownload] updateError: " + error);
                        item.States_check = states_check.Closed;
                        MissingItem missingItemTemp = new MissingItem(item.ModelGroup, item.IpswName, item.SizeForDisplay);
                        _downloadReport.IpswMissingItems.Add(missingItemTemp);
                        completeAnItem(item);
                    }
                };
                item.Task.startExtractDMG += () =>
                {
                    handleStartExtractDMG(item);
                };
                // Records the ipsw and its main dmg in ipsw.ini under this row, and under every
                // row sharing the same ipsw name, so rows that received the shared file also count
                // as downloaded.
                item.Task.updateLargestDmg += (ipsw, dmg) =>
                {
                    ui_utillity.logIt("handleUpdateLargestDmg " + ipsw +" "+ dmg);


                    if (!string.IsNullOrEmpty(ipsw) && !string.IsNullOrEmpty(dmg))
                    {
                        try
                        {
                            IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                            ini.WriteValue("ipsw", item.identifier, ipsw);
                            ini.WriteValue("dmg", item.identifier, dmg);

                            foreach (VM_ipswItem _v_Item in IpswList)
                            {
                                if (!string.IsNullOrEmpty(_v_Item.IpswName) && _v_Item.IpswName.Equals(ipsw))
                                {
                                    _v_Item.downloadedIpsw = ipsw;
                                    _v_Item.downloadedDmg.Clear();
                                    _v_Item.downloadedDmg.Add(dmg);
                                    ini.WriteValue("ipsw", _v_Item.identifier, ipsw);
                                    ini.WriteValue("dmg", _v_Item.identifier, dmg);
                                }
                            }
                            foreach (VM_ipswItem _v_Item in IpswList_Display)
                            {
                                if (!string.IsNullOrEmpty(_v_Item.IpswName) && _v_Item.IpswName.Equals(ipsw))
                                {
                                    _v_Item.downloadedIpsw = ipsw;
                                    _v_Item.downloadedDmg.Clear();
                                    _v_Item.downloadedDmg.Add(dmg);
                                }
                            }
                        }catch(Exception ea) { }
                    }
                };
                
                // The tag is the ipsw.ini section name for an additional dmg, and each name is
                // added once to a row's downloadedDmg.
                item.Task.updateOtherDmg += (tag, ipsw, dmg) =>
                {
                    ui_utillity.logIt("handleUpdateOtherDmg " + tag + " " + ipsw + " " + dmg);


                    if (!string.IsNullOrEmpty(tag) && !string.IsNullOrEmpty(ipsw) && !string.IsNullOrEmpty(dmg))
                    {
                        try
                        {
                            IosSoftwareManager.model.IniFile ini = new IosSoftwareManager.model.IniFile(_ipswIni);
                            ini.WriteValue("ipsw", item.identifier, ipsw);
                            ini.WriteValue(tag, item.identifier, dmg);

                            foreach (VM_ipswItem _v_Item in IpswList)
                            {
                                if (!string.IsNullOrEmpty(_v_Item.IpswName) && _v_Item.IpswName.Equals(ipsw))
                                {
                                    _v_Item.downloadedIpsw = ipsw;
                                    if (_v_Item.downloadedDmg.FindIndex(c => c == dmg) == -1)
                                    {
                                        _v_Item.downloadedDmg.Add(dmg);
                                    }
                                    ini.WriteValue("ipsw", _v_Item.identifier, ipsw);
                                    ini.WriteValue(tag, _v_Item.identifier, dmg);
                                }
                            }
                            foreach (VM_ipswItem _v_Item in IpswList_Display)
                            {
                                if (!string.IsNullOrEmpty(_v_Item.IpswName) && _v_Item.IpswName.Equals(ipsw))
                                {
                                    _v_Item.downloadedIpsw = ipsw;
                                    if (_v_Item.downloadedDmg.FindIndex(c => c == dmg) == -1)
                                    {
                                        _v_Item.downloadedDmg.Add(dmg);
                                    }
                                }
                            }
                        }catch (Exception ea) { }
                    }
                };
                // The space alert and its 8-hour reminder appear only when no reminder is active,
                // which the null field shows. handleDownloadStart below stops the reminder.
                item.Task.handleDownloadOnHold += () =>
                {
                    if (_remindDownloadAlert2Timer == null)
                    {
                        showNoSpaceForDownloadAlert2();
                        startRemindDownloadAlert2Timer();
                    }
                };
                item.Task.handleDownloadStart += () =>
                {
                    stopRemindDownloadAlert2Timer();
                };
                try
                {
                    // 20230223 : 設定進入下載狀態
                    IsMainWinDownloading = true;
                    // The flag is raised again here because the loop may be starting an item after
                    // a cancel lowered it.
                    item.Task.runDownload();
                }catch(Exception ea)
                {
                    ui_utillity.logIt("doDownload runDownload" + ea.ToString());
                }
                // A pause pressed while the task was starting is honoured by cancelling at once,
                // and the download date is not stamped.
                if (IsAllPauseDownload)
                {
                    ui_utillity.logIt("doDownload IsAllPauseDownload");
                    item?.Task.cancelDownload();
                    return;
                }
                LastDownloadDate = DateTime.Now;
                ui_utillity.logIt("doDownload LastDownloadDate" + LastDownloadDate.ToString());
            }
            else
            {
                // Rows that never got a task, such as red rows on a distribution station, are
                // skipped and only logged.
                if (item.Task != null)
                {
                    item.Task.cancelDownload();
                }
                ui_utillity.logIt(string.Format("cancelDownload ipsw:{0}  model:{1}", item.IpswName, item.ModelGroup));
            }
        }

        /// <summary>
        /// True while downloading, or while an import is pending and nothing is downloading.
        /// </summary>
        bool IsCancelEnable()
        {
            if (IsDoingImportFile && !IsMainWinDownloading)
                return true;
            if (IsMainWinDownloading)
                return true;
            return false;
        }

        bool Get_IsMainWinDownloading()
        {
            return IsMainWinDownloading;
        }

        bool Get_IsMainWinNotDownloading()
        {            
            return !IsMainWinDownloading;
        }

        /// <summary>
        /// Import and batch copy are offered only on a distribution station with no download
        /// running.
        /// </summary>
        bool Get_isDistributionManagerEnable()
        {
            if (!IsMainWinDownloading && !DownloadStation)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Used for commands that are always available, such as the menu and the filter.
        /// </summary>
        bool CanClick()
        {
            return true;
        }
    }
}
