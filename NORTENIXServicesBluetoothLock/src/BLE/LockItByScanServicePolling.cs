/*
 * Differs from the base scanning service only in how a found lock is authenticated, which here
 * goes through LockItPolling.
 */
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using NORTENIX.Model.Device;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Services.BluetoothLock.BLE
{
    /// <summary>
    /// Scans for locks; open and close read the lock's state until it changes.
    /// </summary>
    public class LockItByScanServicePolling : LockItByScanServiceBase
    {
        /// <summary>
        /// All four dependencies pass unchanged to the base class.
        /// </summary>
        public LockItByScanServicePolling(ICipher cipher, IBluetoothLE bluetoothLE, Func<Task<bool>> isLocationPermissionMissing, Func<bool> isGeolocationOff)
            : base(cipher, bluetoothLE, isLocationPermissionMissing, isGeolocationOff) { }

        /// <summary>
        /// Uses the base class's Adapter and Cipher together with the found device and the
        /// backend's auth data.
        /// </summary>
        protected override Task<LockItBase> AuthenticateAsync(IDevice device, LockInfoAuthTdo authInfo)
            => LockItPolling.Authenticate(device, authInfo, Adapter, Cipher);
    }
}
