using IosSoftwareManager.viewModel;
using System.ComponentModel;
using System.Windows;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// Window_ManageLocalFiles.xaml 的交互逻辑
    /// </summary>
    public partial class Window_ManageLocalFiles : Window
    {
        public Window_ManageLocalFiles()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// With the Cancel button hidden the title-bar close is refused too, so only OK ends the
        /// dialog and a location is always chosen.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult != true && !(DataContext as VM_ManageLocalFiles).ShowCancelButton)
            {
                e.Cancel = true;
            }
        }
    }
}
