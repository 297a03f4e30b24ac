using System.Windows;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// Window_ImportFiles.xaml 的交互逻辑
    /// </summary>
    public partial class Window_ImportFiles : Window
    {
        public Window_ImportFiles()
        {
            InitializeComponent();
        }

        private void btnComplete_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog. Cancel and the title-bar close both give
            // false.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
