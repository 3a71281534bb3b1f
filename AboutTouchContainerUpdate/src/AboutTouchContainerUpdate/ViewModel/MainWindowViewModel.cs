/*
 * Drives the update window as a chain of states. Starting from State, Update keeps awaiting each
 * state's MoveNext with the shared RunUpdateContext and shows whatever state comes back, until one
 * returns null. Every state reached is kept, in order, in States. A failure is logged, reported to
 * the user unless the run is scheduled, and then rethrown. Either way the window is marked
 * closable and closed at the end. State and ViewModelContext must be set before LoadedCommand
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AboutTouchContainerUpdate.ViewModel.State;
using AboutUtil;

namespace AboutTouchContainerUpdate.ViewModel
{
    public class MainWindowViewModel : Bindable
    {
        private ViewModelStateBase _state;
        private ICommand loadedCommand;

        private readonly List<ViewModelStateBase> _states = new List<ViewModelStateBase>();
        public MainWindowViewModel()
        {
            this.CanClose = Properties.Settings.Default.CanClose;
            // Runs Update when the window's loaded command fires; the command can always execute.
            this.LoadedCommand = new DelegateCommandAsync(async () => await this.Update(), () => true);
        }

        public ICommand LoadedCommand
        {
            get => loadedCommand;
            set
            {
                loadedCommand = value;
                OnPropertyChanged(nameof(LoadedCommand));
            }
        }

        public ViewModelStateBase State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// 更新状態の一覧を取得します。
        /// </summary>
        public IEnumerable<ViewModelStateBase> States => _states;

        public RunUpdateContext ViewModelContext { get; set; }

        public async Task Update()
        {
            try
            {
                // The starting state is recorded first. If State is null here, a null entry is
                // added and the loop is skipped.
                this._states.Add(this.State);
                while (this.State != null)
                {
                    // Assigning State raises PropertyChanged so the view shows each new state.
                    // Null ends the chain and is not recorded.
                    this.State = await this.State.MoveNext(this.ViewModelContext);
                    if (this.State != null)
                        this._states.Add(this.State);
                }
            }
            catch (Exception e)
            {
                this.OnFailed(e);
                throw;
            }
            finally
            {
                // Runs on success and failure alike. WindowClosed raises PropertyChanged; CanClose
                // does not.
                this.CanClose = true;
                this.WindowClosed = true;
            }
        }

        private void OnFailed(Exception ex)
        {
            LogWriter.WriteException("Unhandled Exception", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");

            // Scheduled runs show no dialog. Otherwise a DisconnectedException shows its own
            // message, and anything else points to the full log file path.
            if (this.ViewModelContext.Arguments.BootType != AboutUtil.UpdateTool.BootType.Scheduled)
            {
                if (ex is AboutTouchContainerUpdate.Exceptions.DisconnectedException
                    disconnectedException)
                {
                    MessageBox.Show(Application.Current.MainWindow, disconnectedException.Message,
                        MainWindowResource.WindowTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(Application.Current.MainWindow,
                                                        string.Format(MainWindowResource.UnhandledException, Path.GetFullPath(LogWriter.GetLogFilePath())),
                                                        MainWindowResource.WindowTitle,
                                                        MessageBoxButton.OK, MessageBoxImage.Error);
                }

                ((App)Application.Current).AlreadyShowedError = true;
            }

            // Called on every failure, whatever the boot type.
            this.ViewModelContext.UpdateTargetController.EnableWindows(true);
            this.ViewModelContext.UpdateTargetController.Start();
        }

        public bool WindowClosed
        {
            get => _windowClosed;
            set
            {
                _windowClosed = value;
                this.OnPropertyChanged(nameof(WindowClosed));
            }
        }

        private bool _windowClosed;

        public bool CanClose { get; set; }
    }
}
