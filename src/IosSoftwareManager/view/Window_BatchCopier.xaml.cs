using System.Windows;

namespace IosSoftwareManager.view
{
    /// <summary>
    /// Window_BatchCopier.xaml 的交互逻辑
    /// </summary>
    public partial class Window_BatchCopier : Window
    {
        /// <summary>
        /// All actions go through the view model's commands; WindowService closes the window when
        /// the view model raises delegateClose.
        /// </summary>
        public Window_BatchCopier()
        {
            InitializeComponent();
        }
    }
}
