/*
 * Builds a WPF panel where the user picks which firmware files to copy. On load it runs
 * LoadiOSModel on the first entry's Main_VM in the background, then turns each downloaded or
 * outDate entry into a copyfiles_item row; each row's file list and first tick come from the
 * Main_VM dictionaries and the show list. The rows live in vM_Copy.TotalItem. Three filter
 * drop-downs (category, model group, version) and a sort order decide which rows ListRefresf
 * places in FileList, and in what order. Check-box clicks only change view-model state; the list
 * is rebuilt when a drop-down closes or a sort button is pressed. Save gathers the distinct file
 * names of every ticked row and passes them to SaveEvent before raising closeEvent.
 */
using IosSoftwareManager.model;
using IosSoftwareManager.utillity;
using IosSoftwareManager.viewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static IosSoftwareManager.model.Pram;

namespace IosSoftwareManager.view.customControl
{
    /// <summary>
    /// UC_CopySetting.xaml 的互動邏輯
    /// </summary>
    public partial class UC_CopySetting : UserControl
    {
        /// <summary>
        /// Holds the rows (TotalItem), the three filter lists and their Now* selections; the
        /// Create* methods fill it, and it only becomes the DataContext after they finish.
        /// </summary>
        private VM_CopySetting vM_Copy = new VM_CopySetting();
        /// <summary>
        /// Raised by both the close and the save button; with no subscriber the ?.Invoke calls do
        /// nothing.
        /// </summary>
        public Event closeEvent;
        /// <summary>
        /// Receives the de-duplicated file names of the ticked rows from Save_Click, just before
        /// closeEvent is raised.
        /// </summary>
        public Event2 SaveEvent;
        public delegate void Event();
        public delegate void Event2(List<string> output);
        /// <summary>
        /// Not initialised, so it starts at the enum's first member, Category: the first list is
        /// sorted by category, then model group.
        /// </summary>
        private Preference Orderby;
        /// <summary>
        /// Flipped by every sort-button press, including a press on a different column, so the
        /// direction does not reset when the sort key changes.
        /// </summary>
        private bool Ascending = true;
        /// <summary>
        /// Source entries; only those in the downloaded or outDate state become rows, but the
        /// model-group and version builders scan the whole list.
        /// </summary>
        private List<VM_ipswItem> _ipswList;
        /// <summary>
        /// Names of files that count as shown; when empty, every file that exists counts, so rows
        /// are pre-ticked on availability alone.
        /// </summary>
        private List<string> _showList;
        /// <summary>
        /// Sort keys picked by a sort button's Tag; Order_Click compares the Tag with these names
        /// as text.
        /// </summary>
        private enum Preference
        {
            Category,
            ModelGroup,
            Version
        }
        /// <summary>
        /// Only stores the two lists and hooks Loaded; rows and filters are built when the control
        /// is loaded.
        /// </summary>
        public UC_CopySetting(List<VM_ipswItem> ipswList, List<string> showList)
        {
            InitializeComponent();
            ui_utillity.logIt("Start UC_CopySetting");
            _ipswList = ipswList;
            _showList = showList;
            // Loading is async, so a fault after the first await is caught inside
            // UC_CopySetting_Loaded and only logged there, not raised at the caller.
            Loaded += async (s, e) => await UC_CopySetting_Loaded();
        }
        /// <summary>
        /// Order matters: the model load finishes or fails first. Rows are built next, because the
        /// filter builders test against TotalItem. The builders then fill the Now* lists that
        /// ListRefresf filters on, and only after that is the DataContext set.
        /// </summary>
        private async Task UC_CopySetting_Loaded()
        {
            // Shown while the model loads on a worker thread.
            myBusyBlock.Visibility = Visibility.Visible;
            try
            {
                // LoadiOSModel is skipped for a null or empty list, and any exception from it is
                // logged, so the panel still opens.
                if (_ipswList != null && _ipswList.Count > 0)
                {
                    // Task.Run keeps the UI thread free while the busy block is visible; the await
                    // resumes on the UI thread, which the following steps need because they create
                    // controls and add them to FileList.
                    await Task.Run(() =>
                    {
                        //載入model資料
                        _ipswList[0].Main_VM.LoadiOSModel();
                    });
                }
            }
            catch (Exception e)
            {
                ui_utillity.logIt("[UC_CopySetting_Loaded] exception " + e.ToString());
            }

            // Hidden again whether or not the load threw, since the catch above swallows the
            // exception.
            myBusyBlock.Visibility = Visibility.Collapsed;
            CreateItem(_ipswList, _showList);
            CreateCategory();
            CreateModelGroup(_ipswList);
            CreateVersion(_ipswList);
            // Every category, model group and version the builders found is in its Now* list at
            // this point, so the first refresh filters with all values selected and sorts by
            // category ascending.
            ListRefresf();
            DataContext = vM_Copy;
        }
        /// <summary>
        /// Builds one row per entry whose state is downloaded or outDate; other states get no row.
        /// Every file found on disk is added to the row's file list. A row starts ticked when at
        /// least one of three file sets (current dmg, latest dmg, ini-listed files) is complete and
        /// present in ShowList.
        /// </summary>
        private void CreateItem(List<VM_ipswItem> ipswList, List<string> ShowList)
        {
            // Declared outside the loop but reset before each entry's ipsw check, so no value
            // carries over from one entry to the next.
            var Ipsw = false;
            // Collected locally and assigned to TotalItem once, at the end.
            List<copyfiles_item> temp = new List<copyfiles_item>();
            // rowIndex counts only included entries, so the initial alternating colour follows row
            // order, not the input index.
            int rowIndex = 0;
            foreach (VM_ipswItem item in ipswList)
            {
                // Any other state is skipped entirely: no row, no files and no rowIndex step.
                if ((item.States_check == states_check.downloaded) || (item.States_check == states_check.outDate))
                {
                    copyfiles_item copyfilesItem = new copyfiles_item(item.CatagoryLanguage, item.ModelGroup, item.Version);
                    // Each of the nine flags below means that one file exists and, when ShowList
                    // is non-empty, that its name is in ShowList; at the end they combine into
                    // three sets.
                    bool DMG = false;

                    #region DMG
                    //一般的dmg
                    
                    try
                    {
                        // FileInfo.Length throws when the file is absent, before AddToAllFile
                        // runs, so a missing file is neither listed nor sized; its flag stays
                        // false and only a log line is written.
                        if (item.Main_VM._dicDmg.ContainsKey(item.identifier))
                        {
                            string filename = item.Main_VM._dicDmg[item.identifier];
                            System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(Pram.DmgPath, filename));
                            copyfilesItem.AddToAllFile(filename, fi.Length); //long 類型的檔案大小
                            // An empty ShowList is treated as no restriction, so any file that
                            // exists counts; otherwise the exact file name must be in it.
                            if (ShowList.Count > 0)
                                DMG = ShowList.Contains(filename);
                            else
                                DMG = true;
                        }

                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[" + item.identifier + "] DMG_Exist exception " + e.ToString());
                    }
                    //一般的extra dmg
                    bool DMG_Extra = false;
                    try
                    {
                        string identifierextra = item.identifier + "_extra_1";
                        // Only the first extra key, the identifier plus _extra_1, is looked up.
                        if (item.Main_VM._dicDmgExtra.ContainsKey(identifierextra))
                        {
                            string filename = item.Main_VM._dicDmgExtra[identifierextra];
                            System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(Pram.DmgPath, filename));
                            copyfilesItem.AddToAllFile(filename, fi.Length); //long 類型的檔案大小
                            if (ShowList.Count > 0)
                                DMG_Extra = ShowList.Contains(filename);
                            else
                                DMG_Extra = true;
                        }
                        else
                        {
                            // A missing extra dmg does not block the set: the flag is true when
                            // the key is absent. It is false when the key is present but the file
                            // is missing or its name is not in ShowList.
                            DMG_Extra = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[" + item.identifier + "] DMG_Extra_Exist exception " + e.ToString());
                    }
                    //一般ipsw檔
                    Ipsw = false;
                    try
                    {
                        // The ipsw is added with no dictionary lookup, so a missing file here only
                        // logs and leaves Ipsw false.
                        System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(Pram.DmgPath, item.IpswName));
                        copyfilesItem.AddToAllFile(item.IpswName, fi.Length); //long 類型的檔案大小
                        if (ShowList.Count > 0)
                            Ipsw = ShowList.Contains(item.IpswName);
                        else
                            Ipsw = true;
                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[" + item.identifier + "] Ipsw_Exist exception " + e.ToString());
                    }

                    #endregion DMG

                    #region LastDmg
                    //最新的dmg
                    bool Last_DMG = false;
                    bool Last_DMG_Extra = false;
                    bool Last_Ipsw = false;
                    // The latest set mirrors the current one, except that its ipsw comes from
                    // _dicLastIpsw and needs both a key and a non-empty name; without them
                    // Last_Ipsw stays false and this set cannot tick the row.
                    try
                    {
                        if (item.Main_VM._dicLastDmg.ContainsKey(item.identifier))
                        {
                            string filename = item.Main_VM._dicLastDmg[item.identifier];
                            System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(Pram.DmgPath, filename));
                            copyfilesItem.AddToAllFile(filename, fi.Length); //long 類型的檔案大小
                            if (ShowList.Count > 0)
                                Last_DMG = ShowList.Contains(filename);
                            else
                                Last_DMG = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[" + item.identifier + "] LastDMG_Exist exception " + e.ToString());
                    }
                    //最新的extra dmg
                    try
                    {
                        string identifierextra = item.identifier + "_extra_1";
                        if (item.Main_VM._dicLastDmgExtra.ContainsKey(identifierextra))
                        {
                        
                            string filename = item.Main_VM._dicLastDmgExtra[identifierextra];
                            System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(Pram.DmgPath, filename));
                            copyfilesItem.AddToAllFile(filename, fi.Length); //long 類型的檔案大小
                            if (ShowList.Count > 0)
                                Last_DMG_Extra = ShowList.Contains(filename);
                            else
                                Last_DMG_Extra = true;
                        }
                        else
                        {
                            Last_DMG_Extra = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[" + item.identifier + "] LastDMG_Extra_Exist exception " + e.ToString());
                    }
                    //最新的ipsw檔
                    try
                    {
                        if (item.Main_VM._dicLastIpsw.ContainsKey(item.identifier))
                        {
                            string filename = item.Main_VM._dicLastIpsw[item.identifier];
                            if (!String.IsNullOrEmpty(filename))
                            {
                                System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(Pram.DmgPath, filename));
                                copyfilesItem.AddToAllFile(filename, fi.Length); //long 類型的檔案大小
                                if (ShowList.Count > 0)
                                    Last_Ipsw = ShowList.Contains(filename);
                                else
                                    Last_Ipsw = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[" + item.identifier + "] LastIPSW_Exist exception " + e.ToString());
                    }

                    #endregion LastDmg

                    #region IspwIni
                    // The ini set requires its dmg and its ipsw; dmg2 is optional in the same way
                    // as the extra dmgs, true when no key exists.
                    bool IpswIni_dmg = false;
                    bool IpswIni_dmg2 = false;
                    bool IpswIni_ipsw = false;
                    try
                    {
                        if (item.Main_VM._dicIpswIni_dmg.ContainsKey(item.identifier))
                        {
                            string filename = item.Main_VM._dicIpswIni_dmg[item.identifier];
                            System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(Pram.DmgPath, filename));
                            copyfilesItem.AddToAllFile(filename, fi.Length); //long 類型的檔案大小
                            if (ShowList.Count > 0)
                                IpswIni_dmg = ShowList.Contains(filename);
                            else
                                IpswIni_dmg = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[" + item.identifier + "] IpswDMG_Exist exception " + e.ToString());
                    }
                    try
                    {
                        if (item.Main_VM._dicIpswIni_dmg2.ContainsKey(item.identifier))
                        {
                            string filename = item.Main_VM._dicIpswIni_dmg2[item.identifier];
                            System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(Pram.DmgPath, filename));
                            copyfilesItem.AddToAllFile(filename, fi.Length); //long 類型的檔案大小
                            if (ShowList.Count > 0)
                                IpswIni_dmg2 = ShowList.Contains(filename);
                            else
                                IpswIni_dmg2 = true;
                        }
                        else
                        {
                            IpswIni_dmg2 = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[" + item.identifier + "] IpswDMG2_Exist exception " + e.ToString());
                    }
                    
                    try
                    {
                        if (item.Main_VM._dicIpswIni_ipsw.ContainsKey(item.identifier))
                        {
                            string filename = item.Main_VM._dicIpswIni_ipsw[item.identifier];
                            System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(Pram.DmgPath, filename));
                            copyfilesItem.AddToAllFile(filename, fi.Length); //long 類型的檔案大小
                            if (ShowList.Count > 0)
                                IpswIni_ipsw = ShowList.Contains(filename);
                            else
                                IpswIni_ipsw = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[" + item.identifier + "] IpswIpsw_Exist exception " + e.ToString());
                    }

                    #endregion IspwIni

                    //以上必須全部都有才會顯示
                    bool orginaldmg = DMG && DMG_Extra && Ipsw;
                    bool lastdmg = Last_DMG && Last_DMG_Extra && Last_Ipsw;
                    bool ipswini = IpswIni_dmg && IpswIni_dmg2 && IpswIni_ipsw;
                    // A row is pre-ticked if any one of the three sets is complete. Example:
                    // current dmg and ipsw shown, no extra dmg → DMG=true, DMG_Extra=true,
                    // Ipsw=true → ticked.
                    copyfilesItem.SetCheck(orginaldmg || lastdmg || ipswini);

                    // AddToAllFile is called once for each dictionary that lists a file, so a name
                    // shared by two sets reaches it twice; the size passed here is whatever
                    // getAllFileSizeSum returns for those calls.
                    copyfilesItem.SetIpsw(item.IpswName, copyfilesItem.getAllFileSizeSum()); //此項全部檔案大小
                    // Only the initial colour; ListRefresf recolours each row by its display
                    // position after filtering and sorting.
                    copyfilesItem.SetColor(rowIndex);
                    copyfilesItem.IsShowing = true;
                    temp.Add(copyfilesItem);
                    rowIndex++;
                }
            }
            // Replaces TotalItem as a whole; the filter builders, ListRefresf and Save_Click all
            // read this list.
            vM_Copy.TotalItem = temp;
        }

