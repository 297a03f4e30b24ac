/*
 * Code-behind for a second window of the same shape, which builds its XAML layout and closes
 * itself when the complete button is clicked, keeping no state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// CleanupPendingAlert2.xaml の相互作用ロジック
    /// </summary>
    public partial class CleanupPendingAlert2 : Window
    {
        public CleanupPendingAlert2()
        {
            InitializeComponent();
        }

        private void btnComplete_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
