/*
 * Wraps one Bluetooth LE lock and talks to it through the plugin's device and adapter. The
 * constructor reads the device's Guid and name and registers the Guid in a process-wide table of
 * used seeds. ReconnectAsync first clears every cached service and characteristic. It then
 * connects with a timeout and hands off to the static Authenticate, which runs a seed challenge on
 * an instance made by a factory; the caller copies that instance's user key. Later calls check the
 * connection state, look up their characteristic lazily through a cached service, and read or
 * write with a 3 s timeout. Most public calls throw unless they run on the main thread, a check
 * that is skipped when the platform is Unknown.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Polly;
using Polly.Retry;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Services.BluetoothLock.Crypto;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;
using Xamarin.Essentials;

namespace NORTENIX.Services.BluetoothLock.BLE
{
    /// <summary>
    /// Subclasses implement ReconnectAsync, OpenAsync and CloseAsync. They can build these on the
    /// protected ReconnectAsync overload that takes a factory and on OpenCloseLock, which relies on
    /// the key set by authentication.
    /// </summary>
    public abstract class LockItBase : ILockService
    {
        /// <summary>
        /// A seed must be exactly this many bytes. The same length sizes the plaintext open/close
        /// command buffer.
        /// </summary>
        private const int SEEDLENGTH = 16;
        /// <summary>
        /// This 30 s value is in milliseconds and is offered to subclasses.
        /// </summary>
        protected const int OPEN_CLOSE_TIMEOUT_MS = 30000;
        /// <summary>
        /// Bounds each service lookup in GetLockControlService and GetBatteryService.
        /// </summary>
        private const int GETSERVICE_TIMEOUT_MS = 3000;
        /// <summary>
        /// Bounds each characteristic read: the auth reply, the lock state, the battery level and
        /// the alarm flag.
        /// </summary>
        private const int READ_TIMEOUT_MS = 3000;
        /// <summary>
        /// Static and shared by every instance. It maps a device Guid to the seeds already offered
        /// to that device, each stored as a comma-joined decimal string. Nothing in this class
        /// removes entries, so a seed stays spent for the life of the process.
        /// </summary>
        private static readonly Dictionary<Guid, List<string>> InvalidatedSeed = new Dictionary<Guid, List<string>>();
        /// <summary>
        /// Retries a failing read only when it throws CharacteristicReadException. It waits 100 ms
        /// and retries twice, so there are at most three attempts. Any other exception passes
        /// straight through. It is used only by GetLockStateAsync when doWaitRetry is true.
        /// </summary>
        private readonly AsyncRetryPolicy<byte[]> _retryPollicy;

        public abstract Task ReconnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout);
        public abstract Task<LockitLockingState?> OpenAsync();
        public abstract Task<LockitLockingState?> CloseAsync();

        public string Name { get; private set; } = string.Empty;
        /// <summary>
        /// Holds INVALIDLOCKGUID until the constructor copies Device.Id into it.
        /// </summary>
        public Guid Guid { get; private set; } = TextToLockItTypeHelper.INVALIDLOCKGUID;
        /// <summary>
        /// The user key K_u, stored on an instance only after it completes the handshake. Until
        /// then it is an empty array. OpenCloseLock encrypts commands with it.
        /// </summary>
        private byte[] CopriKey { get; set; } = new byte[0];

        /// <summary>
        /// Order matters here: the Guid must be read before the seed table is keyed by it, and the
        /// name before Id is derived. Null arguments throw ArgumentException. A failure while
        /// reading the Guid or the name is wrapped and rethrown from the constructor.
        /// </summary>
        protected LockItBase(IDevice device, IAdapter adapter, ICipher cipher)
        {
            Device = device ?? throw new ArgumentException(nameof(device));
            Cipher = cipher ?? throw new ArgumentException(nameof(cipher));
            Adapter = adapter ?? throw new ArgumentException(nameof(adapter));
            _retryPollicy = Policy<byte[]>.Handle<CharacteristicReadException>().WaitAndRetryAsync(2, index => TimeSpan.FromMilliseconds(100));
            GetGuid();
            GetName();

            // A second instance for the same device keeps the seeds recorded by earlier instances.
            // Without this guard, Add would throw on the duplicate key.
            if (InvalidatedSeed.ContainsKey(Guid)) return;
            InvalidatedSeed.Add(Guid, new List<string>());
        }
        /// <summary>
        /// Pre-incremented before each open/close command, so the first command after a reconnect
        /// carries 1. It is rolled back if encryption or the write throws. A write that merely
        /// returns false keeps the increment.
        /// </summary>
        protected int ActivateLockWriteCounter { get; private set; } = 0;
        protected ICipher Cipher { get; }
        protected IAdapter Adapter { get; }
        protected IDevice Device { get; }

        // following parameters of services must be saved because it can be used later
        private IService LockControl { get; set; }
        private IService BatteryControl { get; set; }
        /// <summary>
        /// Each characteristic is fetched once and then reused, until ReconnectAsync clears it.
        /// </summary>
        private ICharacteristic ActivateLockCharacteristic { get; set; }
        private ICharacteristic AlarmCharacteristic { get; set; }
        private ICharacteristic AlarmSettingsCharacteristic { get; set; }
        private ICharacteristic AuthCharacteristic { get; set; }
        private ICharacteristic StateCharacteristic { get; set; }
        private ICharacteristic SoundCharacteristic { get; set; }
        private ICharacteristic BatteryCharacteristic { get; set; }

        /// <summary>
        /// Returns the cached service if there is one. Otherwise it looks the service up with a 3 s
        /// cancellation. Any failure, timeout cancellation included, is logged and rethrown as a
        /// plain Exception that wraps the original and appends its message. If the lookup yields
        /// null, null is cached, so the next call tries again.
        /// </summary>
        private async Task<IService> GetLockControlService()
        {
            if (LockControl != null) return LockControl;
            LockControl = null;
            Log.ForContext<LockItBase>().Debug("Request to get lock control service.");
            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                // When the token fires after 3000 ms, the lookup ends in a cancellation exception,
                // which the catch below wraps.
                cts.CancelAfter(GETSERVICE_TIMEOUT_MS);
                try
                {
                    LockControl = await Device.GetServiceAsync(LockConstants.LOCKCONTROLSERVICE, cts.Token);
                }
                catch (System.Exception e)
                {
                    Log.ForContext<LockItBase>().Error("Getting lock control service failed. {Exception}", e);
                    throw new System.Exception("Can not get lock control service. " + e.Message, e);
                }
            }
            Log.ForContext<LockItBase>().Debug("Getting lock control service succeeded.");
            return LockControl;
        }
        /// <summary>
        /// Same caching and timeout as the lock control service. ReconnectAsync clears it, as it
        /// clears the lock control service.
        /// </summary>
        private async Task<IService> GetBatteryService()
        {
            if (BatteryControl != null) return BatteryControl;
            BatteryControl = null;
            Log.ForContext<LockItBase>().Debug("Request to get battery control service.");
            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                cts.CancelAfter(GETSERVICE_TIMEOUT_MS);
                try
                {
                    BatteryControl = await Device.GetServiceAsync(LockConstants.BATTERYSERVICE, cts.Token);
                }
                catch (System.Exception e)
                {
                    Log.ForContext<LockItBase>().Error("Getting battery service failed. {Exception}", e);
                    throw new System.Exception("Can not get battery service. " + e.Message, e);
                }
            }
            Log.ForContext<LockItBase>().Debug("Getting battery service succeeded.");
            return BatteryControl;
        }

        /// <summary>
        /// The type test passes only for a non-null value, so it works like the null checks in the
        /// sibling getters. The characteristic is looked up under the lock control service.
        /// </summary>
        private async Task<ICharacteristic> GetActivateLockCharacteristicAsync()
        {
            if (ActivateLockCharacteristic is ICharacteristic) return ActivateLockCharacteristic;
            ActivateLockCharacteristic = null;
            Log.ForContext<LockItBase>().Debug("Request to get activate lock characteristic.");
            try
            {
                // If the service comes back null, the ?. yields a null task. Awaiting a null task
                // throws NullReferenceException, which is wrapped below like any other lookup
                // failure.
                ActivateLockCharacteristic = await (await GetLockControlService())
                    ?.GetCharacteristicAsync(LockConstants.ACTIVATECONTROL);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Getting activate lock charcteristic failed. {Exception}", e);
                throw new System.Exception("Can not get activate characteristic. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug("Activate lock characteristic retrieved successfully.");
            return ActivateLockCharacteristic;
        }

        /// <summary>
        /// Used by both GetIsAlarmOffAsync and SetIsAlarmOffAsync. It follows the same
        /// cache-then-lookup steps as the other lock control characteristics.
        /// </summary>
        private async Task<ICharacteristic> GetAlarmCharacteristicAsync()
        {
            if (AlarmCharacteristic != null) return AlarmCharacteristic;
            AlarmCharacteristic = null;
            Log.ForContext<LockItBase>().Debug("Request to get alarm characteristic.");
            try
            {
                AlarmCharacteristic = await (await GetLockControlService())?.GetCharacteristicAsync(LockConstants.ALARMCONTROL);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Getting alarm-charcteristic failed. {Exception}", e);
                throw new System.Exception("Can not get alarm characteristic. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug("Get alarm characteristic retrieved successfully.");
            return AlarmCharacteristic;
        }

        /// <summary>
        /// Serves SetAlarmSettingsAsync, which returns false rather than throwing when this yields
        /// null.
        /// </summary>
        private async Task<ICharacteristic> GetAlarmSettingsCharacteristicAsync()
        {
            if (AlarmSettingsCharacteristic != null) return AlarmSettingsCharacteristic;
            AlarmSettingsCharacteristic = null;
            Log.ForContext<LockItBase>().Debug("Request to get alarm settings characteristic.");
            try
            {
                AlarmSettingsCharacteristic = await (await GetLockControlService())?.GetCharacteristicAsync(LockConstants.ALARMSETTINGSCONTROL);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Getting alarm settings charcteristic failed. {Exception}", e);
                throw new System.Exception("Can not get alarm settings characteristic. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug("Get alarm settings characteristic retrieved successfully.");
            return AlarmSettingsCharacteristic;
        }

        /// <summary>
        /// Used only by AuthenticateAsync. It is called on the factory-made instance, so that
        /// instance's cache fills, not the caller's.
        /// </summary>
        private async Task<ICharacteristic> GetAuthCharacteristicAsync()
        {
            if (AuthCharacteristic != null) return AuthCharacteristic;
            AuthCharacteristic = null;
            Log.ForContext<LockItBase>().Debug("Request to get auth characteristic.");
            try
            {
                AuthCharacteristic = await (await GetLockControlService())?.GetCharacteristicAsync(LockConstants.AUTHCONTROL);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Getting auth-charcteristic failed. {Exception}", e);
                throw new System.Exception($"Can not get auth characteristic. {e.Message}", e);
            }
            Log.ForContext<LockItBase>().Debug("Get auth characteristic retrieved successfully.");
            return AuthCharacteristic;
        }

        /// <summary>
        /// Protected, so subclasses can read the same cached state characteristic that
        /// GetLockStateAsync uses.
        /// </summary>
        protected async Task<ICharacteristic> GetStateCharacteristicAsync()
        {
            if (StateCharacteristic != null) return StateCharacteristic;
            StateCharacteristic = null;
            Log.ForContext<LockItBase>().Debug("Request to get lock state characteristic.");
            try
            {
                StateCharacteristic = await (await GetLockControlService())?.GetCharacteristicAsync(LockConstants.STATECONTROL);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Getting state charcteristic failed. {Exception}", e);
                throw new System.Exception($"Can not get state characteristic. {e.Message}", e);
            }
            Log.ForContext<LockItBase>().Debug("Get state characteristic retrieved successfully.");
            return StateCharacteristic;
        }

        /// <summary>
        /// Serves SetSoundAsync. Lookup failures are wrapped as exceptions, while a null result
        /// lets SetSoundAsync return false.
        /// </summary>
        private async Task<ICharacteristic> GetSoundCharacteristicAsync()
        {
            if (SoundCharacteristic != null) return SoundCharacteristic;
            SoundCharacteristic = null;
            Log.ForContext<LockItBase>().Debug("Request to get sound characteristic.");
            try
            {
                SoundCharacteristic = await (await GetLockControlService())
                    ?.GetCharacteristicAsync(LockConstants.SOUNDCONTROL);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Getting sound charcteristic failed. {Exception}", e);
                throw new System.Exception("Can not get sound characteristic. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug("Get sound characteristic retrieved successfully.");
            return SoundCharacteristic;
        }

        /// <summary>
        /// Unlike the others, this one resolves through the battery service, so it depends on
        /// GetBatteryService and not on the lock control service.
        /// </summary>
        protected async Task<ICharacteristic> GetBatteryCharacteristicAsync()
        {
            if (BatteryCharacteristic != null) return BatteryCharacteristic;
            BatteryCharacteristic = null;
            Log.ForContext<LockItBase>().Debug("Request to get battery characteristic.");
            try
            {
                BatteryCharacteristic = await (await GetBatteryService())?.GetCharacteristicAsync(LockConstants.BATTERYCONTROL);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Getting battery charcteristic failed. {Exception}", e);
                throw new System.Exception("Can not get battery characteristic. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug("Get battery characteristic retrieved successfully.");
            return BatteryCharacteristic;
        }

        /// <summary>
        /// Runs only while Name is empty. A null device name becomes an empty string. Id is derived
        /// from the name only after the name was read without error.
        /// </summary>
        private void GetName()
        {
            if (!string.IsNullOrEmpty(Name)) return;

            Log.ForContext<LockItBase>().Debug("Query name of lock.");
            try
            {
                Name = Device.Name ?? string.Empty;
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Retrieving bluetooth name failed . {Exception}", e);
                throw new System.Exception("Can not get name of lock. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug($"Lock name is {Name}.");
            Id = TextToLockItTypeHelper.GetBluetoothLockId(Name);
        }
        /// <summary>
        /// Stays 0 until GetName derives it from the Bluetooth name.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Copies the platform device Id. Unlike GetName it has no early return, but the
        /// constructor calls it only once.
        /// </summary>
        private void GetGuid()
        {
            Log.ForContext<LockItBase>().Debug("Query name of lock.");
            try
            {
                Guid = Device.Id;
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Retrieving bluetooth guid failed. {Exception}", e);
                throw new System.Exception("Can not get guid of lock. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug($"Lock GUID is {Guid}.");
        }
        /// <summary>
        /// Throws off the main thread unless the platform is Unknown. It maps the plugin state, and
        /// an unmappable value surfaces wrapped as a plain Exception. It never returns null,
        /// despite the nullable return type.
        /// </summary>
        public DeviceState? GetDeviceState()
        {
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread)
            {
                throw new System.Exception("Can not get device state. Bluetooth code must be run on main thread");
            }

            Log.ForContext<LockItBase>().Debug("Request to get connection state.");
            DeviceState state;
            try
            {
                state = GetDeviceState(Device.State);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Retrieving bluetooth state failed. {Exception}", e);
                throw new System.Exception("Can not get bluetooth state. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug($"Connection state is {state}.");
            return state;
        }
        /// <summary>
        /// Steps in order: thread check, auth info validation, refusal if already connected,
        /// clearing of cached references and the counter, connecting with a timeout, then
        /// authentication. Authenticate runs on a fresh instance from the factory, and this
        /// instance only takes that instance's key. Each step throws on failure, so an invalid key
        /// is rejected before any connection attempt.
        /// </summary>
        protected async Task ReconnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout, Func<LockItBase> factory)
        {
            // check parameters
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread) throw new System.Exception("Can not reconnect to lock. Bluetooth code must be run on main thread");
            if (authInfo == null)
            {
                Log.ForContext<LockItBase>().Error("Can not authenticate. No auth info available.");
                throw new AuthKeyException("Can not authenticate. No auth info available.");
            }

            // For example, a 15-byte seed or an empty user key throws AuthKeyException here,
            // before the adapter is touched.
            if (authInfo.K_seed.Length != SEEDLENGTH || authInfo.K_u.Length == 0)
                throw new AuthKeyException(
                    $"Can not authenticate. Invalid seed-/ k-user-lenght {authInfo.K_seed.Length}/ {authInfo.K_u.Length} detected.");

            // The check uses the raw plugin state, so Connecting or Limited still go on to a
            // connect attempt.
            if (Device.State == Plugin.BLE.Abstractions.DeviceState.Connected)
                throw new AlreadyConnectedException();

            //Destroy maybe saved references
            LockControl = null;
            BatteryControl = null;
            ActivateLockCharacteristic = null;
            AlarmCharacteristic = null;
            AlarmSettingsCharacteristic = null;
            AuthCharacteristic = null;
            StateCharacteristic = null;
            SoundCharacteristic = null;
            BatteryCharacteristic = null;

            // Reset together with the caches, so the counter restarts at 1 for each new
            // connection.
            ActivateLockWriteCounter = 0;
            using CancellationTokenSource cts = new CancellationTokenSource(connectTimeout);

            //Connect with a cancellation token.
            Log.ForContext<LockItBase>().Debug($"Request connect to device {Device.Name}. Connect state is {Device.State}.");
            try
            {
                // Passes false for auto-connect and true to force the BLE transport. The token
                // cancels after connectTimeout.
                await Adapter.ConnectToDeviceAsync(Device, new Plugin.BLE.Abstractions.ConnectParameters(false, true), cts.Token);
            }
            catch (System.Exception e)
            {
                // A timeout from the token shows up as TaskCanceledException. For example, a 5 s
                // timeout reports "5000 [ms]". This branch is rethrown without the error log
                // written for other failures.
                if (e is TaskCanceledException)
                {
                    throw new System.Exception(
                        $"Can not reconnect.\r\nTimeout of {connectTimeout.TotalMilliseconds} [ms] elapsed.",
                        e);
                }
                Log.ForContext<LockItBase>().Error("Can not reconnect. {Exception}", e);
                throw new System.Exception("Can not Reconnect. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug("Connecting to device succeeded. Starting auth sequence...");
            //Connected, now try to authenticate.
            LockItBase lockIt = await Authenticate(Device, authInfo, Adapter, Cipher, factory);
            // Authentication stored the key on the factory's instance, so copying it here lets
            // this instance encrypt open/close commands.
            CopriKey = lockIt.CopriKey;
        }

        /// <summary>
        /// Can be called without ReconnectAsync, so it repeats the thread and auth info checks.
        /// Only Connected proceeds. Disconnected throws BluetoothDisconnectedException, Connecting
        /// and Disconnecting throw a plain Exception, and an unmappable state is wrapped. After a
        /// failure inside the seed check or handshake it disconnects the device and rethrows. On
        /// success it returns the factory's instance holding K_u as its key.
        /// </summary>
        protected static async Task<LockItBase> Authenticate(IDevice device, LockInfoAuthTdo authInfo, IAdapter adapter, ICipher cipher, Func<LockItBase> factory)
        {
            // check parameters
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread) throw new System.Exception("Can not authenticate. Bluetooth code must be run on main thread");
            if (device == null) throw new ArgumentException(nameof(device));
            if (cipher == null) throw new ArgumentException(nameof(cipher));
            if (adapter == null) throw new ArgumentException(nameof(adapter));

            DeviceState state;
            Log.ForContext<LockItBase>().Debug("Retrieving connection state is in context of auth.");
            try
            {
                state = GetDeviceState(device.State);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Can not authenticate. Retrieving bluetooth state failed. {Exception}", e);
                throw new System.Exception($"Can not authenticate. Getting bluetooth state failed. {e.Message}", e);
            }
            // The default label sits before Connected. In C# the order of case labels does not
            // change which one matches.
            switch (state)
            {
                case DeviceState.Disconnected:
                    throw new BluetoothDisconnectedException();
                default:
                    Log.ForContext<LockItBase>()
                        .Error($"Can not authenticate. Unexpected lock state {state} detected.");
                    throw new System.Exception(
                        $"Can not authenticate. Unexpected bluetooth state {state} detected.");
                case DeviceState.Connected:
                    if (authInfo == null)
                    {
                        Log.ForContext<LockItBase>().Error("Can not authenticate. No auth info available.");
                        throw new AuthKeyException("Can not authenticate. No auth info available.");
                    }

                    if (authInfo.K_seed.Length != SEEDLENGTH || authInfo.K_u.Length == 0)
                        throw new AuthKeyException(
                            $"Can not authenticate. Invalid seed-/ k-user-lenght {authInfo.K_seed.Length}/ {authInfo.K_u.Length} detected.");
                    Log.ForContext<LockItBase>().Debug($"Connection state is {state} in context of auth.");
                    // The new instance's constructor has already registered its Guid in the seed
                    // table. The dictionary lookup below depends on that entry.
                    LockItBase lockIt = factory.Invoke();
                    try
                    {
                        // The seed is compared as its comma-joined decimal bytes. For example, bytes
                        // 1, 2, 3 become "1,2,3". It assumes the factory instance's Guid already has
                        // an entry, which the constructor creates. A used seed disconnects like a
                        // failed authentication.
                        if (InvalidatedSeed[lockIt.Guid].Contains(string.Join(",", authInfo.K_seed)))
                            throw new AuthKeyException("Can not authenticate. Seed " +
                                                                  string.Join(",", authInfo.K_seed) + " was already used.");
                        //Store seed's as used
                        InvalidatedSeed[lockIt.Guid].Add(string.Join(",", authInfo.K_seed));
                        // The seed was recorded before this call, so it stays spent even when the
                        // handshake fails. A retry needs a new seed.
                        await AuthenticateAsync(lockIt, authInfo, lockIt.Cipher);
                    }
                    catch (System.Exception e)
                    {
                        Log.ForContext<LockItBase>().Error("Authentication failed. {Exception}", e);
                        try
                        {
                            // A failure here is only logged, so the caller receives the
                            // authentication error and not the disconnect error.
                            await lockIt.Adapter.DisconnectDeviceAsync(lockIt.Device);
                        }
                        catch (System.Exception e2)
                        {
                            Log.ForContext<LockItBase>().Error("Authentication failed. Disconnect throw an exception. {Exception}", e2);
                        }
                        Log.ForContext<LockItBase>().Error($"Auth failed for device name={lockIt.Name}, GUID={lockIt.Guid}.");
                        // Rethrowing keeps the original type and stack. For example, a reused seed
                        // reaches the caller as AuthKeyException.
                        throw;
                    }
                    // Set only after the handshake succeeds. A failed instance keeps its empty
                    // key.
                    lockIt.CopriKey = authInfo.K_u;
                    Log.ForContext<LockItBase>().Debug($"Auth succeeded for device name={lockIt.Name}, GUID={lockIt.Guid}, state={lockIt.GetDeviceState()}.");
                    return lockIt;
            }
        }

        /// <summary>
        /// Challenge-response over the auth characteristic. It writes the 16-byte seed, reads the
        /// lock's encrypted reply within 3 s, lets AuthCryptoHelper turn the reply and the user key
        /// into an encrypted access key, then writes that key back. A write that throws or returns
        /// false aborts with an exception. Byte arrays are masked in every log line.
        /// </summary>
        private static async Task AuthenticateAsync(LockItBase lockIt, LockInfoAuthTdo lockInfo, ICipher cipher)
        {
            Log.ForContext<LockItBase>().Debug($"Request to autenticate for {lockIt.Name}.");

            //get auth characteristic
            ICharacteristic authCharacteristic = await lockIt.GetAuthCharacteristicAsync();
            if (authCharacteristic == null)
            {
                Log.ForContext<LockItBase>().Debug("Getting auth-charcteristic failed.");
                throw new CoundntGetCharacteristicException("Authentication failed. Auth characteristic must not be null.");
            }
            // write seed random on lock
            bool writtenOk;
            try
            {
                // The plugin reports success as a bool. False is treated as a failure just below,
                // separately from exceptions.
                writtenOk = await authCharacteristic.WriteAsync(lockInfo.K_seed);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>()
                    .Error("Writing copri seed failed.{AuthCharacteristic}{CommandWritten}{Exception}", ToSerilogString(authCharacteristic),
                           ToSerilogString(lockInfo.K_seed), e);
                throw new System.Exception("Can not authenticate. Writing copri seed failed. " + e.Message, e);
            }
            if (!writtenOk)
            {
                Log.ForContext<LockItBase>()
                    .Debug("Writing copri seed failed.{AuthCharacteristic}{CommandWritten}", ToSerilogString(authCharacteristic),
                           ToSerilogString(lockInfo.K_seed));
                throw new System.Exception("Can not authenticate. Writing copri seed did not succeed.");
            }
            Log.ForContext<LockItBase>()
                .Debug("Copri seed written successfully.{AuthCharacteristic}{CommandWritten}.", ToSerilogString(authCharacteristic),
                       ToSerilogString(lockInfo.K_seed));

            //read encrypted value, lock returns
            byte[] readValue;
            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                cts.CancelAfter(READ_TIMEOUT_MS);
                try
                {
                    // The read follows the seed write on the same characteristic, so the value
                    // read is the lock's answer to that seed.
                    readValue = await authCharacteristic.ReadAsync(cts.Token);
                }
                catch (System.Exception e)
                {
                    Log.ForContext<LockItBase>()
                        .Error("Retrieveing encrypted random value from lock (seed)(ReadAsync-call) failed.{ReadCharacteristic}{Exception}",
                               ToSerilogString(authCharacteristic), e);
                    throw new System.Exception("Can not authenticate. Reading encrypted seed failed. " + e.Message, e);
                }
            }
            Log.ForContext<LockItBase>()
                .Debug("Retrieveing encrypted random value from lock (seed)(ReadAsync-call) succeeded.{ReadCharacteristic}{Reading}",
                       ToSerilogString(authCharacteristic), "***");

            // decrypt value returned by lock
            AuthCryptoHelper crypto = new AuthCryptoHelper(readValue, lockInfo.K_u, cipher);
            //write decrypted value back to the lock
            byte[] accessKeyEncrypted;
            try
            {
                // The inner exception is wrapped, so the caller sees a single message prefix with
                // the cause attached.
                accessKeyEncrypted = crypto.GetAccessKeyEncrypted();
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Error getting encrypted access key. {Exception}", e);
                throw new System.Exception("Can not authenticate. Getting access key failed. " + e.Message, e);
            }

            try
            {
                // Reuses the same characteristic and the same writtenOk variable as the seed
                // write.
                writtenOk = await authCharacteristic.WriteAsync(accessKeyEncrypted);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Writing encrypted access key failed.{Key}{Seed}{AuthCharacteristic}{CommandWritten}{Exception}",
                                                   ToSerilogString(crypto.KeyCopri), ToSerilogString(lockInfo.K_seed),
                                                   ToSerilogString(authCharacteristic),
                                                   ToSerilogString(accessKeyEncrypted), e);
                throw new System.Exception("Can not authenticate. Writing access key failed. " + e.Message, e);
            }
            if (!writtenOk)
            {
                Log.ForContext<LockItBase>().Debug("Writing encrypted access key failed.{Key}{Seed}{AuthCharacteristic}{CommandWritten}",
                                                   ToSerilogString(crypto.KeyCopri), ToSerilogString(lockInfo.K_seed),
                                                   ToSerilogString(authCharacteristic),
                                                   "***");
                throw new System.Exception("Can not authenticate. Writing access key did not succeed.");
            }
            Log.ForContext<LockItBase>().Debug("Encrypted access key written successfully.{Key}{Seed}{AuthCharacteristic}{CommandWritten}",
                                               ToSerilogString(crypto.KeyCopri), ToSerilogString(lockInfo.K_seed),
                                               ToSerilogString(authCharacteristic),
                                               "***");
        }

        /// <summary>
        /// Only Connected leads to a read. Disconnected throws BluetoothDisconnectedException,
        /// other states throw a plain Exception. The first byte of the state characteristic is cast
        /// to LockitLockingState, and any further bytes are ignored. With doWaitRetry, the read
        /// runs under the retry policy. For example, two CharacteristicReadExceptions followed by a
        /// good read return the third attempt's data after two 100 ms waits.
        /// </summary>
        public async Task<LockInfoTdo> GetLockStateAsync(bool doWaitRetry = false)
        {
            // check parameters
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread) throw new System.Exception("Can not get lock state. Bluetooth code must be run on main thread");

            Log.ForContext<LockItBase>().Debug("Request to get connection state in context of getting locking state.");
            DeviceState state;
            try
            {
                state = GetDeviceState(Device.State);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Can not get lock state. Retrieving bluetooth state failed. {Exception}", e);
                throw new System.Exception($"Can not get lock state. Getting bluetooth state failed. {e.Message}", e);
            }

            switch (state)
            {
                case DeviceState.Connected:
                    Log.ForContext<LockItBase>().Debug($"Connection state is {state}.");
                    ICharacteristic stateCharacteristic = await GetStateCharacteristicAsync();
                    if (stateCharacteristic == null)
                    {
                        Log.ForContext<LockItBase>()
                            .Error("Can not get lock state. State characteristic is not available.");
                        throw new CoundntGetCharacteristicException(
                            "Can not get lock state. State characteristic must not be null.");
                    }
                    byte[] data;
                    // Each call creates its own token, so every retry attempt gets a full 3 s
                    // instead of sharing one deadline.
                    async Task<byte[]> ReadStateAsync()
                    {
                        using (CancellationTokenSource cts = new CancellationTokenSource())
                        {
                            cts.CancelAfter(READ_TIMEOUT_MS);
                            try
                            {
                                return await stateCharacteristic.ReadAsync(cts.Token);
                            }
                            catch (System.Exception e)
                            {
                                Log.ForContext<LockItBase>().Error(
                                    "Retrieving lock state (ReadAsync-call) failed inside delegate.{StateCharacteristic}{Exception}",
                                    ToSerilogString(stateCharacteristic), e);
                                // Rethrowing unchanged lets the retry policy match
                                // CharacteristicReadException by type. Wrapping it here would stop
                                // every retry.
                                throw;
                            }
                        }
                    }
                    try
                    {
                        data = doWaitRetry ? await _retryPollicy.ExecuteAsync(async () => await ReadStateAsync()) : await ReadStateAsync();
                    }
                    catch (System.Exception e)
                    {
                        Log.ForContext<LockItBase>().Error("Retrieving lock state (ReadAsync-call) failed.{StateCharacteristic}{Exception}",
                                                           ToSerilogString(stateCharacteristic), e);
                        throw new System.Exception($"Can not get lock state. Reading data failed. {e.Message}", e);
                    }

                    // Without this guard, data[0] below would throw on an empty read.
                    if (data == null || data.Length == 0)
                    {
                        Log.ForContext<LockItBase>().Debug(
                            "Retrieving lock state (ReadAsync-call) failed. Data read is null or empty.{StateCharacteristic}",
                            ToSerilogString(stateCharacteristic));
                        throw new System.Exception("Can not get lock state. No data read");
                    }
                    // The cast does not check the value. A byte outside the enum's defined values
                    // still yields a LockitLockingState with that number.
                    LockInfoTdo infoTdo = new LockInfoTdo.Builder { Id = Id, Guid = Guid, State = (LockitLockingState)data[0] }.Build();
                    Log.ForContext<LockItBase>().Debug("Retrieving lock state (ReadAsync-call) succeeded.{@LockInfoTdo}{StateCharacteristic}{Reading}",
                                                       infoTdo,
                                                       ToSerilogString(stateCharacteristic), data);
                    return infoTdo;
                case DeviceState.Disconnected:
                    throw new BluetoothDisconnectedException();
                default:
                    Log.ForContext<LockItBase>().Error($"Getting lock state failed. Unexpected lock state {state} detected.");
                    throw new System.Exception($"Can not get lock state. Unexpected bluetooth state {state} detected.");
            }
        }

        /// <summary>
        /// Same connection gating as GetLockStateAsync, but with a single read and no retry. It
        /// returns the first byte of the battery level characteristic widened to double, so a
        /// reading of 85 returns 85.0. Null or empty data throws.
        /// </summary>
        public async Task<double> GetBatteryPercentageAsync()
        {
            // check parameters
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread) throw new System.Exception("Can not get battery percentage. Bluetooth code must be run on main thread");

            Log.ForContext<LockItBase>().Debug("Request to get battery percentage in context of getting locking state.");
            DeviceState state;
            try
            {
                state = GetDeviceState(Device.State);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>()
                    .Error("Can not get battery percentage. Retrieving bluetooth state failed. {Exception}", e);
                throw new System.Exception($"Can not get battery percentage. Getting bluetooth state failed. {e.Message}", e);
            }

            switch (state)
            {
                case DeviceState.Connected:
                    Log.ForContext<LockItBase>().Debug($"Connection state is {state}.");
                    ICharacteristic batteryCharacteristic = await GetBatteryCharacteristicAsync();
                    if (batteryCharacteristic == null)
                    {
                        Log.ForContext<LockItBase>()
                            .Error("Can not get battery percentage. State characteristic is not available.");
                        throw new CoundntGetCharacteristicException(
                            "Can not get battery percentage. State characteristic must not be null.");
                    }
                    byte[] data;
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        cts.CancelAfter(READ_TIMEOUT_MS);
                        try
                        {
                            data = await batteryCharacteristic.ReadAsync(cts.Token);
                        }
                        catch (System.Exception e)
                        {
                            Log.ForContext<LockItBase>()
                                .Error("Retrieving charging level (ReadAsync-call) failed. {BatteryCharacteristic}{Exception}",
                                       ToSerilogString(batteryCharacteristic), e);
                            throw new System.Exception($"Can not get battery percentage. Reading data failed. {e.Message}", e);
                        }
                    }
                    if (data == null || data.Length == 0)
                    {
                        Log.ForContext<LockItBase>().Debug(
                            "Retrieving charging level (ReadAsync-call) failed. Data read is null or empty.{BatteryCharacteristic}",
                            ToSerilogString(batteryCharacteristic));
                        throw new System.Exception("Can not get battery percentage. No data read.");
                    }
                    Log.ForContext<LockItBase>().Debug(
                        "Retrieving charging level (ReadAsync-call) succeeded.{Level}{BatteryCharacteristic}{Reading}",
                        data[0],
                        ToSerilogString(batteryCharacteristic), data);
                    return data[0];
                case DeviceState.Disconnected:
                    throw new BluetoothDisconnectedException();
                default:
                    Log.ForContext<LockItBase>()
                        .Error($"Getting battery percentage failed. Unexpected battery percentage {state} detected.");
                    throw new System.Exception(
                        $"Can not get battery percentage. Unexpected bluetooth state {state} detected.");
            }
        }

        /// <summary>
        /// Has no main thread check of its own. Disconnected throws. Any other non-Connected state,
        /// or a missing characteristic, returns false. When connected it builds a 16-byte
        /// plaintext: bytes 0 and 1 hold the counter, low byte first; byte 2 holds 1 for open or 2
        /// for close; the rest stay zero. It encrypts this with the stored key and writes it. The
        /// write's bool result is returned. For example, the third open after a reconnect starts 3,
        /// 0, 1.
        /// </summary>
        protected async Task<bool> OpenCloseLock(bool open)
        {
            DeviceState state;
            Log.ForContext<LockItBase>().Debug("Request to get connection state in context of opening/ closing lock.");
            try
            {
                state = GetDeviceState(Device.State);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Retrieving bluetooth state failed when opening/ closing lock failed. {Exception}", e);
                throw new System.Exception("Can not Open/ Close lock. Getting bluetooth failed. " + e.Message, e);
            }

            switch (state)
            {
                case DeviceState.Disconnected:
                    throw new BluetoothDisconnectedException();
                default:
                    Log.ForContext<LockItBase>().Debug($"Can not open/ close lock. Unexpected connection state detected {state}.");
                    return false;
                case DeviceState.Connected:
                    Log.ForContext<LockItBase>().Debug($"Connection state before opening/ closing lock is {state}.");
                    ICharacteristic activateLockCharacteristic = await GetActivateLockCharacteristicAsync();
                    if (activateLockCharacteristic == null)
                    {
                        Log.ForContext<LockItBase>().Debug("Getting lock control service failed.");
                        return false;
                    }
                    byte[] buffer = new byte[SEEDLENGTH];
                    buffer[2] = open ? (byte)1 : (byte)2;
                    // The counter is incremented before use, so it never goes out as 0. A counter
                    // of 300 fills bytes 0 and 1 with 44 and 1.
                    byte[] command = bitShift(buffer, ++ActivateLockWriteCounter);
                    byte[] stateEnctryped;
                    try
                    {
                        // Uses the key copied in by authentication. On an instance that never
                        // authenticated, the key is the initial empty array.
                        stateEnctryped = Cipher.Encrypt(CopriKey, command);
                    }
                    catch (System.Exception e)
                    {
                        // The rollback lets the next command reuse this counter value, since this
                        // one never reached the lock.
                        ActivateLockWriteCounter--;
                        Log.ForContext<LockItBase>().Error("Encypting command to open/ close lock failed. {Exception}", e);
                        throw new System.Exception("Can not open/ close lock. Encrypting command to lock/ unlock failed. " + e.Message, e);
                    }

                    bool writtenOk;
                    try
                    {
                        writtenOk = await activateLockCharacteristic.WriteAsync(stateEnctryped);
                    }
                    catch (System.Exception e)
                    {
                        ActivateLockWriteCounter--;
                        Log.ForContext<LockItBase>().Error(open ? "Writing data to open lock failed.{ActivateLockCharacteristic}{CommandWritten}{Exception}" : "Writing data to close lock failed.{ActivateLockCharacteristic}{CommandWritten}{Exception}", ToSerilogString(activateLockCharacteristic), ToSerilogString(stateEnctryped), e);
                        throw new System.Exception($"Can not {(open ? "open" : "close")} lock. Writing command to lock/ unlock failed. " + e.Message, e);
                    }
                    Log.ForContext<LockItBase>().Debug(open ? "Command to open lock written successfully.{ActivateLockCharacteristic}{CommandWritten}" : "Command to close lock written successfully.{ActivateLockCharacteristic}{CommandWritten}", ToSerilogString(activateLockCharacteristic), ToSerilogString(stateEnctryped));
                    return writtenOk;
            }
        }
        /// <summary>
        /// Does not check the connection state; it goes straight to the characteristic. It reads
        /// the alarm characteristic with a 3 s timeout and reports the alarm as off when the first
        /// byte is 0. A read error or null/empty data throws.
        /// </summary>
        public async Task<bool> GetIsAlarmOffAsync()
        {
            // check parameters
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread) throw new System.Exception("Can not turn alarm off. Bluetooth code must be run on main thread");

            ICharacteristic alarmCharacteristic = await GetAlarmCharacteristicAsync();
            if (alarmCharacteristic == null)
            {
                Log.ForContext<LockItBase>().Debug("Getting alarm characteristic failed.");
                throw new System.Exception("Can not get alarm whether alarm is on or off. Getting alarm characteristic returned null.");
            }

            byte[] data;
            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                cts.CancelAfter(READ_TIMEOUT_MS);
                try
                {
                    data = await alarmCharacteristic.ReadAsync(cts.Token);
                }
                catch (System.Exception e)
                {
                    Log.ForContext<LockItBase>().Error("Retrieving alarm settings (ReadAsync-call) failed.{AlarmCharacteristic}{Exception}", ToSerilogString(alarmCharacteristic), e);
                    throw new System.Exception($"Can not get whether alarm is off or on {e.Message}.");
                }
            }
            if (data == null || data.Length < 1)
            {
                Log.ForContext<LockItBase>().Error("Retrieving alarm settings (ReadAsync-call) failed.{AlarmCharacteristic}{Reading}", ToSerilogString(alarmCharacteristic));
                throw new System.Exception("Can not get whether alarm is off or on. Reading failed.");
            }
            // For example, a first byte of 0 returns true, and 1 or any other nonzero value
            // returns false.
            bool isAlarmOff = data[0] == 0;
            Log.ForContext<LockItBase>().Debug("Retrieving alarm settings (ReadAsync-call) succeeded.{IsArlarmOff}{AlarmCharacteristic}{Reading}",
                                               isAlarmOff, ToSerilogString(alarmCharacteristic),
                                               data);
            return isAlarmOff;
        }

        /// <summary>
        /// Writes one byte: 1 when isActivated is true, 0 otherwise. So passing false stores 0,
        /// which GetIsAlarmOffAsync then reports as true. A write that throws or returns false
        /// raises an exception rather than returning.
        /// </summary>
        public async Task SetIsAlarmOffAsync(bool isActivated)
        {
            // check parameters
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread) throw new System.Exception("Can not turn alarm off. Bluetooth code must be run on main thread");

            ICharacteristic alarmCharacteristic = await GetAlarmCharacteristicAsync();
            if (alarmCharacteristic == null)
            {
                Log.ForContext<LockItBase>().Debug("Getting alarm characteristic failed.");
                throw new System.Exception($"Can not set alarm {isActivated}. Getting alarm characteristic returned null.");
            }

            byte[] command = new[] { (isActivated ? (byte)0x01 : (byte)0x00) };
            bool writtenOk;
            try
            {
                writtenOk = await alarmCharacteristic.WriteAsync(command);
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Writing alarm settings failed.{AlarmCharacteristic}{CommandWritten}{Exception}",
                                                   ToSerilogString(alarmCharacteristic), command[0], e);
                throw new System.Exception("Can not set alarm settings. " + e.Message, e);
            }
            if (!writtenOk)
            {
                Log.ForContext<LockItBase>().Error("Writing alarm settings failed.{AlarmCharacteristic}{CommandWritten}",
                                                   ToSerilogString(alarmCharacteristic), command[0]);
                throw new System.Exception("Can not set alarm settings. Writing  settings did not succeed.");
            }
            Log.ForContext<LockItBase>().Debug("Alarm settings written successfully.{AlarmCharacteristic}{CommandWritten}.",
                                               ToSerilogString(alarmCharacteristic), command[0]);
        }

        /// <summary>
        /// Sends the enum value as a single byte; the cast keeps only the low 8 bits. A missing
        /// characteristic or a write that returns false yields false. Only a write exception is
        /// turned into a thrown Exception.
        /// </summary>
        public async Task<bool> SetSoundAsync(SoundSettings settings)
        {
            // check parameters
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread) throw new System.Exception("Can not set sound settings. Bluetooth code must be run on main thread");

            ICharacteristic soundCharacteristic = await GetSoundCharacteristicAsync();
            if (soundCharacteristic == null)
            {
                Log.ForContext<LockItBase>().Debug("Getting sound characteristic failed.");
                return false;
            }
            byte command = (byte)settings;
            bool writtenOk;
            try
            {
                writtenOk = await soundCharacteristic.WriteAsync(new[] { command });
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Writing sound settings failed.{SoundCharacteristic}{CommandWritten}{Exception}", ToSerilogString(soundCharacteristic), command, e);
                throw new System.Exception("Can not set sound settings. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug(writtenOk ? "Sound settings written successfully.{SoundCharacteristic}{CommandWritten}" : "Writing sound settings failed.{SoundCharacteristic}{CommandWritten}", ToSerilogString(soundCharacteristic), command);
            return writtenOk;
        }

        /// <summary>
        /// Same single-byte write pattern as SetSoundAsync, but on the alarm settings
        /// characteristic under the lock control service.
        /// </summary>
        public async Task<bool> SetAlarmSettingsAsync(AlarmSettings settings)
        {
            // check parameters
            if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread) throw new System.Exception("Can not set alarm settings. Bluetooth code must be run on main thread");

            ICharacteristic alarmSettingsCharacteristic = await GetAlarmSettingsCharacteristicAsync();
            if (alarmSettingsCharacteristic == null)
            {
                Log.ForContext<LockItBase>().Debug("Getting alarm settings characteristic failed.");
                return false;
            }
            byte command = (byte)settings;
            bool writtenOk;
            try
            {
                writtenOk = await alarmSettingsCharacteristic.WriteAsync(new[] { command });
            }
            catch (System.Exception e)
            {
                Log.ForContext<LockItBase>().Error("Writing alarm settings failed.{SoundCharacteristic}{CommandWritten}{Exception}", ToSerilogString(alarmSettingsCharacteristic), command, e);
                throw new System.Exception("Can not set alarm settings. " + e.Message, e);
            }
            Log.ForContext<LockItBase>().Debug(writtenOk ? "Alarm settings written successfully.{SoundCharacteristic}{CommandWritten}" : "Writing alarm settings failed.{SoundCharacteristic}{CommandWritten}", ToSerilogString(alarmSettingsCharacteristic), command);
            return writtenOk;
        }

        /// <summary>
        /// Changes the array it is given in place and returns that same array. Byte 0 gets the
        /// counter's low 8 bits and byte 1 the next 8. Higher bits are dropped by the byte cast, so
        /// a counter of 65536 writes 0 and 0.
        /// </summary>
        private static byte[] bitShift(byte[] data, int counter)
        {
            int lowByteMask = 255; // lower byte not shifted
            data[0] = (byte)(counter & lowByteMask);
            data[1] = (byte)(counter >> 8);
            return data;
        }
        /// <summary>
        /// Limited maps to Disconnecting. Any unlisted plugin state throws ArgumentException, which
        /// each caller wraps in its own message.
        /// </summary>
        private static DeviceState GetDeviceState(Plugin.BLE.Abstractions.DeviceState state)
        {
            switch (state)
            {
                case Plugin.BLE.Abstractions.DeviceState.Disconnected:
                    return DeviceState.Disconnected;
                case Plugin.BLE.Abstractions.DeviceState.Connecting:
                    return DeviceState.Connecting;
                case Plugin.BLE.Abstractions.DeviceState.Connected:
                    return DeviceState.Connected;
                case Plugin.BLE.Abstractions.DeviceState.Limited:
                    return DeviceState.Disconnecting;
                default:
                    throw new ArgumentException($"Can not convert state {state}");
            }
        }
        /// <summary>
        /// Has no thread or state check. Exceptions from the adapter reach the caller unwrapped.
        /// </summary>
        public async Task Disconnect()
        {
            await Adapter.DisconnectDeviceAsync(Device);
        }
        /// <summary>
        /// Logs only the characteristic's Id, not its value.
        /// </summary>
        private static string ToSerilogString(ICharacteristic charcteristic)
        {
            return charcteristic.Id.ToString();
        }
        /// <summary>
        /// Returns the same mask for every array, so seeds, keys and commands never appear in log
        /// output through this helper.
        /// </summary>
        private static string ToSerilogString(byte[] byteArray)
        {
            return "***";
        }
    }
}
