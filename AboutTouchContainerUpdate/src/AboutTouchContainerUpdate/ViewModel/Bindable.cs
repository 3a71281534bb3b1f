/*
 * Raises PropertyChanged for view models. The empty starter delegate means raising never meets a
 * null handler, and the name defaults to the caller.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AboutTouchContainerUpdate.ViewModel
{
    public class Bindable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
