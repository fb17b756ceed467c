/*
 * Handles a booked bike whose lock is open. Its only live action is the lock-it button, which asks
 * the backend to close the lock. That request pauses the list's polling, runs the close command,
 * and on failure logs the error and shows an alert. Either way it ends in DoneAsync, which resumes
 * polling and hands back a fresh handler.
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
    /// A booked bike whose lock is open: the backend closes it before the bike can be returned.
    /// </summary>
    public class BookedOpen : Base, IRequestHandler
    {
        public BookedOpen(IBikeInfoMutable selectedBike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
            : base(selectedBike, AppResources.ActionClose, false, isConnectedDelegate, connectorFactory, geolocation, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser)
        {
            LockitButtonText = AppResources.ActionClose;
            IsLockitButtonVisible = true;
        }

        public override InUseStateEnum State => InUseStateEnum.Booked;

        /// <summary>
        /// The main button is hidden for this state, so this option is a no-op that keeps the
        /// current handler.
        /// </summary>
        public Task<IRequestHandler> HandleRequestOption1() => Task.FromResult<IRequestHandler>(this);

        public async Task<IRequestHandler> HandleRequestOption2() => await CloseLock();

        public async Task<IRequestHandler> CloseLock()
        {
            BikesViewModel.IsIdle = false;
            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            // The list is marked busy first, and polling is paused before the command, so that a
            // periodic update does not run while the lock is being closed.
            await ViewUpdateManager().StopUpdatePeridically();
            BikesViewModel.ActionText = AppResources.ActivityTextClosingLock;
            // Connectivity is read again here because the value from construction may be stale.
            IsConnected = IsConnectedDelegate();
            try
            {
                await ConnectorFactory(IsConnected).Command.CloseLockAsync(SelectedBike);
            }
            catch (Exception exception)
            {
                BikesViewModel.ActionText = string.Empty;
                Log.ForContext<BookedOpen>().Information("Lock of bike {Bike} can not be closed. {Exception}", SelectedBike, exception);
                // An out-of-reach failure gets its own localized text; any other exception shows
                // its own message.
                await ViewService.DisplayAlert(AppResources.ErrorCloseLockTitle, exception is Services.CopriLock.Exception.OutOfReachException ? AppResources.ErrorCloseLockOutOfReachMessage : exception.Message, AppResources.MessageAnswerOk);
            }
            // Reached after success and after a caught failure alike, so polling always resumes
            // and a new handler replaces this one.
            return await DoneAsync();
        }
    }
}
