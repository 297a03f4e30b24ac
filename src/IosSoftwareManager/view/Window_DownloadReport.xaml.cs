using System.ComponentModel;
using System.Windows;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// Window_DownloadReport.xaml 的交互逻辑
    /// </summary>
    public partial class Window_DownloadReport : Window
    {
        public delegate void VisibleEvent(Visibility visibility);

        /// <summary>
        /// Raised whenever the window stops being visible, whether it is hidden or closed by the
        /// user.
        /// </summary>
        public event VisibleEvent CollapsedEvent;

        public Window_DownloadReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window is created once and shown again later, so closing it only hides it.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Visibility = Visibility.Collapsed;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                CollapsedEvent?.Invoke(this.Visibility);
            }
        }
    }
}
