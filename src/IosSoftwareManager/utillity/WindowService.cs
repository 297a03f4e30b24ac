/*
 * Opens the application's dialogs as modal children of one owner window and turns each dialog's
 * result into a bool. The download-report window is created once and reused.
 * setBindingReportWindow binds it and forwards its collapse event. ShowReportWindow shows it, and
 * CollapseReportWindow hides it and raises the same forwarded event itself. The other Show methods
 * each build a new window, set its owner and DataContext, and block in ShowDialog until it closes.
 * The import, copy and batch windows are also kept in fields; the batch one lets CloseBatchCopier
 * end that dialog from the view-model side.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using IosSoftwareManager.view;
using IosSoftwareManager.view.customControl;
using IosSoftwareManager.viewModel;

namespace IosSoftwareManager.utillity
{
    class WindowService
    {
        public delegate void VisibleEvent_downloadReport(Visibility visibility);

        /// <summary>
        /// Receives every collapse of the report window: the ones the window raises itself and the
        /// ones from CollapseReportWindow.
        /// </summary>
        public VisibleEvent_downloadReport CollapsedEvent_donwloadReport;

        public Window_DownloadReport _window_DownloadReport;
        private NewUpdateAvailableAlert _newUpdateAvailableAlert;

        private Window _owner;
        private Window_ImportFiles winImport;
        private Window_CopyToDistribution winCopy;
        private Window_BatchCopier winBatch;

        public WindowService(Window owner)
        {
            _owner = owner;
            // Lives for the whole life of this service; the report methods reuse this one
            // instance.
            _window_DownloadReport = new Window_DownloadReport();
            _window_DownloadReport.Owner = _owner;
        }
        public void setBindingReportWindow(object viewModel)
        {
            ui_utillity.logIt("setBindingReportWindow");

            _window_DownloadReport.DataContext = viewModel;
            _window_DownloadReport.Visibility = Visibility.Collapsed;
            // Each call attaches the handler again, so after two calls every collapse is forwarded
            // twice.
            _window_DownloadReport.CollapsedEvent += _window_DownloadReport_Closed;
        }

        private void _window_DownloadReport_Closed(Visibility visibility)
        {
            CollapsedEvent_donwloadReport?.Invoke(visibility);
        }

        public void ShowReportWindow()
        {
            ui_utillity.logIt("[ShowReportWindow] ++");
            try
            {
                // If ShowDialog throws, for example because the window is already visible, the
                // window is only made visible and this call does not block.
                _window_DownloadReport.ShowDialog();
            }
            catch
            {
                _window_DownloadReport.Visibility = Visibility.Visible;
            }

            ui_utillity.logIt("[ShowReportWindow] --");
        }

        public void CollapseReportWindow()
        {
            ui_utillity.logIt("[CollapseReportWindow] ++");
            try
            {
                _window_DownloadReport.Visibility = Visibility.Collapsed;
                // Listeners are told directly here. Any exception, including one thrown by a
                // listener, is swallowed.
                CollapsedEvent_donwloadReport?.Invoke(Visibility.Collapsed);
            }
            catch (Exception)
            {
            }

            ui_utillity.logIt("[CollapseReportWindow] --");
        }

        public bool ShowSwitchStation(object viewModel)
        {
            ui_utillity.logIt("[ShowSwitchStation] ++");
            var window = new Window_SwitchStation();
            window.Owner = _owner;
            window.DataContext = viewModel;
            var vResult = window.ShowDialog();
            // Closing a window without setting DialogResult returns false, so only an accepted
            // dialog gives true.
            if (vResult.Value)
            {
                ui_utillity.logIt("[ShowSwitchStation] --");
                return true;
            }
            else
            {
                ui_utillity.logIt("[ShowSwitchStation] --");
                return false;
            }
        }

        public bool ShowManageLocalFiles(object viewModel)
        {
            ui_utillity.logIt("[ShowManageLocalFiles] ++");
            var window = new Window_ManageLocalFiles();
            window.Owner = _owner;
            window.DataContext = viewModel;
            var vResult = window.ShowDialog();
            if (vResult.Value)
            {
                ui_utillity.logIt("[ShowManageLocalFiles] --");
                return true;
            }
            else
            {
                ui_utillity.logIt("[ShowManageLocalFiles] --");
                return false;
            }
        }

        public bool ShowImoportFiles(VM_ImportFiles viewModel)
        {
            ui_utillity.logIt("[ShowImoportFiles] ++");
            winImport = new Window_ImportFiles();
            winImport.Owner = _owner;
            winImport.DataContext = viewModel;
            var vResult = winImport.ShowDialog();
            if (vResult.Value)
            {
                ui_utillity.logIt("[ShowImoportFiles] --");
                return true;
            }
            else
            {
                ui_utillity.logIt("[ShowImoportFiles] --");
                return false;
            }
        }

        public bool ShowCopyFiles(VM_CopyToDistribution viewModel, List<VM_ipswItem> ipswList)
        {
            ui_utillity.logIt("[ShowCopyFiles] ++");
            // The handlers below capture this list, so it lasts for one copy dialog. Each settings
            // panel starts from the last saved list.
            List<string> ShowList = new List<string>();
            winCopy = new Window_CopyToDistribution();
            winCopy.Owner = _owner;
            winCopy.DataContext = viewModel;
            // These handlers replace any that an earlier call attached to the same view model, so
            // each fires once and only for this window.
            viewModel.closeEvent = delegate ()
            {
                // Setting DialogResult closes the modal window and makes ShowDialog below return
                // true.
                winCopy.DialogResult = true;
            };
            viewModel.SettingEvent = delegate ()
            {
                ui_utillity.logIt("[DoSetting] --");
                // Each settings request adds a new panel on top of the window's MainGrid.
                UC_CopySetting uC_Copy = new UC_CopySetting(ipswList, ShowList);
                uC_Copy.closeEvent += delegate ()
                {
                    // Closing the panel removes it from the grid and sets the view model's
                    // SettingShow to Visible.
                    winCopy.MainGrid.Children.Remove(uC_Copy);
                    uC_Copy = null;
                    viewModel.SettingShow = Visibility.Visible;
                };
                uC_Copy.SaveEvent += delegate (List<string> output)
                {
                    // The saved list replaces ShowList, so the next panel opens with it. The view
                    // model is then refreshed from it.
                    ShowList = output;
                    viewModel.GetInfo(ShowList);
                };
                winCopy.MainGrid.Children.Add(uC_Copy);
            };
            winCopy.Closed += delegate (object sender, EventArgs e)
            {
                // Any way of closing this window stops the view model's task.
                viewModel.doStopTask();
            };
            // These values are set before ShowDialog because that call blocks until the window
            // closes.
            viewModel.IpswItems_copyVM = ipswList;
            viewModel.ReportStatus = model.model_downloadReport.reportStatus.noStatus;
            viewModel.PathDistribution = "";
            viewModel.colorChange = delegate (string hex)
            {
                // Passes the hex colour string on to the window's progress display.
                winCopy.ProgressColor(hex);
            };
            var vResult = winCopy.ShowDialog();
            if (vResult.Value)
            {
                ui_utillity.logIt("[ShowCopyFiles] --");
                return true;
            }
            else
            {
                ui_utillity.logIt("[ShowCopyFiles] --");
                return false;
            }
        }
        public bool ShowStartWizardWindow(object viewModel)
        {
            ui_utillity.logIt("[ShowStartWizardWindow] ++");
            var window = new Window_StartWizard();
            window.Owner = _owner;
            window.DataContext = viewModel;
            var vResult = window.ShowDialog();
            if (vResult.Value)
            {
                ui_utillity.logIt("[ShowStartWizardWindow] --");
                return true;
            }
            else
            {
                ui_utillity.logIt("[ShowStartWizardWindow] --");
                return false;
            }
        }

        public bool ShowBatchCopier(VM_BatchCopier viewModel)
        {
            ui_utillity.logIt("[ShowBatchCopier] ++");

            // new form
            var form = new Window_BatchCopier();
            form.Owner = _owner;
            form.DataContext = viewModel;
            // Kept so CloseBatchCopier can find the open dialog.
            winBatch = form;

            var res = form.ShowDialog();
            if (res.Value)
            {
                ui_utillity.logIt("[ShowBatchCopier] --");
                return true;
            }
            else
            {
                ui_utillity.logIt("[ShowBatchCopier] --");
                return false;
            }
        }
        public void CloseBatchCopier(Object viewModel)
        {
            // Closes the batch window shown for this view model as its OK.
            if (winBatch != null && winBatch.DataContext == viewModel)
            {
                // DataContext is compared by reference, so only the same view-model instance
                // matches. Clearing the field makes a second call do nothing.
                winBatch.DialogResult = true;
                winBatch = null;
            }
        }

        public bool ShowDownloadRestrictions(object viewModel)
        {
            ui_utillity.logIt("[ShowDownloadRestrictions] ++");
            var window = new Window_DownloadRestrictions();
            window.Owner = _owner;
            window.DataContext = viewModel;
            var vResult = window.ShowDialog();
            if (vResult.Value)
            {
                ui_utillity.logIt("[ShowDownloadRestrictions] --");
                return true;
            }
            else
            {
                ui_utillity.logIt("[ShowDownloadRestrictions] --");
                return false;
            }
        }

        
        public bool showNewUpdateAlert(string newVersion)
        {
            ui_utillity.logIt("[showNewUpdateAlert] ++");
            try
            {
                // On the first call the field is null, so this throws and the exception is
                // swallowed. Later calls close the previous alert first.
                _newUpdateAvailableAlert.Close();
            }
            catch(Exception)
            {
            }

            try
            {
                // The current version comes from the running assembly's version number.
                _newUpdateAvailableAlert = new NewUpdateAvailableAlert(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), newVersion);
                _newUpdateAvailableAlert.Owner = _owner;
                var vResult = _newUpdateAvailableAlert.ShowDialog();
                if (vResult.Value)
                {
                    ui_utillity.logIt("[showNewUpdateAlert] --");
                    return true;
                }
                else
                {
                    ui_utillity.logIt("[showNewUpdateAlert] --");
                    return false;
                }
            }
            catch(Exception)
            {
                // Any failure while building or showing the alert counts as a decline.
                return false;
            }
        }
    }
}
