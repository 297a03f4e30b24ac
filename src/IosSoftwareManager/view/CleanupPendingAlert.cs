/*
 * Code-behind for a window that loads its XAML layout and closes when its complete button is
 * clicked; it holds no other state or logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// CleanupPendingAlert.xaml の相互作用ロジック
    /// </summary>
    public partial class CleanupPendingAlert : Window
    {
        public CleanupPendingAlert()
        {
            InitializeComponent();
        }

        private void btnComplete_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
