/*
 * Holds the dependencies and button settings shared by the handlers of a bike with a Bluetooth
 * lock, plus the two steps they share at the end of a lock action. UpdateLockingStateAsync reads
 * the lock's battery and reports the lock state to the backend, turning failures into action text.
 * DoneAsync restarts the list's periodic updates, frees the list and asks RequestHandlerFactory
 * for the handler that matches the bike's state after the action. The shown handlers stop the
 * updater themselves first and call UpdateLockingStateAsync only after a successful lock step;
 * every path then ends in DoneAsync.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using NORTENIX.Model.Bikes.Bike.BluetoothLock;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.State;
using NORTENIX.Model.User;
using NORTENIX.MultilingualResources;
using NORTENIX.Repository.Exception;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.Geolocation;
using NORTENIX.View;

namespace NORTENIX.ViewModel.Bikes.Bike.BluetoothLock.RequestHandler
{
    /// <summary>
    /// What every handler of a bike with a Bluetooth lock holds.
    /// </summary>
    public abstract class Base
    {
        protected Base(IBikeInfoMutable selectedBike, string buttonText, bool isButtonVisible, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, ILocksService lockService, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
        {
            SelectedBike = selectedBike;
            ButtonText = buttonText;
            // ButtonText and IsButtonVisible are fixed per handler, while subclass constructors
            // set the Lockit button's text and visibility.
            IsButtonVisible = isButtonVisible;
            IsConnectedDelegate = isConnectedDelegate;
            // IsConnected is a snapshot taken at construction; the steps below read the delegate
            // again before each backend call.
            IsConnected = isConnectedDelegate();
            ConnectorFactory = connectorFactory;
            Geolocation = geolocation;
            LockService = lockService;
            ViewUpdateManager = viewUpdateManager;
            SmartDevice = smartDevice;
            ViewService = viewService;
            BikesViewModel = bikesViewModel;
            ActiveUser = activeUser;
        }

        public abstract InUseStateEnum State { get; }
        public string ButtonText { get; }
        public bool IsButtonVisible { get; }
        public string LockitButtonText { get; protected set; }
        public bool IsLockitButtonVisible { get; protected set; }
        public bool IsRemoveBikeRequired { get; protected set; }

        protected IBikeInfoMutable SelectedBike { get; }
        protected Func<bool> IsConnectedDelegate { get; }
        protected bool IsConnected { get; set; }
        protected Func<bool, IConnector> ConnectorFactory { get; }
        protected IGeolocation Geolocation { get; }
        protected ILocksService LockService { get; }
        protected Func<IPollingUpdateTaskManager> ViewUpdateManager { get; }
        protected ISmartDevice SmartDevice { get; }
        protected IViewService ViewService { get; }
        protected IBikesViewModel BikesViewModel { get; }
        protected IUser ActiveUser { get; }

        /// <summary>
        /// Reads the battery of the connected lock and tells the backend the lock's state; a
        /// failure only shows in the action text.
        /// </summary>
        protected async Task UpdateLockingStateAsync()
        {
            BikesViewModel.ActionText = AppResources.ActivityTextReadingChargingLevel;
            try
            {
                // The lock service is indexed by the lock's id, and the battery reading is stored
                // in the bike's lock info.
                SelectedBike.LockInfo.BatteryPercentage = await LockService[SelectedBike.LockInfo.Id].GetBatteryPercentageAsync();
            }
            catch (Exception exception)
            {
                Log.ForContext<Base>().Information("Battery can not be read. {Exception}", exception);
                // A battery failure does not stop the method. This text is overwritten straight
                // away by the next step's text, so it shows only in the log.
                BikesViewModel.ActionText = exception is OutOfReachException
                    ? AppResources.ActivityTextErrorReadingChargingLevelOutOfReach
                    : AppResources.ActivityTextErrorReadingChargingLevelGeneral;
            }

            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdatingLockingState;
            IsConnected = IsConnectedDelegate();
            try
            {
                // Sends the bike to the backend together with the lock state the calling handler
                // has just set on it.
                await ConnectorFactory(IsConnected).Command.UpdateLockingStateAsync(SelectedBike);
            }
            catch (Exception exception)
            {
                Log.ForContext<Base>().Information("Updating lock state of bike {Bike} failed. {Exception}", SelectedBike, exception);
                // A WebConnectFailureException, a ResponseException and any other failure each get
                // their own text. That text stays until DoneAsync replaces it.
                BikesViewModel.ActionText = exception is WebConnectFailureException
                    ? AppResources.ActivityTextErrorNoWebUpdateingLockstate
                    : exception is ResponseException ? AppResources.ActivityTextErrorStatusUpdateingLockstate : AppResources.ActivityTextErrorConnectionUpdateingLockstate;
            }
        }

        /// <summary>
        /// Starts the list's updates again and hands on the handler for the bike's state.
        /// </summary>
        protected async Task<IRequestHandler> DoneAsync()
        {
            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            // Updates restart before the next handler is made, so the handler returned below finds
            // the list updating again.
            await ViewUpdateManager().StartUpdateAyncPeridically();
            BikesViewModel.ActionText = string.Empty;
            BikesViewModel.IsIdle = true;
            // The handler is chosen from the bike's state as the action left it, so changing the
            // lock state before this call decides which handler comes next.
            return RequestHandlerFactory.Create(SelectedBike, IsConnectedDelegate, ConnectorFactory, Geolocation, LockService, ViewUpdateManager, SmartDevice, ViewService, BikesViewModel, ActiveUser);
        }
    }
}
