using System.Windows;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// NoSpaceForDownloadAlert2.xaml 的交互逻辑
    /// </summary>
    public partial class NoSpaceForDownloadAlert2 : Window
    {
        /// <summary>
        /// Same as NoSpaceForDownloadAlert, shown when auto-remove is on and LOT is running.
        /// </summary>
        public NoSpaceForDownloadAlert2()
        {
            InitializeComponent();
        }

        private void btnComplete_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
