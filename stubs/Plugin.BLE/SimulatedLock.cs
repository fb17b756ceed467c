// Stand-in for Plugin.BLE: a Bluetooth bike lock as the lock library sees it over the air. The
// lock authenticates the phone with its user key (seed written, random challenge read encrypted,
// the challenge plus one written back encrypted), then takes encrypted open/close commands whose
// counter must rise, and reports its state, battery, alarm and sound settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public class SimulatedLock : IDevice
    {
        private static readonly Guid LockService = new Guid("0000f00d-1212-efde-1523-785fef13d123");
        private static readonly Guid BatteryService = new Guid("0000180F-0000-1000-8000-00805f9b34fb");
        private static readonly Guid Activate = new Guid("0000beee-1212-efde-1523-785fef13d123");
        private static readonly Guid Alarm = new Guid("0000BFFF-1212-efde-1523-785fef13d123");
        private static readonly Guid AlarmSettings = new Guid("0000BFFE-1212-efde-1523-785fef13d123");
        private static readonly Guid Sound = new Guid("0000BAAE-1212-efde-1523-785fef13d123");
        private static readonly Guid Auth = new Guid("0000baab-1212-efde-1523-785fef13d123");
        private static readonly Guid StateId = new Guid("0000baaa-1212-efde-1523-785fef13d123");
        private static readonly Guid Battery = new Guid("00002a19-0000-1000-8000-00805f9b34fb");

        /// <summary>The state bytes of the lock's state characteristic.</summary>
        public static readonly IReadOnlyDictionary<string, byte> StateCodes = new Dictionary<string, byte>
        {
            { "UNLOCKED", 0 }, { "LOCKED", 1 }, { "MOVING", 2 }, { "COULDNT_CLOSE_BOLD_BLOCKED", 3 }, { "BOLD_IS_BLOCKED", 4 }, { "BOLD_WAS_BLOCKED", 5 },
        };

        private readonly byte[] userKey;
        private readonly string fault;
        private readonly Dictionary<Guid, SimulatedService> services;
        private byte[] challenge;
        private bool challengeRead;
        private bool authenticated;
        private int counter;

        public SimulatedLock(int lockId, Guid guid, byte[] userKey, string state, byte battery, string fault, bool inReach)
        {
            Id = guid;
            Name = $"LOCKIT+{lockId}";
            this.userKey = userKey;
            this.fault = fault;
            InReach = inReach;
            services = new Dictionary<Guid, SimulatedService>
            {
                { LockService, new SimulatedService(LockService, this, Activate, Alarm, AlarmSettings, Sound, Auth, StateId) },
                { BatteryService, new SimulatedService(BatteryService, this, Battery) },
            };
            Characteristic(StateId).Set(new[] { StateCodes[state == "open" ? "UNLOCKED" : "LOCKED"] });
            Characteristic(Battery).Set(new[] { battery });
            Characteristic(Alarm).Set(new byte[] { 0 });
        }

        /// <summary>The Bluetooth locks of the seed data.</summary>
        public static IEnumerable<SimulatedLock> Load(string bikesFile)
        {
            using var document = JsonDocument.Parse(File.ReadAllText(bikesFile));
            return document.RootElement.EnumerateArray()
                .Where(x => x.GetProperty("lock").GetString() == "Bluetooth")
                .Select(x => new SimulatedLock(
                    x.GetProperty("lockId").GetInt32(),
                    x.GetProperty("guid").GetGuid(),
                    Convert.FromHexString(x.GetProperty("userKey").GetString()),
                    x.GetProperty("state").GetString(),
                    x.GetProperty("battery").GetByte(),
                    x.TryGetProperty("fault", out var fault) ? fault.GetString() : null,
                    !x.TryGetProperty("inReach", out var inReach) || inReach.GetBoolean()))
                .ToList();
        }

        public Guid Id { get; }
        public string Name { get; }
        public DeviceState State { get; private set; } = DeviceState.Disconnected;
        public bool InReach { get; }

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
            => Task.FromResult<IService>(services.TryGetValue(id, out var service) ? service : null);

        internal void Connect()
        {
            State = DeviceState.Connected;
            authenticated = false;
            challenge = null;
            counter = 0;
        }

        internal void Disconnect()
        {
            State = DeviceState.Disconnected;
            authenticated = false;
            challenge = null;
        }

        private SimulatedCharacteristic Characteristic(Guid id) => services.Values.Select(x => x.Find(id)).First(x => x != null);

        internal byte[] Read(SimulatedCharacteristic characteristic)
        {
            if (State != DeviceState.Connected) throw new CharacteristicReadException("Device is not connected.");
            if (characteristic.Id != Auth) return characteristic.Value;
            if (challenge == null) throw new CharacteristicReadException("No seed written.");
            challengeRead = true;
            return Aes(userKey).EncryptEcb(challenge, PaddingMode.None);
        }

        internal bool Write(SimulatedCharacteristic characteristic, byte[] data)
        {
            if (State != DeviceState.Connected || data == null) return false;
            if (characteristic.Id == Auth) return Authenticate(data);
            if (!authenticated) return false;
            if (characteristic.Id == Activate) return Command(data);
            if (data.Length != 1) return false;
            characteristic.Set(data);
            return true;
        }

        /// <summary>A seed starts a challenge; once it was read, the answer must be the challenge plus one.</summary>
        private bool Authenticate(byte[] data)
        {
            if (data.Length != 16) return false;
            if (challenge == null || !challengeRead)
            {
                challenge = RandomNumberGenerator.GetBytes(16);
                challengeRead = false;
                authenticated = false;
                return true;
            }
            authenticated = Aes(userKey).DecryptEcb(data, PaddingMode.None).SequenceEqual(Increment(challenge));
            challenge = null;
            return authenticated;
        }

        private bool Command(byte[] data)
        {
            if (data.Length != 16) return false;
            var command = Aes(userKey).DecryptEcb(data, PaddingMode.None);
            var commandCounter = command[0] | (command[1] << 8);
            if (commandCounter <= counter || (command[2] != 1 && command[2] != 2)) return false;
            counter = commandCounter;
            var open = command[2] == 1;
            var outcome = open
                ? (fault == "BOLD_IS_BLOCKED" || fault == "BOLD_WAS_BLOCKED" ? fault : "UNLOCKED")
                : (fault == "MOVING" || fault == "COULDNT_CLOSE_BOLD_BLOCKED" ? fault : "LOCKED");
            // The bolt takes a moment; the new state is then notified.
            _ = Task.Delay(50).ContinueWith(_ =>
            {
                Characteristic(StateId).Set(new[] { StateCodes[outcome] });
                if (open) Characteristic(Battery).Set(Characteristic(Battery).Value);
            });
            return true;
        }

        internal static byte[] Increment(byte[] value)
        {
            var result = (byte[])value.Clone();
            for (var i = result.Length - 1; i >= 0 && ++result[i] == 0; i--) { }
            return result;
        }

        private static Aes Aes(byte[] key)
        {
            var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = key;
            return aes;
        }
    }

    internal class SimulatedService : IService
    {
        private readonly Dictionary<Guid, SimulatedCharacteristic> characteristics;

        public SimulatedService(Guid id, SimulatedLock device, params Guid[] characteristicIds)
        {
            Id = id;
            characteristics = characteristicIds.ToDictionary(x => x, x => new SimulatedCharacteristic(x, device));
        }

        public Guid Id { get; }

        public SimulatedCharacteristic Find(Guid id) => characteristics.TryGetValue(id, out var characteristic) ? characteristic : null;

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id) => Task.FromResult<ICharacteristic>(Find(id));
    }

    internal class SimulatedCharacteristic : ICharacteristic
    {
        private readonly SimulatedLock device;
        private bool notifying;

        public SimulatedCharacteristic(Guid id, SimulatedLock device)
        {
            Id = id;
            this.device = device;
        }

        public Guid Id { get; }
        public byte[] Value { get; private set; } = new byte[0];
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>Sets the value and notifies it while updates run.</summary>
        internal void Set(byte[] value)
        {
            Value = value;
            if (notifying) ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }

        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(Value = device.Read(this));
        }

        public Task<bool> WriteAsync(byte[] data) => Task.FromResult(device.Write(this, data));

        /// <summary>
        /// Here any characteristic starts notifying, while Plugin.BLE throws for one whose
        /// properties do not allow updates.
        /// </summary>
        public Task StartUpdatesAsync()
        {
            notifying = true;
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync()
        {
            notifying = false;
            return Task.CompletedTask;
        }
    }
}
