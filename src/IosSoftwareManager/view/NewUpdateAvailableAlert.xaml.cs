/*
 * Modal prompt that shows the current and latest version strings; the caller reads ShowDialog's
 * result, which is true for update now and false for later.
 */
using System.Windows;
using System.Windows.Controls;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// NewUpdateAvailableAlert.xaml 的交互逻辑
    /// </summary>
    public partial class NewUpdateAvailableAlert : Window
    {
        public NewUpdateAvailableAlert(string currentVer, string latestVer)
        {
            this.InitializeComponent();
            this.txtCurrentVersion.Text = currentVer;
            this.txtLatestVersion.Text = latestVer;
        }

        private void btnUpdateLater_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it, so neither
            // handler calls Close.
            this.DialogResult = false;
        }

        private void btnUpdateNow_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
