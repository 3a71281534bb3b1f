/*
 * A location-picking view model whose State property holds one of three state objects: loading,
 * failed or succeeded. These states are assigned from outside, and every change raises a property
 * notification. The failed state exposes the error and a reload command. The succeeded state fills
 * a list that starts with a default entry whose Id is null. It then selects the initial location,
 * or falls back to the default and warns each registered observer when that location is not found.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RenroVan.Dialogs;
using RenroVan.Model;
using AboutWpfControl;
using Hammock.TransferTool.Common;

namespace RenroVan.ViewModel
{
    public class SelectLocationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler, so OnPropertyChanged can invoke it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private LocationViewModelStateBase _state;

        private ICommand _loadedCommand;

        /// <summary>
        /// Every assignment raises a notification, even when the same state object is assigned
        /// again.
        /// </summary>
        public LocationViewModelStateBase State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public ICommand LoadedCommand
        {
            get
            {
                return _loadedCommand;
            }
            set
            {
                _loadedCommand = value;
                OnPropertyChanged("LoadedCommand");
            }
        }
    }

    public class LoadLocationsFailedState : LocationViewModelStateBase
    {
        private ICommand _reloadCommand;

        private System.Exception _exception;

        public ICommand ReloadCommand
        {
            get
            {
                return _reloadCommand;
            }
            set
            {
                _reloadCommand = value;
                OnPropertyChanged("ReloadCommand");
            }
        }

        public System.Exception Exception
        {
            get
            {
                return _exception;
            }
            set
            {
                _exception = value;
                OnPropertyChanged("Exception");
            }
        }
    }

    /// <summary>
    /// Carries no data; only its type marks the loading phase.
    /// </summary>
    public class LoadingLocationsState : LocationViewModelStateBase
    {
    }

    public class LoadLocationsSucceededState : LocationViewModelStateBase
    {
        public IEnumerable<Instillationlocation> Locations
        {
            get
            {
                return _locations;
            }
        }

        private Instillationlocation _selectedLocation;

        private readonly ObservableCollection<Instillationlocation> _locations;

        /// <summary>
        /// Id of the location to preselect. Null matches the default entry, whose Id is also null,
        /// so a null value selects the default without any warning.
        /// </summary>
        public int? InitLocationId { get; set; }

        public string InitLocationName { get; set; }

        public LoadLocationsSucceededState()
        {
            _locations = new ObservableCollection<Instillationlocation>();
        }

        public Instillationlocation SelectedLocation
        {
            get
            {
                return _selectedLocation;
            }
            set
            {
                _selectedLocation = value;
                OnPropertyChanged("SelectedLocation");
            }
        }

        /// <summary>
        /// Rebuilds the list as the default entry followed by the given locations, then selects the
        /// entry whose Id equals InitLocationId. If no entry matches, each observer is warned with
        /// InitLocationName and the default is selected. For example, InitLocationId 5 with loaded
        /// ids 3 and 7 triggers a warning and selects the default.
        /// </summary>
        public void SetInstillationlocations(IEnumerable<Instillationlocation> instillationlocations)
        {
            // Suspends processing on the current thread's dispatcher until the block ends, so
            // queued dispatcher work does not run in the middle of the update.
            using (Dispatcher.CurrentDispatcher.DisableProcessing())
            {
                Instillationlocation defaultLocation = new Instillationlocation
                {
                    Id = null,
                    Name = AboutWpfControl.Properties.Resources.SettingDialog_Label_InstillationLocation_DefaultLocationName
                };

                Application.Current.Dispatcher.DispatchInvoke(() =>
                {
                    _locations.Clear();
                    _locations.Add(defaultLocation);
                    foreach (var instillationlocation in instillationlocations)
                        _locations.Add(instillationlocation);
                });

                var location = _locations.FirstOrDefault(l => l.Id == InitLocationId);
                if (location == null)
                {
                    foreach (var observer in _warningObservers)
                        observer.Warn(InitLocationName);

                    SelectedLocation = defaultLocation;
                }
                else
                    SelectedLocation = location;
            }
        }

        /// <summary>
        /// A HashSet, so adding the same observer twice warns it only once.
        /// </summary>
        private readonly HashSet<IWarningObserver> _warningObservers = new HashSet<IWarningObserver>();

        internal void AddWarningObserver(IWarningObserver observer)
        {
            _warningObservers.Add(observer);
        }
    }
}
