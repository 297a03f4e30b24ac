/*
 * Shows a list of VM_ipswItem entries as one Ipsw_item row control per item, stacked in
 * gd_listItems, and re-sorts them when a column header button is clicked. Setting ListSource, by
 * binding or in code, fires TargetUpdated, which rebuilds every row. Button_Click passes the
 * clicked button's Name as a sort key to RefreshList, which replaces ListSource with a newly
 * ordered list and then redraws the rows with alternating shading. Any exception during sorting or
 * rebuilding is logged and not rethrown.
 */
using IosSoftwareManager.utillity;
using IosSoftwareManager.viewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IosSoftwareManager.view.customControl
{
    /// <summary>
    /// UC_MainList.xaml 的交互逻辑
    /// </summary>
    public partial class UC_MainList : UserControl
    {
        /// <summary>
        /// One direction flag is shared by all columns and flips on every header click. It starts
        /// false, so the first click sorts descending. A click on Size followed by a click on
        /// Version therefore sorts Version ascending.
        /// </summary>
        bool sortAscending=false;
        public UC_MainList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings must use the registered name "ListSource", not the field name. The property
        /// binds two-way by default, and each new value rebuilds the rows through TargetUpdated.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register
            ("ListSource", typeof(List<VM_ipswItem>), typeof(UC_MainList), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TargetUpdated));
        public List<VM_ipswItem> ListSource
        {
            get
            {
                return (List<VM_ipswItem>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// On ListSource changed
        /// </summary>
        private static void TargetUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UC_MainList).RefreshList();
        }

        /// <summary>
        /// 刷新界面
        /// </summary>
        private void RefreshList(string sortBy = "")
        {
            try
            {
                // An empty key rebuilds the rows in their current order without sorting.
                if (sortBy != "")
                {
                    if (sortAscending)
                    {
                        // Each assignment stores a new list from ToList, which fires
                        // TargetUpdated. That re-enters RefreshList with no key and builds the
                        // rows once, and the loop below then builds them again from the same
                        // sorted list.
                        if (sortBy == "button_Check") ListSource = ListSource.OrderBy(a => a.IsCheck).ToList();
                        else if (sortBy == "button_Category") ListSource = ListSource.OrderBy(a => a.Category).ToList();
                        else if (sortBy == "button_ModelGroup") ListSource = ListSource.OrderBy(a => a.Order).ToList();
                        else if (sortBy == "button_Version") ListSource = ListSource.OrderBy(a => a.Version).ToList();
                        else if (sortBy == "button_LatestIPSWFile") ListSource = ListSource.OrderBy(a => a.IpswName).ToList();
                        else if (sortBy == "button_Size") ListSource = ListSource.OrderBy(a => a.Size).ToList();
                        else if (sortBy == "button_Priority") ListSource = ListSource.OrderBy(a => a.Priority).ToList();
                        else if (sortBy == "button_Status") ListSource = ListSource.OrderBy(a => a.States_check).ToList();
                        // The flag flips even when the key matches none of the names above. An
                        // unknown button therefore only changes the direction of the next sort.
                        sortAscending = false;
                    }
                    else
                    {
                        if (sortBy == "button_Check") ListSource = ListSource.OrderByDescending(a => a.IsCheck).ToList();
                        else if (sortBy == "button_Category") ListSource = ListSource.OrderByDescending(a => a.Category).ToList();
                        else if (sortBy == "button_ModelGroup") ListSource = ListSource.OrderByDescending(a => a.Order).ToList();
                        else if (sortBy == "button_Version") ListSource = ListSource.OrderByDescending(a => a.Version).ToList();
                        else if (sortBy == "button_LatestIPSWFile") ListSource = ListSource.OrderByDescending(a => a.IpswName).ToList();
                        else if (sortBy == "button_Size") ListSource = ListSource.OrderByDescending(a => a.Size).ToList();
                        else if (sortBy == "button_Priority") ListSource = ListSource.OrderByDescending(a => a.Priority).ToList();
                        else if (sortBy == "button_Status") ListSource = ListSource.OrderByDescending(a => a.States_check).ToList();
                        sortAscending = true;
                    }
                }

                // If ListSource is null, the foreach throws after this clear. The exception is
                // logged, and the list is left empty.
                gd_listItems.Children.Clear();
                // True when the previous row was shaded; rows 0, 2, 4… get changeFiledColor,
                // giving alternating row colours.
                bool previousShaded = false;
                foreach (VM_ipswItem item in ListSource)
                {
                    // Each item gets a new row control, and the row binds to the item through its
                    // DataContext.
                    Ipsw_item ipsw_listItem = new Ipsw_item();
                    ipsw_listItem.DataContext = item;

                    if (previousShaded)
                    {
                        previousShaded = false;
                    }
                    else
                    {
                        ipsw_listItem.changeFiledColor();
                        previousShaded = true;
                    }
                    gd_listItems.Children.Add(ipsw_listItem);
                }
            }
            catch (Exception e)
            {
                ui_utillity.logIt("[RefreshList] exception " + e.ToString());
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sort key is the button's x:Name, so it must match one of the names tested in
            // RefreshList.
            string sortBy= (sender as Button).Name;
            RefreshList(sortBy);
        }
    }
}
