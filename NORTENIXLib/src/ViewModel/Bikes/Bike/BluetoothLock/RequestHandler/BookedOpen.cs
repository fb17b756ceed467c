/*
 * Handles a booked bike whose lock is open. Its second button closes the lock over Bluetooth and,
 * on success, reports battery and lock state before handing on the handler for the new state. A
 * failed close is shown with a message chosen by the kind of failure, and the lock state is set
 * from the failure so that the next handler fits it. The first button does nothing.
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
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;
using NORTENIX.Services.Geolocation;
using NORTENIX.View;

namespace NORTENIX.ViewModel.Bikes.Bike.BluetoothLock.RequestHandler
{
    /// <summary>
    /// A booked bike whose lock is open: the lock is closed before the bike can be returned.
    /// </summary>
    public class BookedOpen : Base, IRequestHandler
    {
        public BookedOpen(IBikeInfoMutable selectedBike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, ILocksService lockService, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
            : base(selectedBike, AppResources.ActionClose, false, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser)
        {
            LockitButtonText = AppResources.ActionClose;
            IsLockitButtonVisible = true;
        }

        public override InUseStateEnum State => InUseStateEnum.Booked;

        /// <summary>
        /// Does nothing and keeps this handler, since its button is hidden.
        /// </summary>
        public Task<IRequestHandler> HandleRequestOption1() => Task.FromResult<IRequestHandler>(this);

        public async Task<IRequestHandler> HandleRequestOption2() => await CloseLock();

        /// <summary>
        /// Closes the lock; a lock out of reach has to be found again, a blocked or moving bolt
        /// leaves the lock open.
        /// </summary>
        public async Task<IRequestHandler> CloseLock()
        {
            BikesViewModel.IsIdle = false;
            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            // The updater is stopped before closing; DoneAsync restarts it on both the success
            // path and the failure path.
            await ViewUpdateManager().StopUpdatePeridically();
            BikesViewModel.ActionText = AppResources.ActivityTextClosingLock;
            try
            {
                LockitLockingState? state = await LockService[SelectedBike.LockInfo.Id].CloseAsync();
                // A null result becomes Unknown, for which RequestHandlerFactory returns
                // BookedDisconnected, so the lock then has to be found again.
                SelectedBike.LockInfo.State = state?.GetLockingState() ?? LockingState.Unknown;
            }
            catch (Exception exception)
            {
                BikesViewModel.ActionText = string.Empty;
                Log.ForContext<BookedOpen>().Information("Lock of bike {Bike} can not be closed. {Exception}", SelectedBike, exception);
                // Known close failures get their own resource text, and any other failure shows
                // its own message.
                string message = exception is OutOfReachException ? AppResources.ErrorCloseLockOutOfReachMessage
                    : exception is CouldntCloseBoldBlockedException ? AppResources.ErrorCloseLockBoldBlockedMessage
                    : exception is CouldntCloseMovingException ? AppResources.ErrorCloseLockMovingMessage
                    : exception is CouldntCloseInconsistentStateExecption ? AppResources.ErrorCloseLockUnexpectedStateMessage
                    : exception.Message;
                await ViewService.DisplayAlert(AppResources.ErrorCloseLockTitle, message, AppResources.MessageAnswerOk);
                // Out of reach sets Disconnected, so BookedDisconnected follows. A
                // StateAwareException supplies its own state. Anything else counts as Open, which
                // keeps this kind of handler.
                SelectedBike.LockInfo.State = exception is OutOfReachException ? LockingState.Disconnected
                    : (exception as StateAwareException)?.State ?? LockingState.Open;
                return await DoneAsync();
            }

            // Reached only when CloseAsync returned without an exception, whatever state it
            // reported.
            await UpdateLockingStateAsync();
            return await DoneAsync();
        }
    }
}
