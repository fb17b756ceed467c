/*
 * Offers one working action for a booked bike: searching its lock, which queries the occupied
 * bikes through the connector and copies the lock state of the matching bike onto SelectedBike.
 * Option 1 only logs an error and keeps this handler. A failed query shows an alert and keeps this
 * handler; a completed query restarts updates and returns a handler built by
 * RequestHandlerFactory.
 */
namespace NORTENIX.ViewModel.Bikes.Bike.CopriLock.RequestHandler
{
    using BluetoothLock;
    using Model.Connector;
    using Model.State;
    using Model.Bikes.Bike.CopriLock;
    using Model.Bike.BC;
    using Model.Device;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using View;
    using Serilog;
    using MultilingualResources;
    using Model;
    using Repository.Exception;
    using Services.Geolocation;
    using Model.User;

    public class BookedDefault : Base, IRequestHandler
    {
        /// <summary>
        /// Passes the caption "BookedDefault" and false to Base, and labels the lockit button for
        /// searching the lock, which HandleRequestOption2 carries out.
        /// </summary>
        public BookedDefault(
            IBikeInfoMutable selectedBike,
            Func<bool> isConnectedDelegate,
            Func<bool, IConnector> connectorFactory,
            IGeolocation geolocation,
            Func<IPollingUpdateTaskManager> viewUpdateManager,
            ISmartDevice smartDevice,
            IViewService viewService,
            IBikesViewModel bikesViewModel,
            IUser activeUser)
            : base(
                selectedBike, 
                "BookedDefault",
                false,
                isConnectedDelegate,
                connectorFactory,
                geolocation,
                viewUpdateManager,
                smartDevice,
                viewService,
                bikesViewModel,
                activeUser)
        {
            LockitButtonText = AppResources.ActionSearchLock;
            IsLockitButtonVisible = true;
        }

        public override InUseStateEnum State => InUseStateEnum.Booked;

        /// <summary>
        /// Option 1 has no action for this state.
        /// </summary>
        public async Task<IRequestHandler> HandleRequestOption1()
        {
            return await UnsupportedRequest();
        }

        public async Task<IRequestHandler> HandleRequestOption2()
        {
            return await ConnectLock();
        }

        public async Task<IRequestHandler> UnsupportedRequest()
        {
            Log.ForContext<BookedDefault>().Error("Click of unsupported button click detected.");
            // Wraps this in a completed task so the method matches the awaitable handler
            // signature.
            return await Task.FromResult<IRequestHandler>(this);
        }

        public async Task<IRequestHandler> ConnectLock()
        {
            BikesViewModel.IsIdle = false;
            Log.ForContext<BookedDefault>().Information("Request to search {bike} detected.", SelectedBike);

            BikesViewModel.ActionText = AppResources.ActivityTextOneMomentPlease;
            await ViewUpdateManager.Invoke().StopUpdatePeridically();
            // Unlike ReturnBike, IsConnected is not refreshed before this query. A failed query
            // shows its error, restarts the updater and keeps this handler.
            Model.Services.CopriApi.Result<Model.Bike.BikeCollection> resp;
            try
            {
                resp = await ConnectorFactory.Invoke(IsConnected).Query.GetBikesOccupiedAsync();
            }
            catch (Exception exception)
            {
                Log.ForContext<BookedDefault>().Error("Request to search {bike} failed. {@l_oException}", SelectedBike.Id, exception);
                BikesViewModel.ActionText = string.Empty;
                await ViewService.DisplayAlert(AppResources.MessageErrorConnectTitle, exception.Message, AppResources.MessageAnswerOk);
                BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
                await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
                BikesViewModel.ActionText = string.Empty;
                BikesViewModel.IsIdle = true;
                return this;
            }
            // Matches by Id; a null result or response gives null, and no match gives an empty
            // array.
            var bikesWithLock = resp?.Response?.Where(bike => bike.Id == SelectedBike.Id)?.ToArray();
            // Only the first match is used, and only when it is a CopriLock BikeInfo; any other
            // type yields null.
            var bikeWithLock = bikesWithLock?.Length > 0 ? bikesWithLock[0] as Model.Bike.CopriLock.BikeInfo : null;
            // Keeps the current state when no matching CopriLock bike is found; for example, an
            // empty match array leaves the state unchanged.
            SelectedBike.LockInfo.State = bikeWithLock?.LockInfo.State ?? SelectedBike.LockInfo.State;
            Log.ForContext<BookedDefault>().Information($"State for bike {SelectedBike.Id} updated successfully. Value is {SelectedBike.LockInfo.State}.");

            BikesViewModel.ActionText = AppResources.ActivityTextStartingUpdater;
            await ViewUpdateManager.Invoke().StartUpdateAyncPeridically();
            BikesViewModel.ActionText = string.Empty;
            BikesViewModel.IsIdle = true;
            // The handler is built after LockInfo.State is updated, from the same dependencies as
            // this one.
            return RequestHandlerFactory.Create(SelectedBike, IsConnectedDelegate, ConnectorFactory, Geolocation, ViewUpdateManager, SmartDevice, ViewService, BikesViewModel, ActiveUser);
        }
    }
}
