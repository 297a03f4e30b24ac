/*
 * View model for choosing where downloaded files are stored: the default folder or a local path
 * the user picks. SaveDMGToDefaultFolder and LocalIpswPath both recompute CanSave. CanSave is true
 * for the default folder, and otherwise only for a non-empty path that exists. Choosing a custom
 * folder also sets ShowWarning when ui_utillity.isLOTInstalled() returns true.
 */
using System.IO;
using IosSoftwareManager.utillity;
using System.Windows.Controls;
using IosSoftwareManager.model;
using System.Windows.Input;

namespace IosSoftwareManager.viewModel
{
    class VM_ManageLocalFiles : ViewModelBase
    {
        bool _saveDMGToDefaultFolder;
        string _localIpswPath;
        bool _canSave;
        bool _showWarning;

        /// <summary>
        /// Setting true allows saving at once; setting false requires LocalIpswPath to be an
        /// existing folder.
        /// </summary>
        public bool SaveDMGToDefaultFolder
        {
            get { return _saveDMGToDefaultFolder; }
            set
            {
                _saveDMGToDefaultFolder = value;
                if (_saveDMGToDefaultFolder)
                {
                    CanSave = true;
                }
                else
                {
                    checkLocalIpswPath();
                }

                checkIpswPathWarning();

                NotifyPropertyChanged("SaveDMGToDefaultFolder");
            }
        }

        public string LocalIpswPath
        {
            get { return _localIpswPath; }
            set
            {
                _localIpswPath = value;
                // Changing the path does not refresh ShowWarning; only the SaveDMGToDefaultFolder
                // setter does that.
                checkLocalIpswPath();
                NotifyPropertyChanged("LocalIpswPath");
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

        public bool ShowWarning
        {
            get { return _showWarning; }
            set
            {
                _showWarning = value;
                NotifyPropertyChanged("ShowWarning");
            }
        }

        private bool _showCancelButton = true;
        public bool ShowCancelButton
        {
            get { return _showCancelButton; }
            set
            {
                _showCancelButton = value;
                NotifyPropertyChanged("ShowCancelButton");
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand; CanClick keeps it always enabled.
        /// </summary>
        public ICommand button_click_ChangePath { get { return new RelayCommand(click_changePath, CanClick); } }

        public VM_ManageLocalFiles()
        { }

        private void checkLocalIpswPath()
        {
            if (!SaveDMGToDefaultFolder)
            {
                if (string.IsNullOrEmpty(_localIpswPath) || !Directory.Exists(_localIpswPath))
                {
                    CanSave = false;
                    return;
                }
            }

            CanSave = true;
        }

        private void checkIpswPathWarning()
        {
            if (!SaveDMGToDefaultFolder && ui_utillity.isLOTInstalled())
            {
                ShowWarning = true;
            }
            else
            {
                ShowWarning = false;
            }

        }

        private bool CanClick()
        {
            return true;
        }

        private void click_changePath()
        {
            string pathToOpen = "";
            // The loop keeps the last drive that GetDrives returns, so the dialog opens at that
            // drive's root.
            foreach (var drive in DriveInfo.GetDrives())
            {
                pathToOpen = drive.Name;
            }

            using var dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = pathToOpen;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            if (System.Windows.Forms.DialogResult.OK == result)
            {
                // The path is set before the default folder is turned off, so the check in
                // SaveDMGToDefaultFolder's setter sees the new path; a cancelled dialog changes
                // nothing.
                LocalIpswPath = dialog.SelectedPath;
                SaveDMGToDefaultFolder = false;
            }
        }
    }
}
