using System.Windows;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// NoSpaceForDownloadAlert.xaml 的交互逻辑
    /// </summary>
    public partial class NoSpaceForDownloadAlert : Window
    {
        /// <summary>
        /// Modal notice whose only action is closing; the caller does not read a result.
        /// </summary>
        public NoSpaceForDownloadAlert()
        {
            InitializeComponent();
        }

        private void btnComplete_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
