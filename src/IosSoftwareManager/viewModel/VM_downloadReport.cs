/*
 * Holds the figures for a download report: date, overall percentage, remaining time, status,
 * counts of selected, successful and failed files, and a list of missing items with model, file
 * name and size. Other code sets all these values; the only action here is the continue command,
 * which is always enabled and raises delegateContinue when a listener is attached.
 */
using IosSoftwareManager.model;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace IosSoftwareManager.viewModel
{
    internal class VM_downloadReport : ViewModelBase
    {
        /// <summary>
        /// A report starts with no status until the caller sets one.
        /// </summary>
        private model_downloadReport.reportStatus _reportStatus = model_downloadReport.reportStatus.noStatus;

        public delegate void ReportEvent();
        public event ReportEvent delegateContinue;
        /// <summary>
        /// A new RelayCommand is built on every read; CanDownload always allows it.
        /// </summary>
        public ICommand IcommandDownloadContinue
        {
            get
            {
                return new RelayCommand(DownloadContinue, () => CanDownload());
            }
        }

        /// <summary>
        /// The list must exist before the view binds to it; callers fill it, since nothing here
        /// adds items.
        /// </summary>
        public VM_downloadReport()
        {
            IpswMissingItems = new ObservableCollection<MissingItem>();
        }

        private DateTime _downloadDate;

        public DateTime DownloadDate
        {
            get { return _downloadDate; }
            set
            {
                _downloadDate = value;
                NotifyPropertyChanged("DownloadDate");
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
                NotifyPropertyChanged("TotalDownloadPercentage");
            }
        }

        private long _remainTime;

        public long RemainTime
        {
            get
            {
                return _remainTime;
            }
            // Formats seconds as hh:mm:ss, e.g. 90 gives 00:01:30. Days count as hours.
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


        public model_downloadReport.reportStatus ReportStatus
        {
            get { return _reportStatus; }
            set
            {
                _reportStatus = value;
                NotifyPropertyChanged("ReportStatus");
            }
        }

        private int _selectedFiles;

        public int SelectedFiles
        {
            get
            {
                return _selectedFiles;
            }
            set
            {
                _selectedFiles = value;
                NotifyPropertyChanged("SelectedFiles");
            }
        }

        private int _sucessFiles;

        public int SucessFiles
        {
            get
            {
                return _sucessFiles;
            }
            set
            {
                _sucessFiles = value;
                NotifyPropertyChanged("SucessFiles");
            }
        }

        private int _failFiles;

        public int FailFiles
        {
            get
            {
                return _failFiles;
            }
            set
            {
                _failFiles = value;
                NotifyPropertyChanged("FailFiles");
            }
        }

        public ObservableCollection<MissingItem> IpswMissingItems { get; set; }

        /// <summary>
        /// One row of the missing list; the size is stored as display text, not as a number.
        /// </summary>
        public class MissingItem
        {

            public MissingItem(string _itemModel, string _itemFileName,string _itemSize)
            {
                itemModel = _itemModel;
                itemFileName = _itemFileName;
                itemSize= _itemSize;
            }
            public string itemModel { get; set; }
            public string itemFileName { get; set; }
            public string itemSize { get; set; }
        }
        private bool CanDownload()
        {
            return true;
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void DownloadContinue()
        {
            if (delegateContinue != null)
            {
                delegateContinue();
            }
        }
    }
}
