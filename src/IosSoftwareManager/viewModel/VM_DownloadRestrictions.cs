/*
 * Holds the download restriction form (download at any time or within a From–To window, and
 * unlimited or capped bandwidth) and keeps CanSave up to date: each setter for these five inputs
 * calls CheckCanSave after storing its value.
 */
using System;

namespace IosSoftwareManager.viewModel
{
    public class VM_DownloadRestrictions : ViewModelBase
    {
        private bool _downloadAnytime = true;

        public bool DownloadAnytime
        {
            get { return _downloadAnytime; }
            set {
                _downloadAnytime = value; NotifyPropertyChanged("DownloadAnytime"); CheckCanSave(); }
        }

        private bool _bandwidthNoRestrction = true;

        public bool BandwidthNoRestrction
        {
            get { return _bandwidthNoRestrction; }
            set { _bandwidthNoRestrction = value; NotifyPropertyChanged("BandwidthNoRestrction");CheckCanSave(); }
        }

        private string _maxBandwidth;

        public string MaxBandwidth
        {
            get { return _maxBandwidth; }
            set { _maxBandwidth = value; NotifyPropertyChanged("MaxBandwidth");CheckCanSave(); }
        }

        private bool _canSave;

        public bool CanSave
        {
            get { return _canSave; }
            set { _canSave = value; NotifyPropertyChanged("CanSave"); }
        }

        private string _downloadTimeFrom = string.Empty;

        public string DownloadTimeFrom
        {
            get { return _downloadTimeFrom; }
            set { _downloadTimeFrom = value; NotifyPropertyChanged("DownloadTimeFrom"); CheckCanSave(); }
        }

        private string _downloadTimeTo = string.Empty;

        public string DownloadTimeTo
        {
            get { return _downloadTimeTo; }
            set { _downloadTimeTo = value; NotifyPropertyChanged("DownloadTimeTo"); CheckCanSave(); }
        }

        /// <summary>
        /// The bandwidth rule runs first and sets CanSave; the time rule can then only turn it
        /// false.
        /// </summary>
        private void CheckCanSave()
        {
            double bandwidth = 0;
            try
            {
                // Text that is empty, null or not a number leaves bandwidth at 0, so "abc" and "0"
                // both block saving when a cap is chosen.
                bandwidth = double.Parse(MaxBandwidth);
            }
            catch (Exception e)
            {
                
            }
            if (!_bandwidthNoRestrction && (string.IsNullOrEmpty(MaxBandwidth) || bandwidth == 0 ))
            {
                CanSave = false;
            }
            else
            {
                CanSave = true;
            }
            try
            {
                // With a time window chosen, equal times of day such as "08:00" and "8:00 AM"
                // block saving. Empty times skip the check, and text DateTime.Parse rejects leaves
                // the bandwidth result as it stands.
                if(!DownloadAnytime && !string.IsNullOrEmpty(DownloadTimeFrom) && !string.IsNullOrEmpty(DownloadTimeTo))
                {
                    if(DateTime.Parse(DownloadTimeFrom).TimeOfDay == DateTime.Parse(DownloadTimeTo).TimeOfDay)
                    {
                        CanSave = false;
                    }
                }
            }catch(Exception e)
            {
                
            }
        }
    }
}
