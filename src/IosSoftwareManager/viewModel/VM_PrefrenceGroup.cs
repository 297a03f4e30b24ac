/*
 * Builds the five filter panels for the preference view. It turns the given Version list into
 * strings for the version panel and passes the model names through unchanged for the model-group
 * panel.
 */
using IosSoftwareManager.model;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using IosSoftwareManager.utillity;
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace IosSoftwareManager.viewModel
{
    public class VM_PrefrenceGroup : ViewModelBase
    {
        /// <summary>
        /// Static, so each construction replaces these lists for every instance.
        /// </summary>
        private static List<string> _dynamic_enumList_version;
        private static List<string> _dynamic_enumList_model;

        public VM_PrefrencePanel vm_category;
        public VM_PrefrencePanel vm_priority;
        public VM_PrefrencePanel vm_status;
        public VM_PrefrencePanel vm_version;
        public VM_PrefrencePanel vm_modelGroup;

        public VM_PrefrenceGroup(List<Version> dynamic_enumList_version, List<string> dynamic_enumList_model)
        {
            _dynamic_enumList_version = new List<string>();
            // A null version list throws inside the loop and is caught, which leaves the version
            // panel empty.
            try
            {
                foreach (Version item in dynamic_enumList_version)
                {
                    _dynamic_enumList_version.Add(item.ToString());
                }
            }
            catch (Exception)
            {

            }

            _dynamic_enumList_model = dynamic_enumList_model;

            vm_category = new VM_PrefrencePanel(VM_PrefrencePanel.enum_FilterType.Category);
            // Any filter type other than Category, DownloadPriority and Status uses the supplied
            // list, so passing Version here fills this panel from the model names.
            vm_modelGroup = new VM_PrefrencePanel(VM_PrefrencePanel.enum_FilterType.Version, _dynamic_enumList_model);
            vm_version = new VM_PrefrencePanel(VM_PrefrencePanel.enum_FilterType.Version, _dynamic_enumList_version);
            vm_priority = new VM_PrefrencePanel(VM_PrefrencePanel.enum_FilterType.DownloadPriority);
            vm_status = new VM_PrefrencePanel(VM_PrefrencePanel.enum_FilterType.Status);
        }
    }
}
