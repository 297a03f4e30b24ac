/*
 * Represents one selectable row in a file-copy list. A private bindable Data object serves as the
 * DataContext and holds what the row shows: category, model group, version, file name, formatted
 * size, check state and background. The public read-only properties read back from that same
 * object. The owner builds the row, attaches files with SetIpsw and AddToAllFile, and stripes rows
 * with SetColor. A checkbox click flips the state and raises StatusChanged, while SetCheck changes
 * it silently.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IosSoftwareManager.utillity;
using IosSoftwareManager.viewModel;
namespace IosSoftwareManager.view.customControl
{
    public partial class copyfiles_item : UserControl
    {
        /// <summary>
        /// Each setter raises a change notification using a string literal of the property name, so
        /// renaming a property also means changing that literal or the bound view stops updating.
        /// </summary>
        private class Data : ViewModelBase
        {
            private bool _IsChecked = true;
            public bool IsChecked
            {
                get { return _IsChecked; }
                set
                {
                    _IsChecked = value;
                    NotifyPropertyChanged("IsChecked");
                }
            }
            private string _Catagory = "";
            public string Catagory
            {
                get { return _Catagory; }
                set
                {
                    _Catagory = value;
                    NotifyPropertyChanged("Catagory");
                }
            }
            private string _ModelGroup = "";
            public string ModelGroup
            {
                get { return _ModelGroup; }
                set
                {
                    _ModelGroup = value;
                    NotifyPropertyChanged("ModelGroup");
                }
            }
            private Version _Version;
            public Version Version
            {
                get { return _Version; }
                set
                {
                    _Version = value;
                    NotifyPropertyChanged("Version");
                }
            }
            private string _FileName = "";
            public string FileName
            {
                get { return _FileName; }
                set
                {
                    _FileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
            private string _TotalSize = "";
            public string TotalSize
            {
                get { return _TotalSize; }
                set
                {
                    _TotalSize = value;
                    NotifyPropertyChanged("TotalSize");
                }
            }
            /// <summary>
            /// This default equals the even-index colour in SetColor, so a row never passed to
            /// SetColor looks like an even row.
            /// </summary>
            private SolidColorBrush _BackgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE7EEF1"));
            public SolidColorBrush BackgroundColor
            {
                get { return _BackgroundColor; }
                set
                {
                    _BackgroundColor = value;
                    NotifyPropertyChanged("BackgroundColor");
                }
            }
        }

        /// <summary>
        /// One instance lives for the whole control and is also its DataContext, so the public
        /// getters below return exactly what the view displays.
        /// </summary>
        private Data data = new Data();
        /// <summary>
        /// 目前是否顯示中
        /// </summary>
        public bool IsShowing { get; set; } = true;
        public delegate void Event(string fileName, bool IsChecked);
        /// <summary>
        /// Raised only by CheckBox_Click, never by SetCheck.
        /// </summary>
        public event Event StatusChanged;
        public bool IsChecked { get { return data.IsChecked; } }
        public string Catagory { get { return data.Catagory; } }
        public string ModelGroup { get { return data.ModelGroup; } }
        public Version Version { get { return data.Version; } }
        public string FileName { get { return data.FileName; } }
        /// <summary>
        /// 這一個 file 的總大小
        /// </summary>
        public long TotalSize { get; private set; }
        /// <summary>
        /// 包含這一個 file 所以的相關檔案
        /// </summary>
        public List<string> AllFile { get; private set; } = new List<string>();
        /// <summary>
        /// 紀錄AllFile的size
        /// </summary>
        public List<long> AllFileSize { get; private set; } = new List<long>();
         
        public copyfiles_item(string catagory, string modelGroup, Version version)
        {
            InitializeComponent();
            data.Catagory = catagory;
            data.ModelGroup = modelGroup;
            data.Version = version;
            // The constructor values are already stored when DataContext is assigned, so bindings
            // read them on attachment.
            this.DataContext = data;
        }

        public void SetCheck(bool value)
        {
            data.IsChecked = value;
        }

        /// <summary>
        /// Odd indices get white and all others get the tinted default: i=3 gives white, i=4 gives
        /// tinted, and i=-1 gives tinted because -1 % 2 is -1 in C#.
        /// </summary>
        public void SetColor(int i)
        {
            if (i % 2 == 1)
            {
                data.BackgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            }
            else
            {
                data.BackgroundColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE7EEF1"));
            }
        }

        /// <summary>
        /// The displayed name and size text are replaced on each call, but TotalSize accumulates: a
        /// 2 GB call followed by a 3 GB call shows only the 3 GB text while TotalSize holds 5 GB.
        /// Nothing is added to AllFile here.
        /// </summary>
        public void SetIpsw(String ipsw, long totalSize)
        {
            data.FileName = ipsw;
            data.TotalSize = ui_utillity.sizeToGBDisplay(totalSize);
            TotalSize += totalSize;
        }

        /// <summary>
        /// 紀錄這item 所有相關的 file
        /// </summary>
        public void AddToAllFile(String file, long size)
        {
            try
            {
                // Duplicates are found by exact string equality and skipped with their sizes.
                // Adding to both lists together keeps AllFile and AllFileSize index-aligned. An
                // exception is logged, not rethrown.
                if (!AllFile.Contains(file))
                {
                    AllFile.Add(file);
                    AllFileSize.Add(size);
                    ui_utillity.logIt("[AddToAllFile] File: " + file + " Size: " + size.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[AddToAllFile] File: " + file + " exception " + ex.ToString(), false);
            }
        }
        /// <summary>
        /// 計算 AllFileSize裡面的東西，得到總大小
        /// </summary>
        public long getAllFileSizeSum()
        {
            // Sums AllFileSize, so a duplicate path counts only once; sizes 100 and 250 return
            // 350, and an empty list returns 0.
            long size = 0;
            foreach (long s in AllFileSize)
            {
                size += s;
            }
            return size;
        }

        /// <summary>
        /// 按到checkbox
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new state comes from inverting the model value. The event then passes the
                // updated value with the file name, and any exception from a handler is logged
                // here.
                data.IsChecked = !data.IsChecked;
                StatusChanged?.Invoke(data.FileName, data.IsChecked);
            }
            catch (Exception ex)
            {
                ui_utillity.logIt("[CheckBox_Click] File: " + data.FileName + " exception " + ex.ToString(), false);
            }
        }
    }
}
