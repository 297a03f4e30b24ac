/*
 * View model for a start wizard with three parallel device lists: iPhone, iPad and iPod. Each list
 * has an observable item collection, a selected item and an oldest-check flag. Every setter raises
 * a change notification under its own property name, such as SelecteIphone. clearItems resets the
 * lists and selections.
 */
using IosSoftwareManager.model;
using IosSoftwareManager.utillity;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace IosSoftwareManager.viewModel
{
    class VM_StartWizard : ViewModelBase
    {
       
        private ItemModel _selectedIphone;
        private ItemModel _selectedIpad;
        private ItemModel _selectedIpod;

        private bool isOldestIphoneCheck;
        private bool isOldestIpadCheck;
        private bool isOldestIpodCheck;

        public VM_StartWizard()
        {
            IPhonesItems = new ObservableCollection<ItemModel>();
            IPadsItems = new ObservableCollection<ItemModel>();
            IPodsItems = new ObservableCollection<ItemModel>();
        }

        public ItemModel SelecteIphone
        {
            get => _selectedIphone;
            set
            {
                _selectedIphone = value;
                NotifyPropertyChanged("SelecteIphone");
            }
        }

        public ItemModel SelecteIpad
        {
            get => _selectedIpad;
            set
            {
                _selectedIpad = value;
                NotifyPropertyChanged("SelecteIpad");
            }
        }
        public ItemModel SelecteIpod
        {
            get => _selectedIpod;
            set
            {
                _selectedIpod = value;
                NotifyPropertyChanged("SelecteIpod");
            }
        }

        /// <summary>
        /// Assigning a new collection raises no change notification, so bound views only follow
        /// changes made to the existing instance.
        /// </summary>
        public ObservableCollection<ItemModel> IPhonesItems { get; set; }
        public ObservableCollection<ItemModel> IPadsItems { get; set; }
        public ObservableCollection<ItemModel> IPodsItems { get; set; }


        public bool IsOldestIphoneCheck
        {
            get => isOldestIphoneCheck;
            set
            {
                isOldestIphoneCheck = value;
                NotifyPropertyChanged("IsOldestIphoneCheck");
            }
        }

        public bool IsOldestIpadCheck
        {
            get => isOldestIpadCheck;
            set
            {
                isOldestIpadCheck = value;
                NotifyPropertyChanged("IsOldestIpadCheck");
            }
        }

        public bool IsOldestIpodCheck
        {
            get => isOldestIpodCheck;
            set
            {
                isOldestIpodCheck = value;
                NotifyPropertyChanged("IsOldestIpodCheck");
            }
        }

        /// <summary>
        /// Empties all three lists and clears the selections, but leaves the IsOldest flags as they
        /// were.
        /// </summary>
        public void clearItems()
        {
            IPhonesItems.Clear();
            IPadsItems.Clear();
            IPodsItems.Clear();

            SelecteIphone = null;
            SelecteIpad = null;
            SelecteIpod = null;
        }

        /// <summary>
        /// One selectable device model, with an identifier and a general model name.
        /// </summary>
        public class ItemModel
        {
            public string identifier { get; set; }
            public string GeneralModelName { get; set; }
        }
    }
}
