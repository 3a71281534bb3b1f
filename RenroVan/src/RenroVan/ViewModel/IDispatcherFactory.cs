/*
 * Exposes two read-only WPF dispatchers, a current one and an application one.
 */
using System.Windows.Threading;

namespace RenroVan.ViewModel
{
    public interface IDispatcherFactory
    {
        Dispatcher CurrentDispatcher { get; }
        Dispatcher ApplicationDispatcher { get; }
    }

}
