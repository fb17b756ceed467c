/*
 * Chooses the handler for a bike from two values: the bike's use state first, and then, for any
 * bike that is neither free nor reserved, its lock's state. One overload serves bikes with a
 * Bluetooth lock, and the other serves bikes whose lock the backend controls and gets no lock
 * service. Handlers call this factory after each action, so the choice is made again from whatever
 * state the action left behind.
 */
using System;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.State;
using NORTENIX.Model.User;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.Geolocation;
using NORTENIX.View;
using BluetoothLockState = NORTENIX.Model.Bike.BluetoothLock.LockingState;
using CopriLockState = NORTENIX.Model.Bikes.Bike.CopriLock.LockingState;

namespace NORTENIX.ViewModel.Bikes.Bike.BluetoothLock
{
    /// <summary>
    /// The handler for a bike's state and its lock's state.
    /// </summary>
    public static class RequestHandlerFactory
    {
        /// <summary>
        /// A bike with a Bluetooth lock. A lock that is neither open nor closed has to be found
        /// before anything else: the reserved and booked bike then get their disconnected handler.
        /// </summary>
        public static IRequestHandler Create(Model.Bikes.Bike.BluetoothLock.IBikeInfoMutable selectedBike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, ILocksService lockService, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
        {
            // Disposable and Reserved return here whatever state the lock reports.
            switch (selectedBike.State.Value)
            {
                case InUseStateEnum.Disposable:
                    return new RequestHandler.DisposableDisconnected(selectedBike, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
                case InUseStateEnum.Reserved:
                    return new RequestHandler.ReservedDisconnected(selectedBike, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
            }
            // Reached for Booked and for any other use state not handled above, so every such bike
            // is treated as booked.
            switch (selectedBike.LockInfo.State)
            {
                case BluetoothLockState.Open:
                    return new RequestHandler.BookedOpen(selectedBike, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
                case BluetoothLockState.Closed:
                    return new RequestHandler.BookedClosed(selectedBike, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
                // Any lock state other than Open or Closed, Unknown and Disconnected included,
                // leads to the handler that searches for the lock.
                default:
                    return new RequestHandler.BookedDisconnected(selectedBike, isConnectedDelegate, connectorFactory, geolocation, lockService, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
            }
        }

        /// <summary>
        /// A bike whose lock the backend opens and closes; a booked bike whose lock state is not
        /// known gets the default handler.
        /// </summary>
        public static IRequestHandler Create(Model.Bikes.Bike.CopriLock.IBikeInfoMutable selectedBike, Func<bool> isConnectedDelegate, Func<bool, IConnector> connectorFactory, IGeolocation geolocation, Func<IPollingUpdateTaskManager> viewUpdateManager, ISmartDevice smartDevice, IViewService viewService, IBikesViewModel bikesViewModel, IUser activeUser)
        {
            // Same order as the Bluetooth overload: the use state is checked first, and the lock
            // state only for bikes that are neither free nor reserved.
            switch (selectedBike.State.Value)
            {
                case InUseStateEnum.Disposable:
                    return new CopriLock.RequestHandler.DisposableClosed(selectedBike, isConnectedDelegate, connectorFactory, geolocation, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
                case InUseStateEnum.Reserved:
                    return new CopriLock.RequestHandler.ReservedClosed(selectedBike, isConnectedDelegate, connectorFactory, geolocation, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
            }
            switch (selectedBike.LockInfo.State)
            {
                case CopriLockState.Open:
                    return new CopriLock.RequestHandler.BookedOpen(selectedBike, isConnectedDelegate, connectorFactory, geolocation, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
                case CopriLockState.Closed:
                    return new CopriLock.RequestHandler.BookedClosed(selectedBike, isConnectedDelegate, connectorFactory, geolocation, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
                default:
                    // Any lock state other than Open or Closed gets BookedDefault.
                    return new CopriLock.RequestHandler.BookedDefault(selectedBike, isConnectedDelegate, connectorFactory, geolocation, viewUpdateManager, smartDevice, viewService, bikesViewModel, activeUser);
            }
        }
    }
}
