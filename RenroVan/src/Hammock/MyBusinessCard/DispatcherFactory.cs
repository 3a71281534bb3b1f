/*
 * CurrentDispatcher gives the calling thread's dispatcher, creating one for that thread if it has
 * none; ApplicationDispatcher gives the running Application's dispatcher.
 */
using System.Windows;
using System.Windows.Threading;
using RenroVan.ViewModel;

namespace Hammock.MyBusinessCard
{
    /// <summary>
    /// 呼び出し元のスレッドのディスパッチャーと、アプリケーションの UI スレッドのディスパッチャー
    /// </summary>
    public class DispatcherFactory : IDispatcherFactory
    {
        public Dispatcher CurrentDispatcher => Dispatcher.CurrentDispatcher;

        public Dispatcher ApplicationDispatcher => Application.Current.Dispatcher;
    }
}
