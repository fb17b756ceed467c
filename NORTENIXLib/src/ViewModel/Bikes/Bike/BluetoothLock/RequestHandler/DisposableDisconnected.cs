/*
 * Handles a free bike with a Bluetooth lock. Its main button, shown only to a logged-in rider,
 * runs the shared reservation through BikeRequests and then asks RequestHandlerFactory for the
 * handler that fits the bike's state afterwards. The second button does nothing and hands back
 * this handler.
 */
using System;
using System.Threading.Tasks;
using NORTENIX.Model.Bikes.Bike.BluetoothLock;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.State;
using NORTENIX.Model.User;
using NORTENIX.MultilingualResources;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.Geolocation;
using NORTENIX.View;

namespace NORTENIX.ViewModel.Bikes.Bike.BluetoothLock.RequestHandler
{
    /// <summary>
    /// A free bike: the rider can reserve it, if logged in.
    /// </summary>
    public class DisposableDisconnected : Base, IRequestHandler
    {
        /// <summary>
        /// Visibility is fixed here from IsLoggedIn, so a later login only shows the button once a
        /// new handler has been made.
        /// </summary>
        public DisposableDisconnected(IBikeInfoMutable selectedBike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, ILocksService lockService, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
            : base(selectedBike, AppResources.ActionRequest, activeUser.IsLoggedIn, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser)
        {
        }

        public override InUseStateEnum State => InUseStateEnum.Disposable;

        public async Task<IRequestHandler> HandleRequestOption1()
        {
            // ReserveAsync takes care of the question, the busy state, the updater and any errors
            // itself.
            await BikeRequests.ReserveAsync(SelectedBike, IsConnectedDelegate, ConnectorFactory, ViewUpdateManager, ViewService, BikesViewModel);
            // Rebuilt even after a No answer or a failed reservation. The factory reads the state
            // as it is then, so a bike that is still free gets a new DisposableDisconnected.
            return RequestHandlerFactory.Create(SelectedBike, IsConnectedDelegate, ConnectorFactory, Geolocation, LockService, ViewUpdateManager, SmartDevice, ViewService, BikesViewModel, ActiveUser);
        }

        public Task<IRequestHandler> HandleRequestOption2() => Task.FromResult<IRequestHandler>(this);
    }
}
