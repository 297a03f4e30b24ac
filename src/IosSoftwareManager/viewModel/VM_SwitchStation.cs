/*
 * View model for choosing between download-station mode and distribution mode, which needs a
 * distribution path. CanSave is true in download-station mode; in distribution mode it is true
 * only when PathDistribution is non-empty. The DownloadStation and PathDistribution setters both
 * apply that rule, so CanSave is right whichever changes last. Two approved-release flags, both
 * true by default, hold the setting for each mode.
 */
using IosSoftwareManager.utillity;
using System.IO;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using IosSoftwareManager.model;
using System.Windows.Forms;
using Control = System.Windows.Controls.Control;

namespace IosSoftwareManager.viewModel
{
    class VM_SwitchStation : ViewModelBase
    {
        bool _downloadStation = true;
        bool _onlyDownloadFDApprovedRelease = true;
        bool _distributionOnlyDownloadFDApprovedRelease = true;
        string _pathDistribution;
        bool _canSave;

        /// <summary>
        /// Running the setter, rather than relying on the field default, sets CanSave to true at
        /// start.
        /// </summary>
        public VM_SwitchStation()
        {
            DownloadStation = true;
        }

        public bool DownloadStation
        {
            get { return _downloadStation; }
            set
            {
                _downloadStation = value;
                if (_downloadStation)
                {
                    CanSave = true;
                }
                else
                {
                    // Only emptiness is tested here; the folder does not have to exist.
                    if (string.IsNullOrEmpty(_pathDistribution))
                    {
                        CanSave = false;
                    }
                    else
                    {
                        CanSave = true;
                    }
                }
                NotifyPropertyChanged("DownloadStation");
            }
        }

        public string PathDistribution
        {
            get { return _pathDistribution; }
            set
            {
                _pathDistribution = value;
                if (DownloadStation)
                {
                    CanSave = true;
                }
                else
                {
                    if (string.IsNullOrEmpty(_pathDistribution))
                    {
                        CanSave = false;
                    }
                    else
                    {
                        CanSave = true;
                    }
                }

                NotifyPropertyChanged("PathDistribution");
            }
        }

        /// <summary>
        /// CleanUpOldFiles reads properties with these names: this one applies when DownloadStation
        /// is true, and DistributionOnlyDownloadFDApprovedRelease when it is false.
        /// </summary>
        public bool OnlyDownloadFDApprovedRelease
        {
            get { return _onlyDownloadFDApprovedRelease; }
            set
            {
                _onlyDownloadFDApprovedRelease = value;

                NotifyPropertyChanged("OnlyDownloadFDApprovedRelease");
            }
        }

        public bool DistributionOnlyDownloadFDApprovedRelease
        {
            get { return _distributionOnlyDownloadFDApprovedRelease; }
            set
            {
                _distributionOnlyDownloadFDApprovedRelease = value;

                NotifyPropertyChanged("DistributionOnlyDownloadFDApprovedRelease");
            }
        }

        public bool CanSave
        {
            get { return _canSave; }
            set
            {
                _canSave = value;
                NotifyPropertyChanged("CanSave");
            }
        }

        public ICommand button_click_ChangePath { get { return new RelayCommand(click_changePath, CanClick); } }

        private bool CanClick()
        {
            return true;
        }

        private void click_changePath()
        {
            string pathToOpen = "";
            // The dialog opens at the root of the last drive that GetDrives returns.
            foreach (var drive in DriveInfo.GetDrives())
            {
                pathToOpen = drive.Name;
            }

            using var dialog = new FolderBrowserDialog();
            dialog.SelectedPath = pathToOpen;
            // Only OK updates PathDistribution, whose setter recomputes CanSave; a cancel keeps
            // the old path.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                PathDistribution = dialog.SelectedPath;
            }
        }
    }
}
