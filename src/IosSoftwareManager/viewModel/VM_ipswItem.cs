/*
 * Represents one firmware entry in the download list: its file names, version, size, URL,
 * category, priority, check state, download status and progress, with links to its task and the
 * main view model. Setting IpswName derives Category from the name. Setting Progress to 1 or more
 * marks the entry downloaded, and setting any other status resets Progress to 0. Check and status
 * changes are passed to listeners through selectionChange and statusChange. DmgName returns the
 * downloaded image names instead of the planned ones once the downloaded IPSW matches the current
 * one.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using IosSoftwareManager.DownloadUtility;
using IosSoftwareManager.model;
using IosSoftwareManager.utillity;

namespace IosSoftwareManager.viewModel
{
    public  class VM_ipswItem : ViewModelBase
    {
        /// <summary>
        /// The item argument is optional: IsCheck calls selectionChange with none, so it arrives as
        /// null, while States_check passes this item.
        /// </summary>
        public delegate void SpecficChange(VM_ipswItem item= null);
        public SpecficChange selectionChange;
        public SpecficChange statusChange;
        private bool _CheckBoxEnable = true;
        private bool _isMainWinDownloaing;
        /// <summary>
        /// While the main window is downloading, the checkbox is disabled, and it is enabled again
        /// when this turns false.
        /// </summary>
        public bool IsMainWinDownloading
        {
            get { return _isMainWinDownloaing; }
            set {
                _isMainWinDownloaing = value;
                CheckBoxEnable = !value;
                NotifyPropertyChanged("IsMainWinDownloading"); 
            }
        }
        public bool CheckBoxEnable
        {
            get
            {
                return _CheckBoxEnable;
            }
            set
            {
                _CheckBoxEnable = value;
                NotifyPropertyChanged("CheckBoxEnable");
            }
        }
        private category _category;

        public category Category
        {
            get { return _category; }
            set { _category = value;NotifyPropertyChanged("Category"); }
        }
        /// <summary>
        /// Uses the category name as a key into the application resources; TextChange raises its
        /// notice so bindings read it again after the resources change.
        /// </summary>
        public string CatagoryLanguage => (string)System.Windows.Application.Current.Resources[Category.ToString()];


        private string _modelGroup;

        public string ModelGroup
        {
            get { return _modelGroup; }
            set { _modelGroup = value;NotifyPropertyChanged("ModelGroup"); }
        }

        private priority _priority = priority.Normal;
        /// <summary>
        /// Any value other than 0 or 1 is stored as High, so both 5 and -1 become High; the getter
        /// returns the enum's integer value.
        /// </summary>
        public int Priority
        {
            get
            {
                return (int)_priority;
            }
            set
            {
                if(value == 0)
                {
                    _priority = priority.Low;
                }else if(value == 1)
                {
                    _priority = priority.Normal;
                }
                else
                {
                    _priority = priority.High;
                }
                NotifyPropertyChanged("Priority"); 
            }
        }

        /// <summary>
        /// Returns the localized text for a resource key, or the key itself when no resource
        /// matches.
        /// </summary>
        private string TranslatePrioritySet(string input)
        {
            return (string)System.Windows.Application.Current.TryFindResource(input) ?? input;
        }

        private checkBox_Color _checkBox_Color;

        public checkBox_Color CheckBox_Color
        {
            get { return _checkBox_Color; }
            set { _checkBox_Color = value; NotifyPropertyChanged("CheckBox_Color"); }
        }

        private states_check _states_check;

        public states_check States_check
        {
            get { return _states_check; }
            // Stores the previous status in lastStatusCheck before replacing it. Every status
            // except downloaded resets Progress to 0. statusChange fires only when the status
            // actually changes, after the property notice.
            set
            {
                lastStatusCheck = _states_check;
                _states_check = value;
                if (_states_check != states_check.downloaded)
                {
                    Progress = 0;
                }
                NotifyPropertyChanged("States_check");
                if (lastStatusCheck != _states_check)
                {
                    statusChange?.Invoke(this);
                }
            }
        }

        public states_check lastStatusCheck;

        Version _version;
        public Version Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value; 
                NotifyPropertyChanged("Version");
            }
        }



        /// <summary>
        /// Image names recorded for the last and for the downloaded IPSW; DmgName returns
        /// downloadedDmg once downloadedIpsw matches IpswName.
        /// </summary>
        public List<string> lastDmg = new List<string>();
        public List<string> downloadedDmg = new List<string>();

        private List<string> _dmgName = new List<string>();

        public List<string> DmgName
        {
            get {
                // Example: if downloadedIpsw equals IpswName and downloadedDmg has two names,
                // those two are returned; otherwise the list set through the setter is returned.
                // The setter replaces only that planned list.
                if (!string.IsNullOrEmpty(downloadedIpsw) && !string.IsNullOrEmpty(IpswName) && downloadedIpsw.Equals(IpswName) && downloadedDmg.Count > 0)
                {
                    return downloadedDmg;
                }
                else
                {
                    return _dmgName;
                }
            }
            set { _dmgName = value;NotifyPropertyChanged("DmgName"); }
        }
        public int Order;
        public string lastIpsw;
        public string downloadedIpsw;

        private string _ipswName;
        public string IpswName
        {
            get { return _ipswName; }
            set
            {
                _ipswName = value;
                // The checks run in the order iPad, iPhone, iPod on the lower-cased name; a name
                // with none of them keeps its previous Category, and a null name throws at
                // ToLower.
                if (_ipswName.ToLower().Contains("ipad"))
                {
                    Category = category.iPad;
                }else if(_ipswName.ToLower().Contains("iphone"))
                {
                    Category = category.iPhone;
                }else if(_ipswName.ToLower().Contains("ipod"))
                {
                    Category = category.iPod;
                }
                NotifyPropertyChanged("IpswName");
            }
        }

        private double _size;

        public double Size
        {
            get { return _size; }
            set
            {
                _size = value;
                // Only SizeForDisplay raises a change notice; Size itself does not.
                SizeForDisplay = ui_utillity.sizeToGBDisplay(_size);
            }
        }

        private string _sizeForDisplay;

        public string SizeForDisplay
        {
            get { return _sizeForDisplay; }
            set { _sizeForDisplay = value; NotifyPropertyChanged("SizeForDisplay"); }
        }

        public string IpswUrl { get; set; }

        private DateTime _lastDownloadDate;

        public DateTime LastDownloadDate
        {
            get { return _lastDownloadDate; }
            set { _lastDownloadDate = value; NotifyPropertyChanged("LastDownloadDate");}
        }

        public bool _lastCheckStaus;

        private bool _isCheck;

        public bool IsCheck
        {
            get { return _isCheck; }
            set {
                _isCheck = value;
                // Listeners are called before the IsCheck notice and receive no item.
                selectionChange?.Invoke();
                NotifyPropertyChanged("IsCheck"); }
        }

        private double _progress;

        public double Progress
        {
            get { return _progress; }
            set {
                _progress = value;
                // Reaching 1 or more sets the status to downloaded, which keeps Progress as it is,
                // and clears DownloadSpeed; DownloadSpeed raises no notice of its own.
                if (_progress >= 1)
                {
                    States_check = states_check.downloaded;

                    DownloadSpeed = 0;
                }
                NotifyPropertyChanged("Progress"); }
        }

        /// <summary>
        /// 模組識別字串
        /// </summary>
        public string identifier { get; set; }

        public double DownloadSpeed { get; set; }

        public long EstimatedTime { get; set; }

        /// <summary>
        /// 主畫面的viewModel，可以取得主畫面
        /// </summary>
        public VM_Main Main_VM { get; set;}
        /// <summary>
        /// 對應的任務對象
        /// </summary>
        public IpswTask Task { get; set; }


        #region LowerOneThread

        public bool onHoldIfLOTRunning { get; set; } = false;
        #endregion
        
        public DownloadRestriction downloadRestriction { get; set; }

        /// <summary>
        /// Returns true when any of Version, identifier, IpswUrl or IpswName is missing, so the
        /// entry lacks what a download needs.
        /// </summary>
        public bool infoIncomplete()
        {
            if (null == Version || string.IsNullOrEmpty(identifier) 
                || string.IsNullOrEmpty(IpswUrl) || string.IsNullOrEmpty(IpswName))
                return true;
            return false;
        }

        /// <summary>
        /// Raises the notice for CatagoryLanguage so the category text is looked up again, e.g.
        /// after the language changes.
        /// </summary>
        public void TextChange()
        {
            NotifyPropertyChanged("CatagoryLanguage");
        }
    }
}
