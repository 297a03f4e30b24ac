/*
 * Drives a copy-settings window with three filter lists (category, model group and version), each
 * a collection of Items whose entry at index 0 acts as the "all" entry. For each list, select-all,
 * unselect-all, an all-check that keeps entry 0 in step with the others, and a summary builder
 * that writes a comma-joined string to SelectedX, mirrored into ShowX. Assigning TotalItem
 * subscribes to every file item's StatusChanged. Each tick is then copied to items with the same
 * FileName, then IsAllChecked and the de-duplicated TotalSize are recomputed. RefreshAllNowList
 * copies the ticked entries, skipping index 0, into the Now lists. Most methods catch exceptions
 * and only log them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using IosSoftwareManager.view.customControl;

namespace IosSoftwareManager.viewModel
{
    public class VM_CopySetting : ViewModelBase
    {
        public VM_CopySetting()
        {
            // Logs construction through the shared logging helper.
            utillity.ui_utillity.logIt("Start VM_CopySetting");
        }
        public delegate void Event();
        /// <summary>
        /// Plain delegate fields the owner assigns; nothing in this class invokes them.
        /// </summary>
        public Event closeEvent;
        public Event SaveEvent;
        /// <summary>
        /// One selectable filter entry. Title is the key or version string, Text is what the list
        /// shows, and IsSelected starts true.
        /// </summary>
        public class Items : ViewModelBase
        {
            public Items(string title)
            {
                this.Title = title;
                // Text is looked up in application resources by title and falls back to the title
                // itself when the key is absent.
                this.Text = (string)Application.Current.Resources[title] ?? title;
            }
            public Items(Version title)
            {
                this.Title = title.ToString();
                // Assigning Version also sets Text through the Version setter, so version entries
                // show their version string.
                this.Version = title;
            }
            public string Title { get; set; }
            private string _Text;
            public string Text
            {
                get { return _Text; }
                set { _Text = value; NotifyPropertyChanged("Text"); }
            }
            private Version _Version;
            public Version Version
            {
                get { return _Version; }
                set
                {
                    _Version = value;
                    Text = value.ToString();
                    
                }
            }
            private bool _IsSelected = true;
            public bool IsSelected
            {
                get { return _IsSelected; }
                set { _IsSelected = value; NotifyPropertyChanged("IsSelected"); }
            }
        }


        #region Category_Items設定
        /// <summary>
        /// Plain auto-property with no change notification; the select, unselect and all-check
        /// methods keep it in step.
        /// </summary>
        public bool AllCategorySelected { get; set; } = true;
        private string _ShowCategory;

        public string ShowCategory
        {
            get { return _ShowCategory; }
            set { this._ShowCategory = value; NotifyPropertyChanged("ShowCategory"); }
        }
        private string _SelectedCategory;

        public string SelectedCategory
        {
            get { return _SelectedCategory; }
            // Assigning SelectedCategory also assigns ShowCategory, which raises the notification;
            // SelectedCategory itself raises none.
            set { this._SelectedCategory = value; ShowCategory = value; }
        }

        private ObservableCollection<Items> _Category_Items = new ObservableCollection<Items>();

        public ObservableCollection<Items> Category_Items
        {
            get { return _Category_Items; }
            set { _Category_Items = value; NotifyPropertyChanged("Category_Items"); }
        }
        /// <summary>
        /// 全選Category項
        /// </summary>
        public void CategorySelectAll()
        {
            try
            {
                foreach (Items p in this.Category_Items)
                {
                    p.IsSelected = true;
                }
                AllCategorySelected = true;
                // The summary becomes the "all" entry's text. An empty list throws here after the
                // loop, and the exception is caught below and logged.
                SelectedCategory = Category_Items[0].Text;
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[CategorySelectAll] exception " + ex.ToString());
            }
        }

        /// <summary>
        /// 全不選Category項
        /// </summary>
        public void CategoryUnSelectAll()
        {
            try
            {
                foreach (Items p in this.Category_Items)
                {
                    p.IsSelected = false;
                }
                AllCategorySelected = false;
                // An empty summary means nothing is ticked; CategoryCheckSelected produces the
                // same empty string in that case.
                SelectedCategory = "";
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[CategoryUnSelectAll] exception " + ex.ToString());
            }
        }

        /// <summary>
        /// 檢查Category項是否全選
        /// </summary>
        public void CategoryIsAllTrue()
        {
            try
            {
                bool allSelected = true;
                // Starts at 1 so the "all" entry is not judged against itself. For example, [All,
                // A ticked, B unticked] unticks All. With only entry 0 present, the loop is
                // skipped and All is ticked.
                for (int i = 1; i < this.Category_Items.Count; i++)
                {
                    if (this.Category_Items[i].IsSelected == false)
                    {
                        allSelected = false;
                        this.Category_Items[0].IsSelected = false;
                        AllCategorySelected = false;
                        break;
                    }
                }
                if (allSelected == true)
                {
                    this.Category_Items[0].IsSelected = true;
                    AllCategorySelected = true;
                }
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[CategoryIsAllTrue] exception " + ex.ToString());
            }
        }

        /// <summary>
        /// Unlike its siblings this has no catch, so an empty Category_Items throws at index 0 to
        /// the caller. If entry 0 is ticked, its text alone is the summary.
        /// </summary>
        public void CategoryCheckSelected()
        {
            if (Category_Items[0].IsSelected)
            {
                SelectedCategory = Category_Items[0].Text;
                return;
            }
            else
            {
                SelectedCategory = "";
            }
            // Entry 0 is unticked by this point, so only real entries are joined. For example, A
            // and C ticked with B unticked give "A,C".
            foreach (Items p in Category_Items)
            {
                if (p.IsSelected)
                {
                    SelectedCategory = SelectedCategory + p.Text + ",";
                }
            }
            if (SelectedCategory != "")
            {
                // Drops the trailing comma left by the loop.
                SelectedCategory = SelectedCategory.Remove(SelectedCategory.Length - 1, 1);
            }
        }
        #endregion

        #region ModelGroup_Items設定   
        /// <summary>
        /// Kept in step by the ModelGroup methods; it raises no change notification.
        /// </summary>
        public bool AllModelGroupSelected { get; set; } = true;

        private string _ShowModelGroup;

        public string ShowModelGroup
        {
            get { return _ShowModelGroup; }
            set { this._ShowModelGroup = value; NotifyPropertyChanged("ShowModelGroup"); }
        }
        private string _SelectedModelGroup;

        public string SelectedModelGroup
        {
            get { return _SelectedModelGroup; }
            // Mirrors into ShowModelGroup, which is the property that notifies.
            set { this._SelectedModelGroup = value; ShowModelGroup = value; }
        }

        private ObservableCollection<Items> _ModelGroup_Items = new ObservableCollection<Items>();

        public ObservableCollection<Items> ModelGroup_Items
        {
            get { return _ModelGroup_Items; }
            set { _ModelGroup_Items = value; NotifyPropertyChanged("ModelGroup_Items"); }
        }


        /// <summary>
        /// 全選ModelGroup項
        /// </summary>
        public void ModelGroupSelectAll()
        {
            try
            {
                foreach (Items p in this.ModelGroup_Items)
                {
                    p.IsSelected = true;
                }
                AllModelGroupSelected = true;
                // Same as the category version: the summary is entry 0's text, and an empty list
                // is caught and logged.
                SelectedModelGroup = ModelGroup_Items[0].Text;
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[ModelGroupSelectAll] exception " + ex.ToString());
            }
        }

        /// <summary>
        /// 全不選ModelGroup項
        /// </summary>
        public void ModelGroupUnSelectAll()
        {
            try
            {
                foreach (Items p in this.ModelGroup_Items)
                {
                    p.IsSelected = false;
                }
                AllModelGroupSelected = false;
                SelectedModelGroup = "";
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[ModelGroupUnSelectAll] exception " + ex.ToString());
            }
        }

        /// <summary>
        /// 檢查ModelGroup項是否全選
        /// </summary>
        public void ModelGroupIsAllTrue()
        {
            try
            {
                bool allSelected = true;
                // Skips index 0. The first unticked entry clears the "all" entry and stops the
                // scan; otherwise the "all" entry is ticked.
                for (int i = 1; i < this.ModelGroup_Items.Count; i++)
                {
                    if (this.ModelGroup_Items[i].IsSelected == false)
                    {
                        allSelected = false;
                        this.ModelGroup_Items[0].IsSelected = false;
                        AllModelGroupSelected = false;
                        break;
                    }
                }
                if (allSelected == true)
                {
                    this.ModelGroup_Items[0].IsSelected = true;
                    AllModelGroupSelected = true;
                }
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[ModelGroupIsAllTrue] exception " + ex.ToString());
            }
        }
        public void ModelGroupCheckSelected()
        {
            try
            {
                // The "all" entry wins: when ticked, the summary is its text alone, whatever the
                // other ticks are.
                if (ModelGroup_Items[0].IsSelected)
                {
                    SelectedModelGroup = ModelGroup_Items[0].Text;
                    return;
                }
                else
                {
                    SelectedModelGroup = "";
                }
                foreach (Items p in ModelGroup_Items)
                {
                    if (p.IsSelected)
                    {
                        // Builds "X,Y," from the ticked entries; the trailing comma is removed
                        // below.
                        SelectedModelGroup = SelectedModelGroup + p.Text + ",";
                    }
                }
                if (SelectedModelGroup != "")
                {
                    SelectedModelGroup = SelectedModelGroup.Remove(SelectedModelGroup.Length - 1, 1);
                }
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[ModelGroupCheckSelected] exception " + ex.ToString());
            }
        }
        #endregion

        #region Version_Items設定

        /// <summary>
        /// Kept in step by the Version methods; it raises no change notification.
        /// </summary>
        public bool AllVersionSelected { get; set; } = true;
        private string _ShowVersion;

        public string ShowVersion
        {
            get { return _ShowVersion; }
            set { this._ShowVersion = value; NotifyPropertyChanged("ShowVersion"); }
        }
        private string _SelectedVersion;

        public string SelectedVersion
        {
            get { return _SelectedVersion; }
            // Mirrors into ShowVersion, which is the property that notifies.
            set { this._SelectedVersion = value; ShowVersion = value; }
        }

        private ObservableCollection<Items> _Version_Items = new ObservableCollection<Items>();

        public ObservableCollection<Items> Version_Items
        {
            get { return _Version_Items; }
            set { _Version_Items = value; NotifyPropertyChanged("Version_Items"); }
        }
        /// <summary>
        /// 全選Version項
        /// </summary>
        public void VersionSelectAll()
        {
            try
            {
                foreach (Items p in this.Version_Items)
                {
                    p.IsSelected = true;
                }
                AllVersionSelected = true;
                // Summary becomes the "all" entry's text; an empty list is caught and logged.
                SelectedVersion = Version_Items[0].Text;
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[VersionSelectAll] exception " + ex.ToString());
            }
        }

        /// <summary>
        /// 全不選Version項
        /// </summary>
        public void VersionUnSelectAll()
        {
            try
            {
                foreach (Items p in this.Version_Items)
                {
                    p.IsSelected = false;
                }
                AllVersionSelected = false;
                SelectedVersion = "";
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[VersionUnSelectAll] exception " + ex.ToString());
            }
        }

        /// <summary>
        /// 檢查Version項是否全選
        /// </summary>
        public void VersionIsAllTrue()
        {
            try
            {
                bool allSelected = true;
                // Same all-check as the other lists: index 0 is skipped, and it is cleared on the
                // first unticked entry and ticked otherwise.
                for (int i = 1; i < this.Version_Items.Count; i++)
                {
                    if (this.Version_Items[i].IsSelected == false)
                    {
                        allSelected = false;
                        this.Version_Items[0].IsSelected = false;
                        AllVersionSelected = false;
                        break;
                    }
                }
                if (allSelected == true)
                {
                    this.Version_Items[0].IsSelected = true;
                    AllVersionSelected = true;
                }
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[VersionIsAllTrue] exception " + ex.ToString());
            }
        }

        public void VersionCheckSelected()
        {
            try
            {
                if (Version_Items[0].IsSelected)
                {
                    SelectedVersion = Version_Items[0].Text;
                    return;
                }
                else
                {
                    SelectedVersion = "";
                }
                foreach (Items p in Version_Items)
                {
                    if (p.IsSelected)
                    {
                        // Joins Version values rather than Text. A ticked entry built from a
                        // string has no Version and adds an empty segment, so such an entry then
                        // 1.2 give ",1.2".
                        SelectedVersion = SelectedVersion + p.Version?.ToString() + ",";
                    }
                }
                if (SelectedVersion != "")
                {
                    SelectedVersion = SelectedVersion.Remove(SelectedVersion.Length - 1, 1);
                }
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[VersionCheckSelected] exception " + ex.ToString());
            }
        }
        #endregion

        #region IsAllChecked
        /// <summary>
        /// Starts true; CheckAllSelect and SetAllSelect recompute it.
        /// </summary>
        private bool _IsAllChecked = true;

        public bool IsAllChecked
        {
            get { return _IsAllChecked; }
            set { _IsAllChecked = value; NotifyPropertyChanged("IsAllChecked"); }
        }
        #endregion

        #region TotalSize
        /// <summary>
        /// Holds the formatted text written by RefreshTotalSize, not a number.
        /// </summary>
        private string _TotalSize = "";

        public string TotalSize
        {
            get { return _TotalSize; }
            set { _TotalSize = value; NotifyPropertyChanged("TotalSize"); }
        }
        #endregion

        #region TotalItem
        private List<copyfiles_item> _TotalItem;

        public List<copyfiles_item> TotalItem
        {
            get { return _TotalItem; }
            set
            {
                _TotalItem = value;
                // The incoming list must not be null, since this loop is outside any catch. Each
                // item's tick changes are routed to Item_StatusChanged.
                foreach (copyfiles_item item in value)
                {
                    item.StatusChanged += Item_StatusChanged;
                }
                RefreshTotalSize();
            }
        }
        private void Item_StatusChanged(string FileName, bool IsChecked)
        {
            // Order matters: same-named items are synced first, so the all-check and the size
            // total below see consistent ticks.
            CheckOther(FileName, IsChecked);
            CheckAllSelect();
            RefreshTotalSize();
        }
        /// <summary>
        /// Copies a tick to every item sharing the FileName. Items already in that state are
        /// skipped, so SetCheck is called only where the state differs.
        /// </summary>
        private void CheckOther(string FileName, bool IsChecked)
        {
            try
            {
                foreach (copyfiles_item item in TotalItem)
                {
                    if (item.FileName == FileName)
                    {
                        if (item.IsChecked != IsChecked)
                        {
                            item.SetCheck(IsChecked);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[CheckOther] exception " + ex.ToString());
            }
        }
        public void CheckAllSelect()
        {
            try
            {
                IsAllChecked = true;
                foreach (copyfiles_item item in TotalItem)
                {
                    // Hidden items are ignored, so a hidden unticked item still leaves
                    // IsAllChecked true.
                    if (item.IsChecked == false && item.IsShowing == true)
                    {
                        IsAllChecked = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[CheckAllSelect] exception " + ex.ToString());
            }
        }
        public void SetAllSelect(bool value)
        {
            try
            {
                foreach (copyfiles_item item in TotalItem)
                {
                    // Only showing items are ticked directly. CheckOther then carries the tick to
                    // same-named items, including hidden ones.
                    if (item.IsShowing == true)
                    {
                        item.SetCheck(value);
                        CheckOther(item.FileName, value);
                    }
                }
                // Set straight from the argument rather than recomputed by CheckAllSelect.
                IsAllChecked = value;
                RefreshTotalSize();
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[SetAllSelect] exception " + ex.ToString());
            }
        }
        #endregion

        public List<string> NowCategory { get; set; } = new List<string>();
        public List<string> NowModelGroup { get; set; } = new List<string>();
        public List<Version> NowVersion { get; set; } = new List<Version>();

        public void RefreshAllNowList()
        {
            try
            {
                NowCategory.Clear();
                NowModelGroup.Clear();
                NowVersion.Clear();
                // Index 0, the "all" entry, is skipped, so the Now lists hold only real entries.
                for (int i = 1; i < this.Category_Items.Count; i++)
                {
                    if (Category_Items[i].IsSelected == true)
                    {
                        // Stores Text, which may be a resource-looked-up display string rather
                        // than Title.
                        NowCategory.Add(Category_Items[i].Text);
                    }
                }
                for (int i = 1; i < this.ModelGroup_Items.Count; i++)
                {
                    if (ModelGroup_Items[i].IsSelected == true)
                    {
                        NowModelGroup.Add(ModelGroup_Items[i].Text);
                    }
                }
                for (int i = 1; i < this.Version_Items.Count; i++)
                {
                    if (Version_Items[i].IsSelected == true)
                    {
                        // Stores the Version object; an entry built from a string adds null.
                        NowVersion.Add(Version_Items[i].Version);
                    }
                }
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[RefreshAllNowList] exception " + ex.ToString());
            }
        }

        private void RefreshTotalSize()
        {
            try
            {
                // Counts a ticked item's whole TotalSize once it brings at least one file not yet
                // seen. For example, X {a,b} size 10 and Y {b} size 4 give 10; adding Z {b,c} size
                // 6 gives 16. A ticked item with no files is never counted.
                Int64 Total = 0;
                List<string> AlreadyRead = new List<string>();
                foreach (copyfiles_item item in TotalItem)
                {
                    bool HasNewFile = false;
                    if (item.IsChecked)
                    {
                        foreach (string file in item.AllFile)
                        {
                            if (!AlreadyRead.Contains(file))
                            {
                                AlreadyRead.Add(file);
                                HasNewFile = true;
                            }
                        }
                        if (HasNewFile)
                        {
                            Total = Total + item.TotalSize;
                        }
                    }
                }
                // An exception anywhere above leaves the previous TotalSize text in place and is
                // only logged.
                TotalSize = utillity.ui_utillity.sizeToGBDisplay(Total);
            }
            catch (Exception ex)
            {
                utillity.ui_utillity.logIt("[RefreshTotalSize] exception " + ex.ToString());
            }
        }
    }
}
