using System.Windows.Controls;

namespace IosSoftwareManager.CustomControl
{
    /// <summary>
    /// A plain busy overlay. Its owner shows or hides it through Visibility.
    /// </summary>
    public partial class UCBusyBlock : UserControl
    {
        public UCBusyBlock()
        {
            InitializeComponent();
        }
    }
}
