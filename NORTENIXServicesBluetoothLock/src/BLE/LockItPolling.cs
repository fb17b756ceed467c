/*
 * Implements a lock whose open and close send the command and then poll the state characteristic
 * every POLLING_INTERVAL_MS until the reported state differs from the one read before the command.
 * The new state is then mapped to a return value or to a specific exception. The constructor is
 * private, so instances come only from the factory lambdas handed to the LockItBase overloads in
 * Authenticate and ReconnectAsync. Open and close follow the same order: main-thread check, state
 * read, early return when the lock is already in the target state, command, then the wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Model.Device;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;
using Xamarin.Essentials;
using Serilog;

namespace NORTENIX.Services.BluetoothLock.BLE
{
    /// <summary>
    /// Lock whose open and close read the state characteristic until it changes, instead of
    /// waiting for a notification.
    /// </summary>
    public class LockItPolling : LockItBase
    {
        /// <summary>
        /// Pause before each state read in WaitForChangeAsync; a smaller value reads the lock more
        /// often within the same time-out.
        /// </summary>
        private const int POLLING_INTERVAL_MS = 100;

        private LockItPolling(IDevice device, IAdapter adapter, ICipher cipher) : base(device, adapter, cipher)
        {
        }

        public override async Task ReconnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout)
        {
            // The lambda lets the base overload build another LockItPolling over the same device,
            // adapter and cipher, so a reconnected lock keeps polling.
            await ReconnectAsync(authInfo, connectTimeout, () => new LockItPolling(Device, Adapter, Cipher));
        }

        public static async Task<LockItBase> Authenticate(IDevice device, LockInfoAuthTdo authInfo, IAdapter adapter, ICipher cipher)
        {
            // Same pattern as ReconnectAsync: the factory makes the base's authentication yield a
            // LockItPolling.
            return await Authenticate(device, authInfo, adapter, cipher, () => new LockItPolling(device, adapter, cipher));
        }

        /// <summary>
        /// The first state read that differs from the one before the command is the result. After
        /// OPEN_CLOSE_TIMEOUT_MS the wait ends with a TaskCanceledException.
        /// </summary>
        private async Task<LockitLockingState?> WaitForChangeAsync(LockitLockingState before)
        {
            // Only Task.Delay observes this token, so a read already running is not cut off and
            // the wait can overrun by one read. When the time-out elapses, the
            // TaskCanceledException reaches the callers of OpenAsync and CloseAsync uncaught.
            using (CancellationTokenSource cts = new CancellationTokenSource(OPEN_CLOSE_TIMEOUT_MS))
            {
                while (true)
                {
                    await Task.Delay(POLLING_INTERVAL_MS, cts.Token);
                    // A null LockInfoTdo or a null State differs from any before value, so an
                    // unreachable lock ends the wait with null. Example: before is LOCKED and the
                    // read gives null; OpenAsync then returns null.
                    LockitLockingState? state = (await GetLockStateAsync(true))?.State;
                    if (state != before)
                    {
                        return state;
                    }
                }
            }
        }

        public override async Task<LockitLockingState?> OpenAsync()
        {
            // The check is skipped only when DeviceInfo.Platform is Unknown.
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread)
            {
                throw new System.Exception("Can not open lock. Bluetooth code must be run on main thread");
            }

            LockitLockingState? lockingState = (await GetLockStateAsync())?.State;
            if (lockingState == null)
            {
                Log.ForContext<LockItPolling>().Information("Can not open lock. Device is not reachable (get state).");
                return null;
            }
            else if (LockInfoHelper.GetLockingState(lockingState.Value) == LockingState.Open)
            {
                Log.ForContext<LockItPolling>().Information("No need to open lock. Lock is already open.");
                // Already open returns null, the same result as an unreachable lock.
                return null;
            }

            if (!(await OpenCloseLock(true)))
            {
                Log.ForContext<LockItPolling>().Information("Opening lock failed.");
                // When the command fails, the state read before it is returned, e.g. LOCKED.
                return lockingState.Value;
            }
            lockingState = await WaitForChangeAsync(lockingState.Value);

            switch (lockingState)
            {
                case null:
                    return null;
                case LockitLockingState.UNLOCKED:
                    return lockingState;
                case LockitLockingState.BOLD_IS_BLOCKED:
                    throw new CouldntOpenBoldIsBlockedException();
                case LockitLockingState.BOLD_WAS_BLOCKED:
                    throw new CouldntOpenBoldWasBlockedException();
                default:
                    // Reached for LOCKED, MOVING or COULDNT_CLOSE_BOLD_BLOCKED. Example: before
                    // MOVING, after LOCKED gives the exception with state Closed.
                    throw new CouldntOpenInconsistentStateExecption(LockInfoHelper.GetLockingState(lockingState.Value));
            }
        }

        public override async Task<LockitLockingState?> CloseAsync()
        {
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread)
            {
                throw new System.Exception("Can not close lock. Bluetooth code must be run on main thread");
            }

            // There is no null-conditional here, unlike OpenAsync.
            LockitLockingState? lockingState = (await GetLockStateAsync()).State;
            if (lockingState == null)
            {
                Log.ForContext<LockItPolling>().Error("Can not close lock. Device is not reachable (get state).");
                return null;
            }
            else if (LockInfoHelper.GetLockingState(lockingState.Value) == LockingState.Closed)
            {
                Log.ForContext<LockItPolling>().Error("No need to close lock. Lock is already closed.");
                // Already closed returns LOCKED, whereas OpenAsync returns null when the lock is
                // already open.
                return lockingState.Value;
            }

            if (!(await OpenCloseLock(false)))
            {
                Log.ForContext<LockItPolling>().Information("Closing lock failed.");
                // A failed close command returns null, whereas a failed open returns the prior
                // state.
                return null;
            }
            lockingState = await WaitForChangeAsync(lockingState.Value);

            switch (lockingState)
            {
                case null:
                    return null;
                case LockitLockingState.COULDNT_CLOSE_BOLD_BLOCKED:
                    throw new CouldntCloseBoldBlockedException();
                case LockitLockingState.MOVING:
                    throw new CouldntCloseMovingException();
                case LockitLockingState.LOCKED:
                    return lockingState;
                default:
                    // Reached for UNLOCKED, BOLD_IS_BLOCKED or BOLD_WAS_BLOCKED, carrying Open or
                    // Unknown respectively.
                    throw new CouldntCloseInconsistentStateExecption(LockInfoHelper.GetLockingState(lockingState.Value));
            }
        }
    }
}