        /// <summary>
        /// Only categories that at least one row carries are offered, in the enum's declared order,
        /// and each is also put in NowCategory so it starts selected.
        /// </summary>
        private void CreateCategory()
        {
            // The item title is the literal text Show All, which Category_Click tests against,
            // while the selected label comes from the Show All resource, whose text may differ.
            vM_Copy.Category_Items.Add(new VM_CopySetting.Items("Show All"));
            vM_Copy.SelectedCategory = (string)App.Current.Resources["Show All"];
            foreach (var item in Enum.GetValues(typeof(category)).Cast<category>())
            {
                // Rows store their category as display text, so the enum name is mapped through
                // the application resources before the comparison.
                string category_string = (string)App.Current.Resources[item.ToString()];
                if (vM_Copy.TotalItem.Any(x => x.Catagory == category_string))
                {
                    try
                    {
                        vM_Copy.Category_Items.Add(new VM_CopySetting.Items((string)App.Current.Resources[item.ToString()]));
                        vM_Copy.NowCategory.Add(category_string);
                    }
                    catch (Exception e)
                    {
                        ui_utillity.logIt("[CreateCategory] exception " + e.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Model groups are offered in order of first appearance in ipswList; modelList stops a
        /// group being added twice, and a group is skipped unless some row carries it. Example:
        /// groups iPad, iPhone, iPad where the iPhone entry is neither downloaded nor outDate →
        /// items Show All, iPad.
        /// </summary>
        private void CreateModelGroup(List<VM_ipswItem> ipswList)
        {
            try
            {
                
                List<string> modelList = new List<string>();
                vM_Copy.ModelGroup_Items.Add(new VM_CopySetting.Items("Show All"));
                vM_Copy.SelectedModelGroup = (string)App.Current.Resources["Show All"];
                foreach (var item in ipswList)
                {
                    if (!modelList.Contains(item.ModelGroup.ToString()))
                    {
                        if (vM_Copy.TotalItem.Any(x => x.ModelGroup == item.ModelGroup.ToString()))
                        {
                            modelList.Add(item.ModelGroup.ToString());
                            vM_Copy.ModelGroup_Items.Add(new VM_CopySetting.Items(item.ModelGroup.ToString()));
                            vM_Copy.NowModelGroup.Add(item.ModelGroup.ToString());
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                ui_utillity.logIt("[CreateModelGroup] exception " + e.ToString());
            }
        }
        /// <summary>
        /// Same pattern for versions: distinct values in first-appearance order, only versions some
        /// row has, each also placed in NowVersion so it starts selected.
        /// </summary>
        private void CreateVersion(List<VM_ipswItem> ipswList)
        {
            try
            {
                List<Version> versionList = new List<Version>();//用來檢查有沒有起始號相同的
                vM_Copy.Version_Items.Add(new VM_CopySetting.Items("Show All"));
                vM_Copy.SelectedVersion = (string)App.Current.Resources["Show All"];
                foreach (var item in ipswList)
                {
                    if (!versionList.Contains(item.Version))
                    {
                        if (vM_Copy.TotalItem.Any(x => x.Version == item.Version)){
                            versionList.Add(item.Version);
                            vM_Copy.Version_Items.Add(new VM_CopySetting.Items(item.Version));
                            vM_Copy.NowVersion.Add(item.Version);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ui_utillity.logIt("[CreateVersion] exception " + e.ToString());
            }
        }
        /// <summary>
        /// Rebuilds FileList from TotalItem. A row is shown only when its category, model group and
        /// version are all in the current Now* lists. Hidden rows stay in TotalItem with IsShowing
        /// false, so their tick state still reaches Save_Click.
        /// </summary>
        private void ListRefresf()
        {
            try
            {
                List<copyfiles_item> copyfiles_items = new List<copyfiles_item>();
                foreach (var item in vM_Copy.TotalItem)
                {
                    if (vM_Copy.NowCategory.Contains(item.Catagory) && vM_Copy.NowModelGroup.Contains(item.ModelGroup) && vM_Copy.NowVersion.Contains(item.Version))
                    {
                        copyfiles_items.Add(item);
                        item.IsShowing = true;
                    }
                    else
                    {
                        item.IsShowing = false;
                    }
                }
                // Each key has a fixed tie-breaker (model group for category, category for the
                // other two), and descending reverses both keys; LINQ ordering is stable, so full
                // ties keep TotalItem order.
                if (Orderby == Preference.Category)
                {
                    if (Ascending)
                    {
                        copyfiles_items = copyfiles_items.OrderBy(x => x.Catagory).ThenBy(y => y.ModelGroup).ToList();
                    }
                    else
                    {
                        copyfiles_items = copyfiles_items.OrderByDescending(x => x.Catagory).ThenByDescending(y => y.ModelGroup).ToList();
                    }
                    
                }
                else if(Orderby == Preference.ModelGroup)
                {
                    if (Ascending)
                    {
                        copyfiles_items = copyfiles_items.OrderBy(x => x.ModelGroup).ThenBy(y => y.Catagory).ToList();
                    }
                    else
                    {
                        copyfiles_items = copyfiles_items.OrderByDescending(x => x.ModelGroup).ThenByDescending(y => y.Catagory).ToList();
                    }
                    
                }
                else if (Orderby == Preference.Version)
                {
                    if (Ascending)
                    {
                        copyfiles_items = copyfiles_items.OrderBy(x => x.Version).ThenBy(y => y.Catagory).ToList();
                    }
                    else
                    {
                        copyfiles_items = copyfiles_items.OrderByDescending(x => x.Version).ThenByDescending(y => y.Catagory).ToList();
                    }
                    
                }
                // Cleared before re-adding because each row is a single UI element, and a panel
                // cannot hold the same element twice.
                FileList.Children.Clear();
                int rowIndex = 0;
                foreach (var item in copyfiles_items)
                {
                    // Colours are reassigned by display position so the alternation stays unbroken
                    // once hidden rows are left out. Example: rows 0, 1, 2 with row 1 filtered out
                    // show at positions 0 and 1.
                    item.SetColor(rowIndex);
                    FileList.Children.Add(item);
                    rowIndex++;
                }
                // Called last, after IsShowing has been updated for every row and FileList
                // rebuilt.
                vM_Copy.CheckAllSelect(); //全選按鈕轉換
            }
            catch (Exception e)
            {
                ui_utillity.logIt("[ListRefresf] exception " + e.ToString());
            }

        }
        /// <summary>
        /// Toggles on the view model's current IsAllChecked: when it is set, everything is
        /// unticked; otherwise everything is ticked.
        /// </summary>
        private void AllSelect_Click(object sender, RoutedEventArgs e)
        {
            if (vM_Copy.IsAllChecked)
            {
                vM_Copy.SetAllSelect(false);
            }
            else
            {
                vM_Copy.SetAllSelect(true);
            }
        }

        /// <summary>
        /// Ticking boxes inside the drop-down only updates the view model; the list is filtered
        /// again here, when the drop-down closes.
        /// </summary>
        private void Category_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                ComboBox comboBox = (ComboBox)sender;
                // The ComboBox keeps no selected item after closing; the filter state lives in the
                // view model, not in SelectedIndex.
                comboBox.SelectedIndex = -1;
                // An empty selection goes through CategorySelectAll first. ShowCategory then
                // copies the selection, and RefreshAllNowList rebuilds the Now* lists that
                // ListRefresf reads.
                if (vM_Copy.SelectedCategory == "")
                {
                    vM_Copy.CategorySelectAll();
                }
                vM_Copy.ShowCategory = vM_Copy.SelectedCategory;
                vM_Copy.RefreshAllNowList();
                ListRefresf(); //更新畫面

            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[Category_DropDownClosed] exception " + ex.ToString());
            }
        }
        /// <summary>
        /// Handles clicks from the category check boxes, which are told apart by their Tag.
        /// </summary>
        private void Category_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag carries the item's Title, so this matches the literal "Show All" item added
                // in CreateCategory.
                if (((CheckBox)e.OriginalSource).Tag.ToString() == "Show All")
                {
                    // Show All toggles on AllCategorySelected: when not all are selected it
                    // selects all, otherwise it clears all.
                    if (!vM_Copy.AllCategorySelected)
                        vM_Copy.CategorySelectAll();
                    else
                        vM_Copy.CategoryUnSelectAll();
                }
                else
                {
                    // Any other box runs these two view-model calls in this order; nothing is
                    // redrawn until the drop-down closes.
                    vM_Copy.CategoryIsAllTrue();
                    vM_Copy.CategoryCheckSelected();
                }
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[Category_Click] exception " + ex.ToString());
            }
        }
        /// <summary>
        /// Same sequence as Category_DropDownClosed, for model groups.
        /// </summary>
        private void ModelGroup_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                ComboBox comboBox = (ComboBox)sender;
                comboBox.SelectedIndex = -1;
                if (vM_Copy.SelectedModelGroup == "")
                {
                    vM_Copy.ModelGroupSelectAll();
                }
                vM_Copy.ShowModelGroup = vM_Copy.SelectedModelGroup;
                vM_Copy.RefreshAllNowList();
                ListRefresf(); //更新畫面
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[ModelGroup_DropDownClosed] exception " + ex.ToString());
            }
        }
        /// <summary>
        /// Same Tag test and branches as Category_Click, against the model-group state.
        /// </summary>
        private void ModelGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((CheckBox)e.OriginalSource).Tag.ToString() == "Show All")
                {
                    if (!vM_Copy.AllModelGroupSelected)
                        vM_Copy.ModelGroupSelectAll();
                    else
                        vM_Copy.ModelGroupUnSelectAll();
                }
                else
                {
                    vM_Copy.ModelGroupIsAllTrue();
                    vM_Copy.ModelGroupCheckSelected();
                }
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[ModelGroup_Click] exception " + ex.ToString());
            }
        }
        /// <summary>
        /// Same sequence as Category_DropDownClosed, for versions.
        /// </summary>
        private void Version_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                ComboBox comboBox = (ComboBox)sender;
                comboBox.SelectedIndex = -1;
                if (vM_Copy.SelectedVersion == "")
                {
                    vM_Copy.VersionSelectAll();
                }
                vM_Copy.ShowVersion = vM_Copy.SelectedVersion;
                vM_Copy.RefreshAllNowList();
                ListRefresf(); //更新畫面
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[Version_DropDownClosed] exception " + ex.ToString());
            }
        }
        /// <summary>
        /// Same Tag test and branches as Category_Click, against the version state.
        /// </summary>
        private void Version_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((CheckBox)e.OriginalSource).Tag.ToString() == "Show All")
                {
                    if (!vM_Copy.AllVersionSelected)
                        vM_Copy.VersionSelectAll();
                    else
                        vM_Copy.VersionUnSelectAll();
                }
                else
                {
                    vM_Copy.VersionIsAllTrue();
                    vM_Copy.VersionCheckSelected();
                }
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[Version_Click] exception " + ex.ToString());
            }
        }
        /// <summary>
        /// 排序按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Order_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The key is read from the button's Tag as text; a Tag that matches no key leaves
                // Orderby unchanged, but the direction still flips below.
                Button b = (Button)e.OriginalSource;
                if (Preference.Category.ToString() == (string)b.Tag)
                {
                    Orderby = Preference.Category;
                }
                else if (Preference.ModelGroup.ToString() == (string)b.Tag)
                {
                    Orderby = Preference.ModelGroup;

                }
                else if (Preference.Version.ToString() == (string)b.Tag)
                {
                    Orderby = Preference.Version;

                }
                //切換升降冪順序
                Ascending = !Ascending;
                // Ascending has just flipped, so a press on any column reverses the previous
                // direction. Example: starting at Category ascending, pressing Version gives
                // Version descending, pressing Version again gives ascending, and pressing
                // Category then gives Category descending.
                ListRefresf(); //更新畫面並重新攔位
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[Order_Click] exception " + ex.ToString());
            }
        }

        /// <summary>
        /// Raises closeEvent without collecting or saving anything; the log line is written after
        /// the handlers return.
        /// </summary>
        private void close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                closeEvent?.Invoke();
                ui_utillity.logIt("UC_CopySetting close");
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[close_Click] exception " + ex.ToString());
            }
        }

        /// <summary>
        /// Collects the file names of every ticked row in TotalItem, visible or not, keeping only
        /// the first occurrence of each name. Example: ticked rows with files {a.dmg, b.ipsw} and
        /// {a.dmg, c.ipsw} → a.dmg, b.ipsw, c.ipsw.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> output = new List<string>();
                //取得勾選道的項目
                foreach (var item in vM_Copy.TotalItem)
                {
                    if (item.IsChecked)
                    {
                        for (int i = 0; i < item.AllFile.Count; i++)
                        {
                            if (!output.Contains(item.AllFile[i]))
                            {
                                output.Add(item.AllFile[i]);
                            }
                        }

                    }
                }
                // SaveEvent runs before closeEvent; if a SaveEvent handler throws, the catch logs
                // it and closeEvent is not raised.
                SaveEvent?.Invoke(output);
                closeEvent?.Invoke();
                ui_utillity.logIt("UC_CopySetting Save and close");
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[Save_Click] exception " + ex.ToString());
            }
        }
    }
}
