/*
 * Handles a booked bike whose lock is not connected. Its second button fetches the lock's keys
 * from the backend, then searches for the lock and connects over Bluetooth, retrying for as long
 * as the rider asks, and records the found lock's state and Guid. The first button does nothing
 * and hands back this handler. Once a lock is found, the shared steps report the battery and lock
 * state, and DoneAsync returns the handler for the new lock state. Every other way out goes
 * straight to DoneAsync with the lock state unchanged.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Model.Bikes.Bike.BluetoothLock;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.State;
using NORTENIX.Model.User;
using NORTENIX.MultilingualResources;
using NORTENIX.Repository.Exception;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;
using NORTENIX.Services.Geolocation;
using NORTENIX.View;

namespace NORTENIX.ViewModel.Bikes.Bike.BluetoothLock.RequestHandler
{
    /// <summary>
    /// A booked bike whose lock is not connected: the lock is searched, with the same retries as
    /// for a reserved bike, and then handled as open or closed.
    /// </summary>
    public class BookedDisconnected : Base, IRequestHandler
    {
        /// <summary>
        /// The main button is hidden; only the Lockit button, labelled for searching, acts.
        /// </summary>
        public BookedDisconnected(IBikeInfoMutable selectedBike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, ILocksService lockService, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
            : base(selectedBike, AppResources.ActionSearchLock, false, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser)
        {
            LockitButtonText = AppResources.ActionSearchLock;
            IsLockitButtonVisible = true;
        }

        public override InUseStateEnum State => InUseStateEnum.Booked;

        /// <summary>
        /// Does nothing and keeps this handler, since its button is hidden.
        /// </summary>
        public Task<IRequestHandler> HandleRequestOption1() => Task.FromResult<IRequestHandler>(this);

        public async Task<IRequestHandler> HandleRequestOption2() => await ConnectLock();

        public async Task<IRequestHandler> ConnectLock()
        {
            // Busy first, then the updater is stopped. DoneAsync undoes both on every return path
            // below.
            BikesViewModel.IsIdle = false;
            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            await ViewUpdateManager().StopUpdatePeridically();
            BikesViewModel.ActionText = AppResources.ActivityTextQuerryServer;
            IsConnected = IsConnectedDelegate();
            try
            {
                // The search passes the lock info's seed and user key. When this call fails the
                // search is skipped, and the message tells a backend that cannot be reached apart
                // from any other failure.
                await ConnectorFactory(IsConnected).Command.CalculateAuthKeys(SelectedBike);
            }
            catch (Exception exception)
            {
                BikesViewModel.ActionText = string.Empty;
                Log.ForContext<BookedDisconnected>().Information("Keys of bike {Bike} can not be had. {Exception}", SelectedBike, exception);
                await ViewService.DisplayAlert(AppResources.MessageErrorConnectTitle, (exception is WebConnectFailureException ? AppResources.ErrorConnectLockRentedBikeNoWebMessage : AppResources.ErrorConnectLockGeneralErrorMessage) + "\r\n" + exception.Message, AppResources.MessageAnswerOk);
                return await DoneAsync();
            }

            LockInfoTdo foundLock = null;
            bool retry = true;
            // Loops while no lock is found and retry is still true. tries starts at 1 and picks
            // the connect timeout, so the first attempt uses GetSingleConnect(1) and the first
            // retry uses GetSingleConnect(2).
            for (int tries = 1; retry && foundLock == null; tries++)
            {
                BikesViewModel.ActionText = AppResources.ActivityTextSearchingLock;
                try
                {
                    foundLock = await LockService.ConnectAsync(new LockInfoAuthTdo.Builder
                    {
                        Id = SelectedBike.LockInfo.Id,
                        Guid = SelectedBike.LockInfo.Guid,
                        K_seed = SelectedBike.LockInfo.Seed,
                        K_u = SelectedBike.LockInfo.UserKey,
                    }.Build(), LockService.TimeOut.GetSingleConnect(tries));
                }
                catch (Exception exception)
                {
                    BikesViewModel.ActionText = string.Empty;
                    Log.ForContext<BookedDisconnected>().Information("Lock of bike {Bike} not found. {Exception}", SelectedBike, exception);
                    // A failure ends the loop unless the rider picks retry. Bluetooth off, a
                    // missing location permission and location off only inform the rider. Out of
                    // reach and any other failure ask whether to retry, and other failures get the
                    // stronger message from the second try on.
                    retry = false;
                    if (exception is ConnectBluetoothNotOnException)
                        await ViewService.DisplayAlert(AppResources.MessageErrorConnectTitle, AppResources.ErrorFindLockBluetoothNotOn, AppResources.MessageAnswerOk);
                    else if (exception is ConnectLocationPermissionMissingException)
                        await ViewService.DisplayAlert(AppResources.MessageConnectLockErrorTitle, AppResources.ErrorFindLockLocationPermissionMissing, AppResources.MessageAnswerOk);
                    else if (exception is ConnectLocationOffException)
                        await ViewService.DisplayAlert(AppResources.MessageConnectLockErrorTitle, AppResources.ErrorFindLockLocationOff, AppResources.MessageAnswerOk);
                    else if (exception is OutOfReachException)
                        retry = await ViewService.DisplayAlert(AppResources.MessageErrorConnectTitle, AppResources.ErrorFindLockRentedBikeOutOfReachMessage, AppResources.MessageAnswerRetry, AppResources.MessageAnswerCancel);
                    else
                        retry = await ViewService.DisplayAdvancedAlert(AppResources.MessageErrorConnectTitle, tries < 2 ? AppResources.ErrorBookedSearchMessage : AppResources.ErrorBookedSearchMessageEscalationLevel1, exception.Message, AppResources.MessageAnswerRetry, AppResources.MessageAnswerCancel);
                }
            }

            // Covers both a lock that was not found and a found lock that reported no state; in
            // either case the lock state is left unchanged.
            if (foundLock?.State == null)
            {
                return await DoneAsync();
            }

            // State and Guid are set before UpdateLockingStateAsync, so they are what the backend
            // receives and what DoneAsync chooses the next handler from.
            SelectedBike.LockInfo.State = foundLock.State.Value.GetLockingState();
            SelectedBike.LockInfo.Guid = foundLock.Guid;
            await UpdateLockingStateAsync();
            return await DoneAsync();
        }
    }
}
