/*
 * Creates the cell for a bike with a Bluetooth lock. The bike and the browser and removal
 * callbacks go to LockItBikeViewModel, and the remaining dependencies are kept in a closure. Each
 * call to CreateRequestHandler asks RequestHandlerFactory for a new handler chosen from the bike's
 * state at that moment.
 */
using System;
using NORTENIX.Model.Bikes.Bike.BluetoothLock;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.User;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.Geolocation;
using NORTENIX.View;

namespace NORTENIX.ViewModel.Bikes.Bike.BluetoothLock
{
    /// <summary>
    /// A bike with a Bluetooth lock.
    /// </summary>
    public class BikeViewModel : LockItBikeViewModel
    {
        private readonly Func<IRequestHandler> m_oCreateRequestHandler;

        public BikeViewModel(IBikeInfoMutable bike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, ILocksService lockService, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser, Action<string> openUrlInExternalBrowser, Action<BikeViewModelBase> remove)
            : base(bike, openUrlInExternalBrowser, remove)
        {
            // The closure holds every dependency, so a handler created later is chosen from the
            // bike's state at that later time.
            m_oCreateRequestHandler = () => RequestHandlerFactory.Create(bike, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
        }

        protected override IRequestHandler CreateRequestHandler() => m_oCreateRequestHandler();
    }
}
