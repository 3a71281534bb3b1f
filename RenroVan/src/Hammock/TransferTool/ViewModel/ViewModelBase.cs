/*
 * Base class for view models that implements INotifyPropertyChanged. OnPropertyChanged is public
 * and raises a change for an explicit property name. SetProperyValue is protected; it stores a
 * value and raises a change under the caller's member name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Hammock.TransferTool.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected ViewModelBase()
        {
        }

        /// <summary>
        /// Stores and notifies every time, even when the value is unchanged. A null name skips the
        /// notification.
        /// </summary>
        protected void SetProperyValue<T>(ref T storedPropery, T value,
            [CallerMemberName]string properyName = null)
        {
            storedPropery = value;
            if (properyName == null)
            {
                return;
            }
            // Copying the handler to a local first means an unsubscribe between the check and the
            // call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(properyName));
            }
        }
    }
}
