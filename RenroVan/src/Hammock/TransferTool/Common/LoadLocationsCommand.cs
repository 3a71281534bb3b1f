/*
 * Before Execute runs, ViewModel and the three state objects must be set, since Execute uses them
 * without null checks. Execute switches to Loading at once, runs Loader.Load on the thread pool,
 * and sets the outcome state in a continuation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using RenroVan.Model;
using RenroVan.ViewModel;

namespace Hammock.TransferTool.Common
{
    /// <summary>
    /// 設置場所の一覧を読み込む: 状態を読み込み中にし、バックグラウンドで読み込んで、
    /// 呼び出し元のスレッドで成功 (一覧を渡す) か失敗 (例外を渡す) の状態にする
    /// </summary>
    public class LoadLocationsCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            // The accessors ignore handlers, since CanExecute always returns true.
            add { }
            remove { }
        }

        public LoadLocationsFailedState Failed { get; set; }

        public LoadingLocationsState Loading { get; set; }

        public LoadLocationsSucceededState Succeeded { get; set; }

        public SelectLocationViewModel ViewModel { get; set; }

        public InstillationlocationLoader Loader { get; set; } = new InstillationlocationLoader();

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            ViewModel.State = Loading;
            // The scheduler is chosen on the calling thread. When called from the UI thread it has
            // a synchronization context, so the continuation and the state changes run there;
            // without one they run on the thread pool.
            var scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            Task.Factory.StartNew(() => Loader.Load()).ContinueWith(task =>
            {
                // task.Exception is an AggregateException; InnerException gives the loader's
                // exception.
                if (task.Exception != null)
                {
                    Failed.Exception = task.Exception.InnerException;
                    ViewModel.State = Failed;
                    return;
                }
                // The list goes into Succeeded before the state switches, so views bound to the
                // state see it filled.
                Succeeded.SetInstillationlocations(task.Result);
                ViewModel.State = Succeeded;
            }, scheduler);
        }
    }
}
