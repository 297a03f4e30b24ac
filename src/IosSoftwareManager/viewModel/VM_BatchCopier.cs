/*
 * Backs a batch download window. Ticking the iPhone, iPad or iPod box re-sums the sizes of
 * blue-marked items in the list given to the constructor. Storing that sum in SelectedFileSize
 * compares it with AvaliableSpace and sets NoAvaliableSpace. CanDistribution allows distribution
 * only when space suffices and a family is ticked; that command and the close and cancel commands
 * just raise events for the window's owner. Progress comes back through TotalDownloadPercentage,
 * RemainTime, EstimateTime and the file counters. Set AvaliableSpace before any tick changes,
 * because only the size setter refreshes NoAvaliableSpace.
 */
using IosSoftwareManager.model;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;

namespace IosSoftwareManager.viewModel
{
    /// <summary>
    /// 批次版本下載的視窗內的ViewModel
    /// </summary>
    public class VM_BatchCopier : ViewModelBase
    {
        /// <summary>
        /// CaculateSelectedSize reads this list on every tick change, and BatchDistribution checks
        /// its Count before raising the distribution event.
        /// </summary>
        public List<VM_ipswItem> IpswList;                          // 勾選下載的版本列表
        public List<VM_ipswItem> selectedIpsws;

        /// <summary>
        /// The caller's list reference is stored rather than copied, so items the caller changes
        /// later are seen at the next size recalculation.
        /// </summary>
        public VM_BatchCopier(List<VM_ipswItem> items)
        {
            IpswList = items;
        }

        #region calling event

        /// <summary>
        /// Each read builds a fresh command object that pairs BatchDistribution with
        /// CanDistribution as its guard.
        /// </summary>
        public ICommand IcommandDistribution 
        {
            get 
            {
                return new RelayCommand(BatchDistribution, CanDistribution);
            }
        }

        // 按下關掉按鈕後
        public ICommand IcommandCloseThis
        {
            get
            {
                // Closing is always permitted; complete only raises delegateClose, so the owner
                // decides what closing does.
                return new RelayCommand(complete, alwayTrue);
            }
        }

        /// <summary>
        /// 按下取消的按鈕
        /// </summary>
        public ICommand IcommandCancelCopy
        {
            get
            {
                // Cancelling is always permitted and only raises delegateCancelCopy; no state here
                // is reset.
                return new RelayCommand(cancelCopy, alwayTrue);
            }
        }

        #endregion

        #region event-function
        /// <summary>
        /// 是否可以允許批次決定
        /// </summary>
        private bool CanDistribution()
        {
            // 沒空間直接不能下載
            if (NoAvaliableSpace)
            {
                // NoAvaliableSpace is refreshed only when SelectedFileSize is assigned, so this
                // check reflects the last tick change, not a later change to AvaliableSpace.
                return false;
            }

            // 沒勾選設備也不能下載
            if (!IsIphoneCheck && !IsIpadCheck && !IsIpodCheck)
            {
                // With all three families unticked the selected size is 0, but distribution is
                // still refused.
                return false;
            }
            return true;
        }

        private bool alwayTrue()
        {
            return true;
        }
        
        /// <summary>
        /// Besides answering, this pins TotalDownloadPercentage to 1 once finished; the status is
        /// no longer downloading, so that assignment does not trigger the status switch again.
        /// </summary>
        private bool CanComplete()
        {
            if (this.WindowStatus == enum_BatchWindowStatus.donwloadFinish)
            {
                this.TotalDownloadPercentage = 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 批次下載包系統版本的委派程序
        /// </summary>
        private void BatchDistribution()
        {
            // An empty list is checked here but not by CanDistribution, so the command can run and
            // do nothing.
            if(IpswList.Count > 0 && !NoAvaliableSpace)
            {
                // Both counters are reset before the event fires, so the handler starts counting
                // from zero.
                FinishFiles = 0;
                TotalFiles = 0;
                // With no subscriber the null-conditional call does nothing; LastestVersion is
                // passed even when IsLastestVersionCheck is false.
                delegateBatchDistribution?.Invoke(IsIphoneCheck, IsIpadCheck, IsIpodCheck,IsLastestVersionCheck,LastestVersion);
            }
        }

        /// <summary>
        /// 完成頁面檢查釋放
        /// </summary>
        private void complete()
        {
            delegateClose?.Invoke();
        }

        /// <summary>
        /// 取消動作
        /// </summary>
        private void cancelCopy()
        {
            delegateCancelCopy?.Invoke();
        }
        #endregion

        #region calling delegate

        /// <summary>
        /// Signature of the distribution event: the three family ticks, the latest-version flag and
        /// the version to compare against.
        /// </summary>
        public delegate void BatchEvent(bool iphone, bool ipad, bool ipod, bool isLastestVersionCheck, Version version);
        public event BatchEvent delegateBatchDistribution;

        public delegate void CloseEvent();
        public event CloseEvent delegateClose;

        /// <summary>
        /// Reuses the parameterless CloseEvent signature, so cancel handlers take no arguments
        /// either.
        /// </summary>
        public event CloseEvent delegateCancelCopy;
        #endregion

        #region Property

        #region RemainTime
        private long _remainTime;
        /// <summary>
        /// 剩餘時間int
        /// </summary>
        public long RemainTime
        {
            get { return _remainTime; }
            set 
            {
                // The display string below is derived from this value on every set, so text
                // assigned straight to RemainTime_display lasts only until the next set.
                _remainTime = value;
                // Whole hours include the days, so 90000 seconds (25 h) shows as "25:00:00".
                var ts = TimeSpan.FromSeconds(value);
                RemainTime_display = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
            }
        }
        
        /// <summary>
        /// 剩餘時間用的字串
        /// </summary>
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
                // Raises the change notification for bound views; RemainTime itself raises none.
                NotifyPropertyChanged("RemainTime_display");
            }
        }
        #endregion
        
