/*
 * Builds a location view model. It creates the command, the view model and the three states, then
 * wires the command to all of them and to the connection config. It seeds the succeeded state with
 * the saved location's id and name and registers the dialog for not-found warnings. The same
 * command serves both as the view model's load command and as the failed state's retry.
 */
using RenroVan.Dialogs;
using Hammock.TransferTool.Common;

namespace RenroVan.ViewModel
{
    public class SelectLocationViewModelBuilder
    {
        public SelectLocationViewModel Build(
            BcTransferUserSettings settings, BcOutsideConfig connectionConfig, BcSettingDialog dialog)
        {
            LoadLocationsCommand command = new LoadLocationsCommand();
            SelectLocationViewModel viewModel = new SelectLocationViewModel();
            LoadLocationsSucceededState succeeded = new LoadLocationsSucceededState();
            LoadingLocationsState loading = new LoadingLocationsState();
            LoadLocationsFailedState failed = new LoadLocationsFailedState();

            succeeded.AddWarningObserver(dialog);

            succeeded.InitLocationId = settings.SelectedLocationID;
            succeeded.InitLocationName = settings.SelectedLocationName;

            command.Failed = failed;
            command.Loading = loading;
            command.Succeeded = succeeded;
            command.ViewModel = viewModel;
            command.Loader.OutsideConfig = connectionConfig;
            failed.ReloadCommand = command;
            viewModel.LoadedCommand = command;

            return viewModel;
        }
    }
}
