/*
 * Connects to a lock whose device GUID is already known, skipping the scan.
 */
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using NORTENIX.Model.Device;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Services.BluetoothLock.BLE
{
    /// <summary>
    /// Connects to a lock by its known GUID, without a scan.
    /// </summary>
    public class LockItByGuidService : LockItServiceBase
    {
        public LockItByGuidService(ICipher cipher) : base(cipher, CrossBluetoothLE.Current.Adapter) { }

        /// <summary>
        /// Connects without auto-connect and with BLE transport forced, the same parameters the
        /// scanning service uses.
        /// </summary>
        protected override Task<IDevice> FindAndConnectAsync(LockInfoAuthTdo authInfo, CancellationToken cancellationToken)
            => Adapter.ConnectToKnownDeviceAsync(authInfo.Guid, new ConnectParameters(false, true), cancellationToken);
    }
}