        #region IsIphoneCheck
        private bool _isIphoneCheck;
        /// <summary>
        /// 看看是不是有勾選Iphone被勾選
        /// </summary>
        public bool IsIphoneCheck
        {
            get { return _isIphoneCheck; }
            set 
            {                
                _isIphoneCheck = value;
                NotifyPropertyChanged("IsIphoneCheck");
                // Recomputing here also refreshes NoAvaliableSpace through the SelectedFileSize
                // setter, which re-gates CanDistribution.
                SelectedFileSize = CaculateSelectedSize();
            }
        }
        #endregion

        #region IsIpadCheck
        private bool _isIpadCheck;
        /// <summary>
        /// 看看是不是有勾選Ipad被勾選
        /// </summary>
        public bool IsIpadCheck
        {
            get { return _isIpadCheck; }
            set
            {
                _isIpadCheck = value;
                NotifyPropertyChanged("IsIpadCheck");
                // Same chain as the iPhone tick: re-sum, then a space comparison inside
                // SelectedFileSize.
                SelectedFileSize = CaculateSelectedSize();
            }
        }
        #endregion

        #region IsIpodCheck
        private bool _isIpodCheck;
        /// <summary>
        /// 看看是不是有勾選IpadTouch被勾選
        /// </summary>
        public bool IsIpodCheck
        {
            get { return _isIpodCheck; }
            set
            {
                _isIpodCheck = value;
                NotifyPropertyChanged("IsIpodCheck");
                // Same chain again for the iPod family.
                SelectedFileSize = CaculateSelectedSize();
            }
        }

        /// <summary>
        /// Sums Size over IpswList for the ticked families, counting only items whose
        /// CheckBox_Color is Blue. With no family ticked the result is 0 and the list is not
        /// read.
        /// </summary>
        private double CaculateSelectedSize()
        {
            double rev = 0;
            if(IsIphoneCheck || IsIpadCheck || IsIpodCheck)
            {
                // Example: with iPhone and iPad ticked and blue items iPhone 5.0, iPad 4.5 and
                // iPod 3.0, the sum is 9.5.
                foreach(VM_ipswItem item in IpswList)
                {
                    if(item.CheckBox_Color == checkBox_Color.Blue)
                    {
                        if (IsIphoneCheck && item.Category == category.iPhone)
                        {
                            rev += item.Size;
                        }
                        if (IsIpadCheck && item.Category == category.iPad)
                        {
                            rev += item.Size;
                        }
                        if (IsIpodCheck && item.Category == category.iPod)
                        {
                            rev += item.Size;
                        }
                    }
                }
            }
            return rev;
        }
        #endregion

        #region IsLastestVersionCheck
        private bool _isLastestVersionCheck;
        public bool IsLastestVersionCheck
        {
            get { return _isLastestVersionCheck; }
            set
            {
                _isLastestVersionCheck = value;
                NotifyPropertyChanged("IsLastestVersionCheck");
                
            }
        }
        #endregion

        #region LastestVersion
        private Version _lastestVersion;
        public Version LastestVersion
        {
            get { return _lastestVersion; }
            set
            {
                _lastestVersion = value;
                NotifyPropertyChanged("LastestVersion");

            }
        }
        #endregion
        #region AvaliableSpace
        /// <summary>
        /// 選到的空間(GB)
        /// </summary>
        private double _selectedFileSize;
        public double SelectedFileSize
        {
            get { return _selectedFileSize; }
            set 
            {
                _selectedFileSize = value;
                // The ulong space converts to double for this comparison. Selected 12.5 against 10
                // available sets the flag; an equal size counts as enough.
                if(SelectedFileSize > AvaliableSpace)
                {
                    NoAvaliableSpace = true;
                }
                else
                {
                    NoAvaliableSpace = false;
                }
                NotifyPropertyChanged("SelectedFileSize");
            }
        }
        /// <summary>
        /// 放置ipsw folder的硬碟剩餘空間(GB)
        /// </summary>
        private ulong _avaliableSpace;
        public ulong AvaliableSpace
        {
            get { return _avaliableSpace; }
            set 
            {
                // This setter does not re-run the size comparison, so NoAvaliableSpace keeps its
                // old value until a tick changes.
                _avaliableSpace = value; NotifyPropertyChanged("AvaliableSpace");
                // AvaliableSpace_display is computed on read, so it needs its own notification
                // here for bound views to refresh.
                NotifyPropertyChanged("AvaliableSpace_display");
            }
        }

