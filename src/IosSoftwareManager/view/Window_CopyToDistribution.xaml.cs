using System.Windows;
using System.Windows.Media;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// Window_CopyToDistribution.xaml 的交互逻辑
    /// </summary>
    public partial class Window_CopyToDistribution : Window
    {
        /// <summary>
        /// MainGrid holds the page; the copy settings panel is added to it on top of the page.
        /// </summary>
        public Window_CopyToDistribution()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Colours the progress bar, e.g. "#34B27C".
        /// </summary>
        public void ProgressColor(string hex)
        {
            progressBar.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        /// <summary>
        /// The command stops the running copy; closing without DialogResult returns false.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
