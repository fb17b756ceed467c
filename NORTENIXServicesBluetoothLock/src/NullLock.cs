/*
 * Represents a lock that is not connected. Each call throws OutOfReachException at once, except
 * that GetDeviceState reports Disconnected, Disconnect completes doing nothing, and Name and Guid
 * are empty. The services' indexers return it for ids they do not hold, so callers get an
 * out-of-reach failure instead of a null reference.
 */
using System;
using System.Threading.Tasks;
using NORTENIX.Model.Connector;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Services.BluetoothLock
{
    /// <summary>
    /// A lock that is not connected: every call to it fails as out of reach.
    /// </summary>
    public class NullLock : ILockService
    {
        /// <summary>
        /// Keeps the id that was asked for, so callers can still tell which lock was out of reach.
        /// </summary>
        public NullLock(int id) => Id = id;

        public string Name => string.Empty;
        public Guid Guid => TextToLockItTypeHelper.INVALIDLOCKGUID;
        public int Id { get; }

        public DeviceState? GetDeviceState() => DeviceState.Disconnected;
        /// <summary>
        /// These members are not async, so the exception is raised at the call, before any task
        /// exists to await.
        /// </summary>
        public Task ReconnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout) => throw new OutOfReachException();
        public Task<LockitLockingState?> OpenAsync() => throw new OutOfReachException();
        public Task<LockitLockingState?> CloseAsync() => throw new OutOfReachException();
        public Task<LockInfoTdo> GetLockStateAsync(bool doWaitRetry = false) => throw new OutOfReachException();
        public Task<double> GetBatteryPercentageAsync() => throw new OutOfReachException();
        public Task<bool> GetIsAlarmOffAsync() => throw new OutOfReachException();
        public Task SetIsAlarmOffAsync(bool isActivated) => throw new OutOfReachException();
        public Task<bool> SetSoundAsync(SoundSettings settings) => throw new OutOfReachException();
        public Task<bool> SetAlarmSettingsAsync(AlarmSettings settings) => throw new OutOfReachException();
        /// <summary>
        /// Disconnect succeeds, so tearing down a lock that is already gone needs no special case.
        /// </summary>
        public Task Disconnect() => Task.CompletedTask;
    }
}
