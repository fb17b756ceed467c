/*
 * Contract for one lock: identity, connection state, reconnect, open and close returning the
 * lock's own state or null, a state read with optional retry, battery, alarm and sound settings,
 * and disconnect. It is implemented by the Bluetooth locks, the in-reach simulation and NullLock.
 */
using System;
using System.Threading.Tasks;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Services.BluetoothLock
{
    /// <summary>
    /// One connected lock.
    /// </summary>
    public interface ILockService
    {
        string Name { get; }
        Guid Guid { get; }
        int Id { get; }
        DeviceState? GetDeviceState();
        Task ReconnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout);
        Task<LockitLockingState?> OpenAsync();
        Task<LockitLockingState?> CloseAsync();
        Task<LockInfoTdo> GetLockStateAsync(bool doWaitRetry = false);
        Task<double> GetBatteryPercentageAsync();
        Task<bool> GetIsAlarmOffAsync();
        Task SetIsAlarmOffAsync(bool isActivated);
        Task<bool> SetSoundAsync(SoundSettings settings);
        Task<bool> SetAlarmSettingsAsync(AlarmSettings settings);
        Task Disconnect();
    }
}
