using System.ComponentModel;

namespace AboutWpfLibrary
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the property named.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
