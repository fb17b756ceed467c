/*
 * Connects a lock in a fixed order: the subclass's precondition check, reuse of a lock already
 * connected in DeviceList, removal of a stale entry, then the subclass's FindAndConnectAsync
 * bounded by the time-out, authentication and storage. The indexer and DisconnectAsync look locks
 * up in the same list by id. Subclasses must supply FindAndConnectAsync and may replace
 * CheckCanConnectAsync and AuthenticateAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Serilog;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Model.Device;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Services.BluetoothLock.BLE
{
    /// <summary>
    /// Lock service over Bluetooth: finds a lock, connects and authenticates it and keeps it by
    /// lock id until it is disconnected.
    /// </summary>
    public abstract class LockItServiceBase : ILocksService
    {
        protected LockItServiceBase(ICipher cipher, IAdapter adapter)
        {
            // A null cipher raises ArgumentException, not ArgumentNullException; adapter is not
            // checked.
            Cipher = cipher ?? throw new ArgumentException(nameof(cipher));
            Adapter = adapter;
        }

        protected ICipher Cipher { get; }
        protected IAdapter Adapter { get; }
        protected List<ILockService> DeviceList { get; } = new List<ILockService>();

        public ITimeOutProvider TimeOut { get; set; }

        /// <summary>
        /// An unknown id yields a NullLock, so callers get OutOfReachException on use instead of a
        /// null reference.
        /// </summary>
        public ILockService this[int lockId] => DeviceList.FirstOrDefault(x => x.Id == lockId) ?? new NullLock(lockId);

        /// <summary>
        /// Checks what finding a lock needs before the search starts.
        /// </summary>
        protected virtual Task CheckCanConnectAsync() => Task.CompletedTask;

        /// <summary>
        /// Finds the lock and connects it; cancelled when the time-out elapses.
        /// </summary>
        protected abstract Task<IDevice> FindAndConnectAsync(LockInfoAuthTdo authInfo, CancellationToken cancellationToken);

        /// <summary>
        /// By default the device is authenticated as a LockItEventBased lock.
        /// </summary>
        protected virtual Task<LockItBase> AuthenticateAsync(IDevice device, LockInfoAuthTdo authInfo)
            => LockItEventBased.Authenticate(device, authInfo, Adapter, Cipher);

        public async Task<LockInfoTdo> ConnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout)
        {
            await CheckCanConnectAsync();

            ILockService lockIt = DeviceList.FirstOrDefault(x => x.Id == authInfo.Id);
            if (lockIt?.GetDeviceState() == DeviceState.Connected)
            {
                // A connected lock is not reconnected; only its state is read again.
                return await lockIt.GetLockStateAsync(true);
            }
            if (lockIt != null)
            {
                // Any other device state, or null, drops the entry so the same id is not listed
                // twice after the Add below.
                DeviceList.Remove(lockIt);
            }

            IDevice device;
            using (CancellationTokenSource cts = new CancellationTokenSource(connectTimeout))
            {
                try
                {
                    device = await FindAndConnectAsync(authInfo, cts.Token);
                }
                catch (OperationCanceledException exception)
                {
                    Log.ForContext<LockItServiceBase>().Information("Lock {Id} not connected within {TimeOut}. {Exception}", authInfo.Id, connectTimeout, exception);
                    // Only cancellation becomes OutOfReachException; other exceptions from
                    // FindAndConnectAsync propagate unchanged.
                    throw new OutOfReachException();
                }
            }

            // Authentication runs after the token source is disposed, so connectTimeout does not
            // bound it.
            lockIt = await AuthenticateAsync(device, authInfo);
            // The lock is listed before its state is read, so it stays listed if that read throws.
            DeviceList.Add(lockIt);
            return await lockIt.GetLockStateAsync(true);
        }

        public async Task<LockingState> DisconnectAsync(int lockId, Guid guid)
        {
            ILockService lockIt = DeviceList.FirstOrDefault(x => x.Id == lockId);
            if (lockIt != null)
            {
                // The lock is removed before Disconnect is awaited, so it is gone from the list
                // even if Disconnect throws. An unknown id still reports Disconnected.
                DeviceList.Remove(lockIt);
                await lockIt.Disconnect();
            }
            return LockingState.Disconnected;
        }
    }
}
