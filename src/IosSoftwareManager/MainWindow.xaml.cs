using IosSoftwareManager.model;
using IosSoftwareManager.viewModel;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace IosSoftwareManager
{
    /// <summary>
    /// The main window. Its view model VM_Main is created once the window has a handle, because
    /// VM_Main's WindowService makes this window the owner of the report window at once.
    /// </summary>
    public partial class MainWindow : Window
    {
        // Signalled by ui_utillity.ShowMainWindowToForground, e.g. from a second copy of the app.
        EventWaitHandle _showEvent = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\FD_IPSW_DOWNLOADER_SHOW");

        public MainWindow()
        {
            InitializeComponent();

            // The window is laid out for its XAML size. On a smaller work area everything is
            // scaled down to fit, and UC_PreferencePanel reads the scale when it loads.
            double scale = Math.Min(1.0, Math.Min(SystemParameters.WorkArea.Width / Width, SystemParameters.WorkArea.Height / Height));
            Application.Current.Properties["Scale"] = scale;
            rootGrid.LayoutTransform = new ScaleTransform(scale, scale);
            Width = Width * scale;
            Height = Height * scale;

            Task.Run(() => { waitForShowEvent(); });
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            VM_Main vm = new VM_Main(this);
            DataContext = vm;
            // Checks and priorities are written to ipsw.ini when the window closes.
            Closing += vm.RecordItemStatus;

            // Without /noHide the app keeps running in the background until it is asked to show.
            if (Pram._hideAfterLaunch)
            {
                Hide();
            }

            await vm.InitializeFD();
        }

        void waitForShowEvent()
        {
            while (true)
            {
                if (_showEvent.WaitOne())
                {
                    Dispatcher.Invoke(new Action(() => { showToForeground(); }));
                }
            }
        }

        void showToForeground()
        {
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
            // Setting and clearing Topmost raises the window above the others.
            Topmost = true;
            Topmost = false;
        }

        /// <summary>
        /// A filter combo in the preference panel has closed: the list is filtered again.
        /// </summary>
        private void PreferencePanel_UserControlClicked(object sender, EventArgs e)
        {
            ((VM_Main)DataContext).filerChange.Execute(null);
        }
    }
}
