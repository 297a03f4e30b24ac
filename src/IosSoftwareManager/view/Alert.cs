/*
 * Code-behind for the modal window App shows at startup when a copy of this program owned by
 * another user is already running; its button only closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// Alert.xaml の相互作用ロジック
    /// </summary>
    public partial class Alert : Window
    {
        public Alert()
        {
            InitializeComponent();
        }

        private void btnComplete_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

    }
}
