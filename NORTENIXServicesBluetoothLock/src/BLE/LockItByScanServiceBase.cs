/*
 * Finds a lock by scanning and connects to it. Before connecting, CheckCanConnectAsync demands
 * that Bluetooth is on, location permission is granted and location services are on.
 * FindAndConnectAsync then scans for a device whose name yields the lock's id and connects to the
 * first match.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Services.BluetoothLock.BLE
{
    /// <summary>
    /// Finds a lock by scanning for the lock id it advertises in its name.
    /// </summary>
    public abstract class LockItByScanServiceBase : LockItServiceBase
    {
        private readonly IBluetoothLE bluetoothLE;
        private readonly Func<Task<bool>> isLocationPermissionMissing;
        private readonly Func<bool> isGeolocationOff;

        protected LockItByScanServiceBase(ICipher cipher, IBluetoothLE bluetoothLE, Func<Task<bool>> isLocationPermissionMissing, Func<bool> isGeolocationOff)
            : base(cipher, bluetoothLE?.Adapter)
        {
            // A null bluetoothLE passes a null adapter to the base and is then rejected with
            // ArgumentException.
            this.bluetoothLE = bluetoothLE ?? throw new ArgumentException(nameof(bluetoothLE));
            this.isLocationPermissionMissing = isLocationPermissionMissing;
            this.isGeolocationOff = isGeolocationOff;
        }

        /// <summary>
        /// Checks run in this order and the first failing one throws, so a missing permission is
        /// only reported once Bluetooth is on.
        /// </summary>
        protected override async Task CheckCanConnectAsync()
        {
            if (await bluetoothLE.GetBluetoothState() != BluetoothState.On)
                throw new ConnectBluetoothNotOnException();
            if (await isLocationPermissionMissing())
                throw new ConnectLocationPermissionMissingException();
            if (isGeolocationOff())
                throw new ConnectLocationOffException();
        }

        protected override async Task<IDevice> FindAndConnectAsync(LockInfoAuthTdo authInfo, CancellationToken cancellationToken)
        {
            // A device matches when the lock id taken from its advertised name equals the id in
            // authInfo.
            bool isLock(IDevice device) => TextToLockItTypeHelper.GetBluetoothLockId(device.Name) == authInfo.Id;
            await Adapter.StartScanningForDevicesAsync(deviceFilter: isLock, cancellationToken: cancellationToken);
            // The filter is applied again to the discovered devices; no match means the lock is
            // out of reach.
            IDevice found = Adapter.DiscoveredDevices.FirstOrDefault(isLock) ?? throw new OutOfReachException();
            await Adapter.ConnectToDeviceAsync(found, new ConnectParameters(false, true), cancellationToken);
            return found;
        }
    }
}