        public string AvaliableSpace_display
        {
            get 
            {
                // Formats the raw field through the shared size helper each time it is read.
                return utillity.ui_utillity.sizeToGBDisplay(this._avaliableSpace);
            }
        }
        #endregion
        #region noAvaliableSpace

        /// <summary>
        /// 沒有足夠的空間
        /// </summary>
        private bool _noAvaliableSpace;
        public bool NoAvaliableSpace
        {
            get { return _noAvaliableSpace; }
            set
            {
                _noAvaliableSpace = value;
                NotifyPropertyChanged("NoAvaliableSpace");
            }
        }

        #endregion

        #region IsEnoughSpace
        /// <summary>
        /// 是否有足夠的空間
        /// </summary>
        private bool _isEnoughSpace = true;
        /// <summary>
        /// Starts true and changes only when assigned; nothing in this class derives it from
        /// NoAvaliableSpace.
        /// </summary>
        public bool IsEnoughSpace
        {
            get { return _isEnoughSpace; }
            set
            {
                _isEnoughSpace = value;
                NotifyPropertyChanged("IsEnoughSpace");
            }
        }
        #endregion

        #region TotalDownloadPercentage
        private double _totalDownloadPercentage;
        /// <summary>
        /// 總下載完成度(百分比轉成小數點下一位)
        /// </summary>
        public double TotalDownloadPercentage
        {
            get { return _totalDownloadPercentage; }
            set
            {
                // Only the downloading state moves to donwloadFinish, for example on a value of
                // 1.0. The status is changed before the value is stored, so the WindowStatus
                // notification is raised first.
                if (this.WindowStatus == enum_BatchWindowStatus.downloading && value >= 1)
                {
                    this.WindowStatus = enum_BatchWindowStatus.donwloadFinish;
                }
                _totalDownloadPercentage = value;
                NotifyPropertyChanged("TotalDownloadPercentage");
            }
        }
        #endregion

        #region EstimateTime
        /// <summary>
        /// 估計終止時間
        /// </summary>
        private long _estimateTime;
        /// <summary>
        /// 估計時間(sec)
        /// </summary>
        public long EstimateTime
        {
            get { return _estimateTime; }
            set 
            {               
                _estimateTime = value;
                var ts = TimeSpan.FromSeconds(value);
                string hour, minute, second;
                // Labels come from application resources; a key that is not found falls back to
                // the plain English word.
                hour = (string)Application.Current.TryFindResource("hours") ?? "hours";
                minute = (string)Application.Current.TryFindResource("minutes") ?? "minutes";
                second = (string)Application.Current.TryFindResource("seconds") ?? "seconds";

                // At an hour or more, seconds are dropped, e.g. 3725 s shows as "01 hours 02
                // minutes". Days count as hours, e.g. 90000 s shows as "25 hours 00 minutes".
                if (ts.TotalHours >= 1)
                {
                    EstimateTime_display =
                    string.Format("{0:D2} " + hour + " {1:D2} " + minute, (int)ts.TotalHours, ts.Minutes);
                    return;
                }
                else if (ts.Hours < 1 && ts.Minutes < 60)
                {
                    EstimateTime_display =
                    string.Format("{0:D2} " + minute + " {1:D2} " + second, ts.Minutes, ts.Seconds);
                    return;
                }
            }
        }

        /// <summary>
        /// 估計終止時間字串
        /// </summary>
        private string _estimateTime_display = "...";
        /// <summary>
        /// 估計時間字串
        /// </summary>
        public string EstimateTime_display
        {
            get { return _estimateTime_display; }
            set 
            {                
                _estimateTime_display = value;
                NotifyPropertyChanged("EstimateTime_display");
            }
        }
        #endregion

        #region TotalFiles
        private int _totalFiles;
        /// <summary>
        /// 要下載的總檔案
        /// </summary>
        public int TotalFiles
        {
            get { return _totalFiles; }
            // Reset to 0 by BatchDistribution just before the distribution event is raised.
            set { _totalFiles = value; NotifyPropertyChanged("TotalFiles"); }
        }
        #endregion

        #region FinishFiles

        private int _finishFiles;
        /// <summary>
        /// 下載完成的檔案，用來知道集合全部檔案們是否下載完成
        /// </summary>
        public int FinishFiles
        {
            get { return _finishFiles; }
            // Also reset to 0 by BatchDistribution; other values come from callers.
            set { _finishFiles = value; NotifyPropertyChanged("FinishFiles"); }
        }
        #endregion

        #region WindowStatus

        private enum_BatchWindowStatus _windowStatus;
        /// <summary>
        /// 批次下載完成的狀態
        /// </summary>
        public enum_BatchWindowStatus WindowStatus
        {
            get { return _windowStatus; }
            // The only transition made inside this class is downloading to donwloadFinish, in the
            // TotalDownloadPercentage setter.
            set { _windowStatus = value; NotifyPropertyChanged("WindowStatus"); }
        }
        #endregion
        #endregion
    }
}
