/*
 * Exposes a download's status, progress, remaining time and remaining file count as WPF dependency
 * properties so the control's XAML and its host can bind to them. None of the four properties
 * registers a change callback, and the code-behind only calls InitializeComponent, so the values
 * take effect only through bindings.
 */
using IosSoftwareManager.model;
using IosSoftwareManager.viewModel;
using System;
using System.Windows.Controls;

namespace IosSoftwareManager.view.customControl
{
    /// <summary>
    /// UC_SelectedFilesState.xaml 的交互逻辑
    /// </summary>
    public partial class UC_SelectedFilesState : UserControl
    {
        #region Confings
        /// <summary>
        /// Defaults to enum_MainDownloadStatus.None and binds two-way by default.
        /// </summary>
        public static readonly System.Windows.DependencyProperty Status_CurrentValueProperty =
            System.Windows.DependencyProperty.Register("Status", typeof(enum_MainDownloadStatus), typeof(UC_SelectedFilesState), new System.Windows.FrameworkPropertyMetadata(enum_MainDownloadStatus.None, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public enum_MainDownloadStatus Status
        {
            get
            {
                return (enum_MainDownloadStatus)GetValue(Status_CurrentValueProperty);
            }
            set
            {
                SetValue(Status_CurrentValueProperty, value);
            }
        }

        /// <summary>
        /// The default is cast to double because a dependency property's default value must match
        /// the registered type exactly, and a plain 0 is an int.
        /// </summary>
        public static readonly System.Windows.DependencyProperty Progress_CurrentValueProperty =
            System.Windows.DependencyProperty.Register("Progress", typeof(double), typeof(UC_SelectedFilesState), new System.Windows.FrameworkPropertyMetadata((double)0, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public double Progress
        {
            get
            {
                return (double)GetValue(Progress_CurrentValueProperty);
            }
            set
            {
                SetValue(Progress_CurrentValueProperty, value);
            }
        }

        /// <summary>
        /// This property is registered without metadata, so it defaults to default(DateTime) and
        /// binds one-way unless a binding sets Mode explicitly.
        /// </summary>
        public static readonly System.Windows.DependencyProperty remainTime_CurrentValueProperty =
            System.Windows.DependencyProperty.Register("RemainTime", typeof(DateTime), typeof(UC_SelectedFilesState));
        public DateTime RemainTime
        {
            get
            {
                return (DateTime)GetValue(remainTime_CurrentValueProperty);
            }
            set
            {
                SetValue(remainTime_CurrentValueProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 0 and binds two-way by default.
        /// </summary>
        public static readonly System.Windows.DependencyProperty RemainFiles_CurrentValueProperty =
            System.Windows.DependencyProperty.Register("RemainFiles", typeof(int), typeof(UC_SelectedFilesState), new System.Windows.FrameworkPropertyMetadata(0, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public int RemainFiles
        {
            get
            {
                return (int)GetValue(RemainFiles_CurrentValueProperty);
            }
            set
            {
                SetValue(RemainFiles_CurrentValueProperty, value);
            }
        }
        #endregion


        public UC_SelectedFilesState()
        {
            InitializeComponent();
        }
    }
}
