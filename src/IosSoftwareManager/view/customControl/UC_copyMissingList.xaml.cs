/*
 * Shows a dictionary of entries in the MissingList_layout panel, one row per key/value pair.
 * Setting ErrorList runs OnItemsSourceChanged, which builds each row in code as a three-column
 * Grid holding an icon cell, the key and the value. The callback only adds rows and never removes
 * children already in the panel, so assigning a second dictionary appends its rows after the
 * earlier ones. Because the callback runs only when the property value changes, adding entries to
 * the same dictionary instance adds no rows.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IosSoftwareManager.view.customControl
{
    /// <summary>
    /// UC_copyMissingList.xaml に対する相互作用ロジック
    /// </summary>
    public partial class UC_copyMissingList : UserControl
    {
        /// <summary>
        /// The default is null. The callback fires when a different dictionary, or null, is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ErrorList_CurrentValueProperty = DependencyProperty.Register(nameof(ErrorList),
            typeof(Dictionary<string, string>),
            typeof(UC_copyMissingList),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceChanged))
            );

        public UC_copyMissingList()
        {
            InitializeComponent();
        }
        /// <summary>
        /// エラー一覧
        /// </summary>
        public Dictionary<string, string> ErrorList
        {
            get => (Dictionary<string, string>)GetValue(ErrorList_CurrentValueProperty);
            set => SetValue(ErrorList_CurrentValueProperty, value);
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UC_copyMissingList missingList = (UC_copyMissingList)d;

            // A null value, including clearing the property, leaves the existing rows as they are.
            if (missingList.ErrorList == null)
            {
                return;
            }

            // Rows appear in the order the dictionary enumerates its entries.
            foreach (KeyValuePair<string, string> kv in missingList.ErrorList)
            {
                //Gridを作る
                Grid row = new Grid();
                // The type converters parse the same strings XAML would: "0" is a zero margin on
                // all sides, "20" and "107" are fixed pixel widths, and "Auto" sizes the third
                // column to fit the value text.
                row.Margin = (Thickness)System.ComponentModel.TypeDescriptor.GetConverter(typeof(Thickness))
                    .ConvertFromInvariantString("0");

                ColumnDefinition firstColumnDefinition = new ColumnDefinition();
                firstColumnDefinition.Width =
                    (GridLength)System.ComponentModel.TypeDescriptor.GetConverter(typeof(GridLength))
                        .ConvertFromInvariantString("20");
                row.ColumnDefinitions.Add(firstColumnDefinition);

                ColumnDefinition secondColumnDefinition = new ColumnDefinition();
                secondColumnDefinition.Width =
                    (GridLength)System.ComponentModel.TypeDescriptor.GetConverter(typeof(GridLength))
                        .ConvertFromInvariantString("107");
                row.ColumnDefinitions.Add(secondColumnDefinition);


                ColumnDefinition thirdColumnDefinition = new ColumnDefinition();
                thirdColumnDefinition.Width =
                    (GridLength)System.ComponentModel.TypeDescriptor.GetConverter(typeof(GridLength))
                        .ConvertFromInvariantString("Auto");
                row.ColumnDefinitions.Add(thirdColumnDefinition);



                //Gridにコントロールを登録
                //Gridのコントロールを作る
                Grid iconCell = new Grid();
                // The icon image is 20 wide, matching the first column, and no image source is set
                // here.
                Image icon = new Image();
                icon.Width = 20;
                iconCell.Children.Add(icon);
                row.Children.Add(iconCell);
                iconCell.SetValue(Grid.ColumnProperty, 0);

                TextBlock keyText = new TextBlock
                {
                    Text = kv.Key
                };
                keyText.SetValue(FrameworkElement.HorizontalAlignmentProperty,HorizontalAlignment.Left);
                keyText.SetValue(FrameworkElement.VerticalAlignmentProperty,VerticalAlignment.Center);
                // Column 1 holds the key, aligned left and centred vertically in the row.
                keyText.SetValue(Grid.ColumnProperty, 1);
                row.Children.Add(keyText);

                TextBlock valueText = new TextBlock
                {
                    Text = kv.Value
                };
                valueText.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
                valueText.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                // Column 2 holds the value, with the same alignment as the key.
                valueText.SetValue(Grid.ColumnProperty, 2);
                row.Children.Add(valueText);

                
                // Each finished row is appended to the layout panel, and the panel's own layout
                // decides how the rows stack.
                missingList.MissingList_layout.Children.Add(row);
            }


        }
    }
}
