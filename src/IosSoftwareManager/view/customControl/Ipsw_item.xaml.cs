/*
 * A user control for one ipsw item, whose only behaviour is repainting the Grid children of its
 * ctlWnd panel with a white background.
 */
using IosSoftwareManager.model;
using IosSoftwareManager.viewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IosSoftwareManager.view.customControl
{
    /// <summary>
    /// Interaction logic for ipsw_item.xaml
    /// </summary>
    public partial class Ipsw_item : UserControl
    {
        public Ipsw_item()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new opaque white brush is parsed from the hex string for each child Grid; null
        /// children are skipped.
        /// </summary>
        public void changeFiledColor()
        {
            foreach (Grid item in this.ctlWnd.Children)
            {
                if(item!=null)
                    item.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            }   
        }
    }



}
