using System.Windows;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// Window_DownloadRestrictions.xaml 的交互逻辑
    /// </summary>
    public partial class Window_DownloadRestrictions : Window
    {
        public Window_DownloadRestrictions()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and becomes ShowDialog's result. It throws
            // unless the window was shown with ShowDialog.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
