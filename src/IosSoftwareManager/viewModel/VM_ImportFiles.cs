/*
 * Lets the user pick a folder to import from: the change-path command opens a folder dialog that
 * starts at the last drive listed, and storing the chosen folder in PathDistribution turns on
 * CanComplete.
 */
using System.Windows.Input;
using System.IO;
using System.Windows.Forms;

namespace IosSoftwareManager.viewModel
{
    class VM_ImportFiles : ViewModelBase
    {
        
        public delegate void windowEvent();

        public windowEvent closeEvent;

        
        #region Property

        private bool _canComplete;
        public bool CanComplete
        {
            get { return _canComplete; }
            set { _canComplete = value;NotifyPropertyChanged("CanComplete"); }
        }

        

        private string _pathDistribution;
        /// <summary>
        /// CanComplete becomes true for any non-null value, an empty string included; isCanComplete
        /// treats an empty path as not complete too.
        /// </summary>
        public string PathDistribution
        {
            get { return _pathDistribution; }
            set { _pathDistribution = value;
                if (value != null)
                {
                    CanComplete = true;
                }else
                {
                    CanComplete = false;
                }
                NotifyPropertyChanged("PathDistribution"); }
        }
        #endregion

        #region Command
       
        public ICommand button_click_ChangePath
        {
            get { return new RelayCommand(click_changePath, () => canClick()); }
        }
        #endregion

        private bool canClick()
        {
            return true;
        }

        private bool isCanComplete()
        {
            if (string.IsNullOrEmpty(PathDistribution))
                return false;
            return true;
        }
       
        #region Method

        private void click_changePath()
        {
            string pathString = "";

            // The loop leaves pathString as the name of the last drive GetDrives returns, and the
            // dialog opens there.
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                pathString = d.Name;
            }

            using var dialog = new FolderBrowserDialog();
            dialog.SelectedPath = pathString;
            // Cancelling the dialog keeps the previous folder and CanComplete as they were.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                PathDistribution = dialog.SelectedPath;
            }
        }

        #endregion
    }
}
