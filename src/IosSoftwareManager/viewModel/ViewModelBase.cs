using System.ComponentModel;

namespace IosSoftwareManager.viewModel
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the bindings.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
