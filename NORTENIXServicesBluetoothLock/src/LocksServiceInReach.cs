/*
 * Simulates a lock service in which connecting always succeeds. The first ConnectAsync for an id
 * creates a LockServiceSimulation that starts LOCKED, and later connects reuse it. DisconnectAsync
 * forgets the lock, so the next connect starts LOCKED again. For an id that is not connected, the
 * indexer gives a NullLock. Nothing here waits: every returned task is already complete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Services.BluetoothLock
{
    /// <summary>
    /// Simulation in which every lock is in reach: a lock connects at once, closed, and opens and
    /// closes as asked.
    /// </summary>
    public class LocksServiceInReach : ILocksService
    {
        /// <summary>
        /// Keyed by lock id; a later connect with another Guid keeps the entry and the Guid of the
        /// first connect.
        /// </summary>
        private readonly Dictionary<int, LockServiceSimulation> locks = new Dictionary<int, LockServiceSimulation>();

        public ITimeOutProvider TimeOut { get; set; }

        public ILockService this[int lockId] => locks.TryGetValue(lockId, out var lockIt) ? lockIt : new NullLock(lockId);

        public Task<LockInfoTdo> ConnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout)
        {
            if (!locks.ContainsKey(authInfo.Id))
            {
                locks.Add(authInfo.Id, new LockServiceSimulation(authInfo.Id, authInfo.Guid));
            }
            // Returns the current simulated state, e.g. UNLOCKED if the lock was opened and not
            // disconnected since.
            return locks[authInfo.Id].GetLockStateAsync();
        }

        public Task<LockingState> DisconnectAsync(int lockId, Guid guid)
        {
            // Removing an id that is not present does nothing.
            locks.Remove(lockId);
            return Task.FromResult(LockingState.Disconnected);
        }

        private class LockServiceSimulation : ILockService
        {
            /// <summary>
            /// Every new simulated lock starts locked.
            /// </summary>
            private LockitLockingState state = LockitLockingState.LOCKED;
            private bool isAlarmOff = true;

            public LockServiceSimulation(int id, Guid guid)
            {
                Id = id;
                Guid = guid;
            }

            public string Name => $"Simulation {Id}";
            public Guid Guid { get; }
            public int Id { get; }

            public DeviceState? GetDeviceState() => DeviceState.Connected;
            public Task ReconnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout) => Task.CompletedTask;
            /// <summary>
            /// Open and close always succeed, whatever the current state; opening an open lock
            /// returns UNLOCKED again.
            /// </summary>
            public Task<LockitLockingState?> OpenAsync() => Task.FromResult<LockitLockingState?>(state = LockitLockingState.UNLOCKED);
            public Task<LockitLockingState?> CloseAsync() => Task.FromResult<LockitLockingState?>(state = LockitLockingState.LOCKED);
            /// <summary>
            /// doWaitRetry is ignored; the state comes back at once.
            /// </summary>
            public Task<LockInfoTdo> GetLockStateAsync(bool doWaitRetry = false) => Task.FromResult(new LockInfoTdo.Builder { Id = Id, Guid = Guid, State = state }.Build());
            /// <summary>
            /// NaN stands for no known battery level.
            /// </summary>
            public Task<double> GetBatteryPercentageAsync() => Task.FromResult(double.NaN);
            public Task<bool> GetIsAlarmOffAsync() => Task.FromResult(isAlarmOff);
            /// <summary>
            /// The inverse is stored: SetIsAlarmOffAsync(true) makes GetIsAlarmOffAsync return
            /// false.
            /// </summary>
            public Task SetIsAlarmOffAsync(bool isActivated) => Task.FromResult(isAlarmOff = !isActivated);
            public Task<bool> SetSoundAsync(SoundSettings settings) => Task.FromResult(true);
            public Task<bool> SetAlarmSettingsAsync(AlarmSettings settings) => Task.FromResult(true);
            public Task Disconnect() => Task.CompletedTask;
        }
    }
}
