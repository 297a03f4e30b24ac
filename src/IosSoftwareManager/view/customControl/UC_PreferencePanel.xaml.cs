/*
 * Code-behind for a preferences panel with two foldable option areas, each with its own pair of
 * arrow images. Settings pass in and out through dependency properties that bind two-way by
 * default. When FilerSource changes, its callback hands each part of the new group to one of the
 * five filter combos as its DataContext. On every load, checkArrowDisplay reads the app-wide Scale
 * value to decide whether the arrows appear; the arrow click handlers then open or close their
 * area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IosSoftwareManager.viewModel;

namespace IosSoftwareManager.view.customControl
{
    /// <summary>
    /// UC_PreferencePanel
    /// </summary>
    public partial class UC_PreferencePanel : UserControl
    {
        /// <summary>
        /// Subscribers get this panel as sender with empty args, not the combo that raised the
        /// original event.
        /// </summary>
        public event EventHandler UserControlClicked;

        public UC_PreferencePanel()
        {
            InitializeComponent();
            // Loaded can fire again when the control re-enters the visual tree, so the arrow state
            // is reset and both areas reopen each time.
            this.Loaded += new RoutedEventHandler(UC_PreferencePanel_Loaded);
        }

        private void UC_PreferencePanel_Loaded(object sender, RoutedEventArgs e)
        {
            checkArrowDisplay();
        }

        /// <summary>
        /// Public, so it can be called again to reset both areas after the Scale value changes.
        /// </summary>
        public void checkArrowDisplay()
        {
            // Example: Scale 0.8 gives up arrows only, so each open area offers a collapse. Scale
            // 1.0, or no Scale entry, hides all four arrows, so the areas cannot be folded. A
            // missing key counts as the large-scale case.
            if (Application.Current.Properties.Contains("Scale") && (double)Application.Current.Properties["Scale"] < 0.9)
            {
                imageDownArrowTop.Visibility = Visibility.Collapsed;
                imageUpArrowTop.Visibility = Visibility.Visible;
                imageDownArrow.Visibility = Visibility.Collapsed;
                imageUpArrow.Visibility = Visibility.Visible;
            }
            else
            {
                imageDownArrowTop.Visibility = Visibility.Collapsed;
                imageUpArrowTop.Visibility = Visibility.Collapsed;
                imageDownArrow.Visibility = Visibility.Collapsed;
                imageUpArrow.Visibility = Visibility.Collapsed;
            }
            // Both branches end with the areas open, so a visible up arrow always matches an open
            // area.
            spTopOptions.Visibility = Visibility.Visible;
            spButtomOptions.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hands each filter combo its own part of the group. A null or non-group value clears
        /// the combos' DataContext.
        /// </summary>
        private static void CallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VM_PrefrenceGroup group = e.NewValue as VM_PrefrenceGroup;
            (d as UC_PreferencePanel).CB_Category.DataContext = group?.vm_category;
            (d as UC_PreferencePanel).CB_Model.DataContext = group?.vm_modelGroup;
            (d as UC_PreferencePanel).CB_Version.DataContext = group?.vm_version;
            (d as UC_PreferencePanel).CB_Priority.DataContext = group?.vm_priority;
            (d as UC_PreferencePanel).CB_Status.DataContext = group?.vm_status;
        }

        /// <summary>
        /// Any filter combo closing its drop-down is passed on as this panel's UserControlClicked.
        /// </summary>
        private void MultiSelectComboBox_UserControlClicked(object sender, EventArgs e)
        {
            UserControlClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Registered under the name "FilerSource", which XAML bindings must use rather than the
        /// field name. This is the only property here with a change callback.
        /// </summary>
        public static readonly DependencyProperty FilerSource_CrurentValueProperty = DependencyProperty.Register("FilerSource", typeof(VM_PrefrenceGroup), typeof(UC_PreferencePanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(CallBack)));

        public VM_PrefrenceGroup FilerSource
        {
            get { return (VM_PrefrenceGroup)GetValue(FilerSource_CrurentValueProperty); }
            set { SetValue(FilerSource_CrurentValueProperty, value); }
        }

        /// <summary>
        /// Like the other bool properties below, it defaults to false. Because it binds two-way by
        /// default, changes made in the panel write back to the bound source without an explicit
        /// Mode.
        /// </summary>
        public static readonly DependencyProperty AutoUpdate_CrurentValueProperty = DependencyProperty.Register("AutoUpdate", typeof(bool), typeof(UC_PreferencePanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool AutoUpdate
        {
            get { return (bool)GetValue(AutoUpdate_CrurentValueProperty); }
            set { SetValue(AutoUpdate_CrurentValueProperty, value); }
        }

        public static readonly DependencyProperty AutoRemove_CrurentValueProperty = DependencyProperty.Register("AutoRemove", typeof(bool), typeof(UC_PreferencePanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool AutoRemove
        {
            get { return (bool)GetValue(AutoRemove_CrurentValueProperty); }
            set { SetValue(AutoRemove_CrurentValueProperty, value); }
        }

        public static readonly DependencyProperty KeepOnlyNewest_CrurentValueProperty = DependencyProperty.Register("KeepOnlyNewest", typeof(bool), typeof(UC_PreferencePanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool KeepOnlyNewest
        {
            get { return (bool)GetValue(KeepOnlyNewest_CrurentValueProperty); }
            set { SetValue(KeepOnlyNewest_CrurentValueProperty, value); }
        }

        public static readonly DependencyProperty MainWinDownloading_CrurentValueProperty = DependencyProperty.Register("MainWinDownloading", typeof(bool), typeof(UC_PreferencePanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool MainWinDownloading
        {
            get { return (bool)GetValue(MainWinDownloading_CrurentValueProperty); }
            set { SetValue(MainWinDownloading_CrurentValueProperty, value); }
        }

        /// <summary>
        /// Expands the bottom area and swaps the arrows, so exactly one of the pair stays visible.
        /// imageUpArrow_MouseLeftButtonDown undoes this.
        /// </summary>
        private void imageDownArrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            spButtomOptions.Visibility = Visibility.Visible;
            imageDownArrow.Visibility = Visibility.Collapsed;
            imageUpArrow.Visibility = Visibility.Visible;
        }

        private void imageUpArrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            spButtomOptions.Visibility = Visibility.Collapsed;
            imageDownArrow.Visibility = Visibility.Visible;
            imageUpArrow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Top-area counterpart of the bottom handlers, toggling spTopOptions with its own arrow
        /// pair.
        /// </summary>
        private void imageDownArrowTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            spTopOptions.Visibility = Visibility.Visible;
            imageDownArrowTop.Visibility = Visibility.Collapsed;
            imageUpArrowTop.Visibility = Visibility.Visible;
        }

        private void imageUpArrowTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            spTopOptions.Visibility = Visibility.Collapsed;
            imageDownArrowTop.Visibility = Visibility.Visible;
            imageUpArrowTop.Visibility = Visibility.Collapsed;
        }
    }
}
