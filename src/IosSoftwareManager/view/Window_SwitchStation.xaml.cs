/*
 * A dialog for choosing between a download station and a distribution station. Radio buttons
 * switch which source and path panels are visible. In distribution mode, the text box enables
 * saving whenever the trimmed path is not blank. The OK button accepts at once in download mode;
 * otherwise it first checks on a worker thread that the typed path is an existing directory.
 */
using IosSoftwareManager.utillity;
using IosSoftwareManager.viewModel;
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace IosSoftwareManager.view
{
    public partial class Window_SwitchStation : Window
    {
        public Window_SwitchStation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// In download mode no path is needed. Otherwise the trimmed text must name an existing
        /// directory. Setting DialogResult to true closes a dialog opened with ShowDialog; a failed
        /// check keeps the dialog open and shows a message.
        /// </summary>
        private async void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as VM_SwitchStation;
            var isHaveValidPath = vm.DownloadStation == true;
            if (isHaveValidPath == false)
            {
                isHaveValidPath = await IsExistedPath(tb_path.Text.Trim());
            }

            if (isHaveValidPath == true)
            {
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please select valid path for Distribution");
            }
        }

        /// <summary>
        /// Directory.Exists runs on the thread pool while the loading block is visible, so the UI
        /// stays responsive. The await resumes on the UI thread, which is what lets the block be
        /// hidden again. Directory.Exists returns false, rather than throwing, for a blank or
        /// malformed path.
        /// </summary>
        private async Task<bool> IsExistedPath(string path)
        {
            loadingBlock.Visibility = System.Windows.Visibility.Visible;
            var isExited = await Task.Run(() => Directory.Exists(path));
            loadingBlock.Visibility = System.Windows.Visibility.Hidden;

            ui_utillity.logIt("[SwitchStation] IsExistedPath " + path + " " + isExited,false);
            return isExited;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void RadioButton_Download_Checked(object sender, RoutedEventArgs e)
        {
            spDownloadStationSource.Visibility = Visibility.Visible;

            spDistributionStationSource.Visibility = Visibility.Collapsed;
            spDistributionStationPath.Visibility = Visibility.Collapsed;
        }

        private void RadioButton_Distribution_Checked(object sender, RoutedEventArgs e)
        {
            spDistributionStationSource.Visibility = Visibility.Visible;
            spDistributionStationPath.Visibility = Visibility.Visible;

            spDownloadStationSource.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only distribution mode ties CanSave to the text. For example, "  " trims to empty and
        /// gives false. Whether the directory exists is checked only when OK is pressed.
        /// </summary>
        private void tb_path_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var vm = this.DataContext as VM_SwitchStation;
            if (vm.DownloadStation == false)
            {
                string path = (sender as System.Windows.Controls.TextBox).Text.Trim();
                vm.CanSave = !string.IsNullOrWhiteSpace(path);
            }
        }
    }
}
