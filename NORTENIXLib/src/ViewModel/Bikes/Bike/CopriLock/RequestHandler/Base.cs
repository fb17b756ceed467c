/*
 * Holds the dependencies that every backend-lock request handler passes along, plus the button
 * texts and visibility the bike's cell shows. The main button's text and visibility are fixed by
 * the constructor. Subclasses set the lock-it button's text and visibility themselves. DoneAsync
 * is the shared end of each backend command. It restarts the list's periodic update, clears the
 * status text, marks the list idle and returns a new handler built from the same dependencies.
 * LockItBikeViewModel then keeps that handler in place of this one.
 */
using System;
using System.Threading.Tasks;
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
    /// What every handler of a bike whose lock the backend opens and closes holds.
    /// </summary>
    public abstract class Base
    {
        protected Base(IBikeInfoMutable selectedBike, string buttonText, bool isButtonVisible, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
        {
            SelectedBike = selectedBike;
            ButtonText = buttonText;
            IsButtonVisible = isButtonVisible;
            IsConnectedDelegate = isConnectedDelegate;
            // A snapshot taken at construction; handlers read the delegate again right before a
            // backend command, so a connectivity change in the meantime is taken into account.
            IsConnected = isConnectedDelegate();
            ConnectorFactory = connectorFactory;
            Geolocation = geolocation;
            ViewUpdateManager = viewUpdateManager;
            SmartDevice = smartDevice;
            ViewService = viewService;
            BikesViewModel = bikesViewModel;
            ActiveUser = activeUser;
        }

        /// <summary>
        /// LockItBikeViewModel.Update compares this with the bike's state and replaces the handler
        /// when they differ.
        /// </summary>
        public abstract InUseStateEnum State { get; }
        public string ButtonText { get; }
        public bool IsButtonVisible { get; }
        public string LockitButtonText { get; protected set; }
        public bool IsLockitButtonVisible { get; protected set; }
        /// <summary>
        /// RunAsync in LockItBikeViewModel reads this on the handler a request returns, and removes
        /// the bike from its list if it is set.
        /// </summary>
        public bool IsRemoveBikeRequired { get; protected set; }

        protected IBikeInfoMutable SelectedBike { get; }
        protected Func<bool> IsConnectedDelegate { get; }
        protected bool IsConnected { get; set; }
        protected Func<bool, IConnector> ConnectorFactory { get; }
        protected IGeolocation Geolocation { get; }
        /// <summary>
        /// A factory, not the manager itself; the bike list passes a lambda that returns its own
        /// polling manager, so every handler reaches the same one.
        /// </summary>
        protected Func<IPollingUpdateTaskManager> ViewUpdateManager { get; }
        protected ISmartDevice SmartDevice { get; }
        protected IViewService ViewService { get; }
        protected IBikesViewModel BikesViewModel { get; }
        protected IUser ActiveUser { get; }

        /// <summary>
        /// Starts the list's updates again and hands on the handler for the bike's state.
        /// </summary>
        protected async Task<IRequestHandler> DoneAsync()
        {
            // The activity text stays visible while the restart is awaited, and the list becomes
            // idle only once polling runs again.
            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            await ViewUpdateManager().StartUpdateAyncPeridically();
            BikesViewModel.ActionText = string.Empty;
            BikesViewModel.IsIdle = true;
            return RequestHandlerFactory.Create(SelectedBike, IsConnectedDelegate, ConnectorFactory, Geolocation, ViewUpdateManager, SmartDevice, ViewService, BikesViewModel, ActiveUser);
        }
    }
}
