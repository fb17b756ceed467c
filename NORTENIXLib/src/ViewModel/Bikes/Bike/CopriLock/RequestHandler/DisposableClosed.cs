/*
 * Handles a free bike. The main button reserves it, and it is shown only to a logged-in user. The
 * reservation itself is done by BikeRequests.ReserveAsync, which is given the polling factory and
 * the list. A new handler is built afterwards whatever the outcome. The lock-it button is never
 * set here, so it keeps its default hidden state.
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
    /// A free bike: the rider can reserve it, if logged in.
    /// </summary>
    public class DisposableClosed : Base, IRequestHandler
    {
        public DisposableClosed(IBikeInfoMutable selectedBike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
            : base(selectedBike, AppResources.ActionRequest, activeUser.IsLoggedIn, isConnectedDelegate, connectorFactory, geolocation, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser)
        {
        }

        public override InUseStateEnum State => InUseStateEnum.Disposable;

        public async Task<IRequestHandler> HandleRequestOption1()
        {
            await BikeRequests.ReserveAsync(SelectedBike, IsConnectedDelegate, ConnectorFactory, ViewUpdateManager, ViewService, BikesViewModel);
            // Built after the reservation attempt, so the returned handler starts from the bike as
            // that call left it.
            return RequestHandlerFactory.Create(SelectedBike, IsConnectedDelegate, ConnectorFactory, Geolocation, ViewUpdateManager, SmartDevice, ViewService, BikesViewModel, ActiveUser);
        }

        /// <summary>
        /// No lock-it action exists for a free bike; returning this leaves the handler unchanged.
        /// </summary>
        public Task<IRequestHandler> HandleRequestOption2() => Task.FromResult<IRequestHandler>(this);
    }
}
