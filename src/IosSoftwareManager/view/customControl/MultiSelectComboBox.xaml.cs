/*
 * A drop-down of check boxes built from the keys of a bound dictionary, with a leading "Show All"
 * row. Each click rewrites the bound SelectedItems dictionary with the ticked keys and their
 * source values, then rebuilds the Text summary. The summary is a comma list of localized titles,
 * or the "Show All" text when every item is ticked. Node is the row model; besides the tick it
 * carries status flags derived from its title and a progress value.
 */
using IosSoftwareManager.model;
using IosSoftwareManager.viewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace IosSoftwareManager.view.customControl
{
    public partial class MultiSelectComboBox : UserControl
    {
        /// <summary>
        /// Raised every time the drop-down closes, after an empty selection has been turned into
        /// select-all.
        /// </summary>
        public event EventHandler UserControlClicked;
        /// <summary>
        /// The rows bound to the combo. Index 0 is the "Show All" node whenever ItemsSource has
        /// entries, and SetText and SelectAll read its text from there.
        /// </summary>
        private ObservableCollection<Node> _nodeList;
        private List<string> _listSelectedItems;
        /// <summary>
        /// Set by SelectAll and cleared by UnSelectAll or by a partial selection in SetText. A
        /// click on "Show All" reads it to decide whether to tick or untick everything.
        /// </summary>
        public bool isAllSelected;

        public MultiSelectComboBox()
        {
            InitializeComponent();
            _nodeList = new ObservableCollection<Node>();
            _listSelectedItems = new List<string>();
        }

        /// <summary>
        /// Each key becomes a row title, and each value is what SelectedItems receives for that key
        /// when its row is ticked.
        /// </summary>
        public Dictionary<string, object> ItemsSource
        {
            set { SetValue(ItemsSourceProperty, value); }
            get { return (Dictionary<string, object>)GetValue(ItemsSourceProperty); }
        }
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(Dictionary<string, object>),
                typeof(MultiSelectComboBox),
                new FrameworkPropertyMetadata(null,
                    new PropertyChangedCallback(OnItemsSourceChanged)));

        
        /// <summary>
        /// The control clears and refills this dictionary in place whenever it is non-null. Because
        /// the instance is not replaced, those content changes do not raise the property-changed
        /// callback.
        /// </summary>
        public Dictionary<string, object> SelectedItems
        {
            set { SetValue(SelectedItemsProperty, value); }
            get { return (Dictionary<string, object>)GetValue(SelectedItemsProperty); }
        }
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(Dictionary<string, object>),
                typeof(MultiSelectComboBox),
                new FrameworkPropertyMetadata(null,
                    new PropertyChangedCallback(OnSelectedItemsChanged)));

        
        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(MultiSelectComboBox),
                new UIPropertyMetadata(string.Empty));


        
        /// <summary>
        /// Shown whenever Text would otherwise be empty, including while SelectedItems is still
        /// null.
        /// </summary>
        public string DefaultText
        {
            set { SetValue(DefaultTextProperty, value); }
            get { return (string)GetValue(DefaultTextProperty); }
        }
        public static readonly DependencyProperty DefaultTextProperty =
            DependencyProperty.Register("DefaultText", typeof(string), typeof(MultiSelectComboBox),
                new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Rebuilding the rows drops every tick, so they are reapplied from SelectedItems when it
        /// is already set.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiSelectComboBox)d;
            control.DisplayInControl();
            // The new nodes take their ticks from SelectedItems, whichever binding updates first.
            if (control.SelectedItems != null)
            {
                OnSelectedItemsChanged(d, e);
            }
        }
        /// <summary>
        /// SelectNodes only ticks rows and never unticks them, so ticks are cleared only when the
        /// rows are rebuilt.
        /// </summary>
        public static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiSelectComboBox)d;
            control.SelectNodes();
            control.SetText();
        }
        /// <summary>
        /// Other rows count ticked real items. For example, with three items there are four nodes,
        /// and ticking the third makes the count 3, which equals 4 - 1, so "Show All" becomes
        /// ticked as well. Unticking any item unticks "Show All".
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).Tag.ToString() == "Show All")
            {
                if (!isAllSelected)
                {
                    SelectAll();
                }
                else
                {
                    UnSelectAll();
                }
            }
            else
            {
                int itemCount = 0;
                foreach (var item in _nodeList)
                {
                    if (item.IsSelected == true && item.Title != "Show All")
                    {
                        itemCount = itemCount + 1;
                    }
                }
                if (itemCount == _nodeList.Count - 1)
                {
                    // Relies on the "Show All" node, which DisplayInControl adds whenever
                    // ItemsSource is non-empty.
                    _nodeList.FirstOrDefault(i => i.Title == "Show All").IsSelected = true;
                }
                else
                {
                    _nodeList.FirstOrDefault(i => i.Title == "Show All").IsSelected = false;
                }
            }
            SetSelectedItems();

            SetText();
        }

        /// <summary>
        /// Matches selected keys to row titles; keys with no matching row are ignored.
        /// </summary>
        private void SelectNodes()
        {
            foreach (KeyValuePair<string, object> keyValue in SelectedItems)
            {
                var node = _nodeList.FirstOrDefault(i => i.Title == keyValue.Key);
                if (node != null)
                {
                    node.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Reads ItemsSource directly, so it expects a non-null dictionary. An empty one leaves the
        /// list empty, with no "Show All" row.
        /// </summary>
        private void DisplayInControl()
        {
            _nodeList.Clear();
            //Add Show All item
            if (ItemsSource.Count > 0)
            {
                _nodeList.Add(new Node("Show All"));
            }

            foreach (KeyValuePair<string, object> keyValue in ItemsSource)
            {
                Node node = new Node(keyValue.Key);
                _nodeList.Add(node);
            }
            MultiSelectCombo.ItemsSource = _nodeList;
        }

        /// <summary>
        /// The "Show All" row is skipped because it has no entry in ItemsSource to take a value
        /// from.
        /// </summary>
        private void SetSelectedItems()
        {
            if (SelectedItems == null)
            {
                SelectedItems = new Dictionary<string, object>();
            }
            SelectedItems.Clear();
            foreach (var item in _nodeList)
            {
                if (item.IsSelected && item.Title != "Show All" && ItemsSource.Count>0)
                {
                    SelectedItems.Add(item.Title, ItemsSource[item.Title]);
                }
            }

            //prevent empty
            foreach (var item in _nodeList)
            {
                if (SelectedItems.Count == 0 && item.Title != "Show All")
                {
                    SelectedItems.Add(item.Title, ItemsSource[item.Title]);
                }
            }
        }

        /// <summary>
        /// Either collects the localized titles of the ticked real rows, or stops at a ticked "Show
        /// All" and uses its text alone.
        /// </summary>
        private void SetText()
        {
            if (SelectedItems != null)
            {
                int itemCount = 0;
                var selectedAllText = new StringBuilder();

                foreach (var item in _nodeList)
                {
                    if (item.IsSelected && item.Title == "Show All")
                    {
                        selectedAllText = new StringBuilder();
                        selectedAllText.Append(item.GetLanguage);
                        // Setting the full count makes the check below treat a ticked "Show All"
                        // as all selected.
                        itemCount = _nodeList.Count();
                        break;
                    }
                    else if (item.IsSelected && item.Title != "Show All")
                    {
                        itemCount = itemCount + 1;
                        selectedAllText.Append(item.GetLanguage);
                        selectedAllText.Append(',');
                    }
                }

                // Every real item ticked gives Count - 1, and "Show All" ticked gives Count. For
                // example, rows Show All, A and B with A and B ticked give 2 == 3 - 1, so the text
                // becomes the "Show All" text. With an empty list 0 == 0 also matches; indexing
                // row 0 then throws, and the catch leaves the previous text.
                if (itemCount == (_nodeList.Count()) - 1 || itemCount == _nodeList.Count())
                {
                    try
                    {
                        selectedAllText = new StringBuilder();
                        selectedAllText.Append(_nodeList[0].GetLanguage);
                    }
                    catch (Exception)
                    {
                    }

                    SelectAll();
                }
                else
                {
                    isAllSelected = false;
                }

                // Drops the comma left after the last title.
                Text = selectedAllText.ToString().TrimEnd(',');
            }

            //DefaultText if Text empty
            if (string.IsNullOrEmpty(Text))
            {
                Text = DefaultText;
            }
        }

        /// <summary>
        /// Ticks every row, "Show All" included, and shows its text. Indexing row 0 throws on an
        /// empty list, which the catch absorbs. SelectedItems is left unchanged; callers that need
        /// it updated call SetSelectedItems afterwards.
        /// </summary>
        private void SelectAll()
        {
            foreach (var nodeItem in _nodeList)
            {
                nodeItem.IsSelected = true;
            }
            try
            {
                StringBuilder selectedAllText = new StringBuilder();
                selectedAllText.Append(_nodeList[0].GetLanguage);
                Text = selectedAllText.ToString().TrimEnd(',');
            }
            catch (Exception)
            {
            }
            isAllSelected = true;
        }

        /// <summary>
        /// Unticks every row. CheckBox_Click then calls SetSelectedItems, which falls back to the
        /// first real item, and SetText, which with nothing ticked yields empty text and so
        /// DefaultText.
        /// </summary>
        private void UnSelectAll()
        {
            foreach (var nodeItem in _nodeList)
            {
                nodeItem.IsSelected = false;
            }
            isAllSelected = false;
        }

        /// <summary>
        /// If the user closes with nothing ticked, every row is ticked and SelectedItems is
        /// refilled before listeners are notified. SelectAll has already set Text.
        /// </summary>
        private void MultiSelectCombo_DropDownClosed(object sender, System.EventArgs e)
        {
           int count= 0;
            foreach (var item in _nodeList)
            {
                if(item.IsSelected==true)
                {
                    count++;
                }
            }
            if (count == 0)
            {
                SelectAll();
                SetSelectedItems();
            }

            UserControlClicked?.Invoke(this, EventArgs.Empty); 
        }
    }

    /// <summary>
    /// A row model whose title also drives four status flags. Most setters raise PropertyChanged
    /// even when the value is unchanged; Progress raises only when it actually changes.
    /// </summary>
    public class Node : System.ComponentModel.INotifyPropertyChanged
    {
        private string _title;

        private bool _isSelected;

        private bool _isDownloaded;

        private bool _isOutDate;

        private bool _isClose;

        private bool _isDownloading;

        public Node(string title)
        {
            Title = title;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // Each flag is true only when the title equals the name of its states_check
                // member; titles such as "Show All" leave all four false.
                IsDownloaded = _title == states_check.downloaded.ToString();
                IsOutDate = _title == states_check.outDate.ToString();
                IsClose = _title == states_check.Closed.ToString();
                IsDownloading = _title == states_check.downloading.ToString();

                NotifyPropertyChanged("Title");
            }
        }
        /// <summary>
        /// Uses the application resource keyed by the title when one exists and falls back to the
        /// raw title. The resource is cast to string, so it is expected to be text.
        /// </summary>
        public string GetLanguage
        {
            get
            {
                if ((string)Application.Current.Resources[Title] != null)
                    return (string)Application.Current.Resources[Title];
                else
                    return Title;
            }
        }

        public bool IsDownloaded
        {
            get { return _isDownloaded; }
            set
            {
                _isDownloaded = value;
                NotifyPropertyChanged("IsDownloaded");
            }
        }

        public bool IsOutDate
        {
            get { return _isOutDate; }
            set
            {
                _isOutDate = value;
                NotifyPropertyChanged("IsOutDate");
            }
        }

        public bool IsClose
        {
            get { return _isClose; }
            set
            {
                _isClose = value;
                NotifyPropertyChanged("IsClose");
            }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                _isDownloading = value;
                NotifyPropertyChanged("IsDownloading");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged and returns true only when the value differs. CallerMemberName
        /// supplies the calling property's name, so Progress raises "Progress".
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!object.Equals(field, newValue))
            {
                field = newValue;
                NotifyPropertyChanged(propertyName);
                return true;
            }
            return false;
        }

        private double progress;
        public double Progress
        {
            get { return progress; }
            set { SetProperty(ref progress, value); }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// GetLanguage has no setter that could raise its own notification, so this method tells
        /// bindings to re-read the resource lookup.
        /// </summary>
        public void TextChange()
        {
            NotifyPropertyChanged("GetLanguage");
        }
    }

}
