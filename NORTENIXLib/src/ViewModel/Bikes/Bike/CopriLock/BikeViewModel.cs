/*
 * Connects a bike whose lock the backend works to the request-handler scheme of
 * LockItBikeViewModel. The constructor captures every dependency a handler needs in one closure.
 * CreateRequestHandler runs that closure on each call, so the first handler and any handler remade
 * after an outside state change are built by RequestHandlerFactory.Create from the same inputs.
 */
using System;
using NORTENIX.Model.Bikes.Bike.CopriLock;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.User;
using NORTENIX.Services.Geolocation;
using NORTENIX.View;
using NORTENIX.ViewModel.Bikes.Bike.BluetoothLock;

namespace NORTENIX.ViewModel.Bikes.Bike.CopriLock
{
    /// <summary>
    /// A bike whose lock the backend opens and closes.
    /// </summary>
    public class BikeViewModel : LockItBikeViewModel
    {
        private readonly Func<IRequestHandler> m_oCreateRequestHandler;

        public BikeViewModel(IBikeInfoMutable bike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser, Action<string> openUrlInExternalBrowser, Action<BikeViewModelBase> remove)
            : base(bike, openUrlInExternalBrowser, remove)
        {
            // Nothing is built here; the closure waits until LockItBikeViewModel first reads
            // RequestHandler or remakes it.
            m_oCreateRequestHandler = () => RequestHandlerFactory.Create(bike, isConnectedDelegate, connectorFactory, geolocation, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
        }

        protected override IRequestHandler CreateRequestHandler() => m_oCreateRequestHandler();
    }
}
