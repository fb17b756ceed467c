/*
 * Handles a bike the rider has reserved. The main button cancels the reservation through
 * BikeRequests. The lock-it button runs two backend commands in order: booking, then opening the
 * lock. A failure in either is caught, logged and shown. The alert's title and the recorded lock
 * state depend on whether the bike reads as booked at that moment. Both paths end in DoneAsync.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using NORTENIX.Model.Bikes.Bike.CopriLock;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.State;
using NORTENIX.Model.User;
using NORTENIX.MultilingualResources;
using NORTENIX.Services.Geolocation;
using NORTENIX.View;
using NORTENIX.ViewModel.Bikes.Bike.BluetoothLock;

namespace NORTENIX.ViewModel.Bikes.Bike.CopriLock.RequestHandler
{
    /// <summary>
    /// A reserved bike: the reservation is cancelled, or the bike booked and its lock opened by
    /// the backend.
    /// </summary>
    public class ReservedClosed : Base, IRequestHandler
    {
        public ReservedClosed(IBikeInfoMutable selectedBike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
            : base(selectedBike, AppResources.ActionCancelRequest, true, isConnectedDelegate, connectorFactory, geolocation, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser)
        {
            LockitButtonText = AppResources.ActionOpenAndBook;
            IsLockitButtonVisible = true;
        }

        public override InUseStateEnum State => InUseStateEnum.Reserved;

        public async Task<IRequestHandler> HandleRequestOption1()
        {
            await BikeRequests.CancelReservationAsync(SelectedBike, IsConnectedDelegate, ConnectorFactory, ViewUpdateManager, ViewService, BikesViewModel);
            return RequestHandlerFactory.Create(SelectedBike, IsConnectedDelegate, ConnectorFactory, Geolocation, ViewUpdateManager, SmartDevice, ViewService, BikesViewModel, ActiveUser);
        }

        public async Task<IRequestHandler> HandleRequestOption2() => await BookAndOpen();

        public async Task<IRequestHandler> BookAndOpen()
        {
            BikesViewModel.IsIdle = false;
            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            // Polling is paused before both commands and restarted only by DoneAsync, so no list
            // update runs between booking and opening.
            await ViewUpdateManager().StopUpdatePeridically();
            IsConnected = IsConnectedDelegate();
            try
            {
                BikesViewModel.ActionText = AppResources.ActivityTextRentingBike;
                await ConnectorFactory(IsConnected).Command.DoBook(SelectedBike);
                BikesViewModel.ActionText = AppResources.ActivityTextOpeningLock;
                // The connector is requested again with the same connectivity value that was used
                // for booking, so both commands go through the same kind of connector.
                await ConnectorFactory(IsConnected).Command.OpenLockAsync(SelectedBike);
            }
            catch (Exception exception)
            {
                BikesViewModel.ActionText = string.Empty;
                Log.ForContext<ReservedClosed>().Information("Booking or opening bike {Bike} failed. {Exception}", SelectedBike, exception);
                // Checked in order: out of reach, then a blocked bolt, then the exception's own
                // message for anything else.
                string message = exception is Services.CopriLock.Exception.OutOfReachException ? AppResources.ErrorOpenLockOutOfReachMessage
                    : exception is Services.CopriLock.Exception.CouldntOpenBoldIsBlockedException ? AppResources.ErrorOpenLockBoldBlockedMessage
                    : exception.Message;
                // If the bike reads Booked when the exception is caught, the open-lock title is
                // used and the lock state is set below. Otherwise the general renting-error title
                // is shown and the lock state is left alone.
                await ViewService.DisplayAlert(SelectedBike.State.Value == InUseStateEnum.Booked ? AppResources.ErrorOpenLockTitle : AppResources.MessageRentingBikeErrorGeneralTitle, message, AppResources.MessageAnswerOk);
                if (SelectedBike.State.Value == InUseStateEnum.Booked)
                {
                    // A StateAwareException carries the lock state to record; any other exception
                    // records LockingState.Failed.
                    SelectedBike.LockInfo.State = (exception as Services.CopriLock.Exception.StateAwareException)?.State ?? LockingState.Failed;
                }
            }
            // Runs after success and after a caught failure alike.
            return await DoneAsync();
        }
    }
}
