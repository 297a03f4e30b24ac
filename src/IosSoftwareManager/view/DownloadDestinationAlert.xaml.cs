/*
 * Modal alert that shows a download path and returns true from ShowDialog only when the close-app
 * button is pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// DownloadDestinationAlert.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadDestinationAlert : Window
    {
        public DownloadDestinationAlert(string path)
        {
            this.InitializeComponent();
            this.tbPath.Text = path;
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, so the caller reads
        /// this as retry.
        /// </summary>
        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnCloseApp_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
