using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using NORTENIX.Model.Device;

namespace NORTENIX.Services.BluetoothLock.BLE
{
    /// <summary>
    /// Scans for locks; open and close wait for the lock's state notification.
    /// </summary>
    public class LockItByScanServiceEventBased : LockItByScanServiceBase
    {
        public LockItByScanServiceEventBased(ICipher cipher, IBluetoothLE bluetoothLE, Func<Task<bool>> isLocationPermissionMissing, Func<bool> isGeolocationOff)
            : base(cipher, bluetoothLE, isLocationPermissionMissing, isGeolocationOff) { }
    }
}
