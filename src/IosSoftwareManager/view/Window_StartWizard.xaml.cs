using System.Windows;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// Window_StartWizard.xaml 的交互逻辑
    /// </summary>
    public partial class Window_StartWizard : Window
    {
        public Window_StartWizard()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            // Skip gives the same false result as closing from the title bar.
            this.DialogResult = false;
        }
    }
}
