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
    }
}
