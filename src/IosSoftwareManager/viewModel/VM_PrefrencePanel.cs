/*
 * View model for one filter panel. It holds the available choices and the selected ones as two
 * dictionaries keyed by display text. The constructor fills both from the category, priority or
 * states_check enum, or from a supplied string list, so every choice starts selected.
 */
using IosSoftwareManager.model;
using System.ComponentModel;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using IosSoftwareManager.utillity;
using System;
using System.Windows;

namespace IosSoftwareManager.viewModel
{
    public class VM_PrefrencePanel : ViewModelBase
    {
        /// <summary>
        /// Category is 0, and the rest follow in order up to None at 5; None, ModelGroup and
        /// Version all take the dynamic-list branch.
        /// </summary>
        public enum enum_FilterType
        {
            Category = 0,
            ModelGroup,
            Version,
            DownloadPriority,
            Status,
            None
        }

        /// <summary>
        /// Both key and value are the name text.
        /// </summary>
        private Dictionary<string, object> _items;
        private Dictionary<string, object> _selectedItems;


        public Dictionary<string, object> Items { get => _items; set { _items = value; NotifyPropertyChanged("Items"); } }
        public Dictionary<string, object> SelectedItems { get => _selectedItems; set { _selectedItems = value; NotifyPropertyChanged("SelectedItems"); } }

        

        /// <summary>
        /// Both dictionaries get the same entries. A repeated string in dynamic_enumList makes
        /// Dictionary.Add throw to the caller, and a null list leaves both dictionaries empty.
        /// </summary>
        public VM_PrefrencePanel(enum_FilterType enum_Filter = enum_FilterType.None, List<string> dynamic_enumList = null)
        {
            Items = new Dictionary<string, object>();
            SelectedItems = new Dictionary<string, object>();

            if (enum_Filter == enum_FilterType.Category)
            {
                foreach (category item in Enum.GetValues(typeof(category)))
                {
                    Items.Add(item.ToString(), item.ToString());
                    SelectedItems.Add(item.ToString(), item.ToString());
                }
            }

            else if (enum_Filter == enum_FilterType.DownloadPriority)
            {
                foreach (priority item in Enum.GetValues(typeof(priority)))
                {
                    Items.Add(item.ToString(), item.ToString());
                    SelectedItems.Add(item.ToString(), item.ToString());
                }
            }

            else if (enum_Filter == enum_FilterType.Status)
            {
                foreach (states_check item in Enum.GetValues(typeof(states_check)))
                {
                    Items.Add(item.ToString(), item.ToString());
                    SelectedItems.Add(item.ToString(), item.ToString());
                }
            }

            else
            {
                if (dynamic_enumList != null)
                {
                    foreach (string item in dynamic_enumList)
                    {
                        Items.Add(item.ToString(), item.ToString());
                        SelectedItems.Add(item.ToString(), item.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Shows one message box for each selected key, in dictionary order.
        /// </summary>
        private void Submit()
        {
            foreach (var s in SelectedItems)
            {
                MessageBox.Show(s.Key);
            }
        }
    }
}
