// Stand-in for Plugin.BLE: the phone's Bluetooth. Its only peripherals are the simulated locks
// of the scheme's seed data (stubs/data/bikes.json, or the folder named by NORTENIX_DATA).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        private static readonly Lazy<SimulatedBluetoothLE> current = new Lazy<SimulatedBluetoothLE>(
            () => new SimulatedBluetoothLE(SimulatedLock.Load(Path.Combine(DataFolder, "bikes.json"))));

        /// <summary>
        /// The first read of Current loads the seed file; with neither NORTENIX_DATA set nor a
        /// stubs/data/bikes.json above the program, it throws FileNotFoundException, which the real
        /// plugin does not.
        /// </summary>
        public static IBluetoothLE Current => current.Value;

        /// <summary>NORTENIX_DATA, else the stubs/data folder above the running program.</summary>
        private static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("NORTENIX_DATA");
                if (!string.IsNullOrEmpty(folder)) return folder;
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "stubs", "data");
                    if (File.Exists(Path.Combine(candidate, "bikes.json"))) return candidate;
                }
                throw new FileNotFoundException("No stubs/data/bikes.json found; set NORTENIX_DATA.");
            }
        }
    }

    /// <summary>The phone's Bluetooth: on, unless switched otherwise.</summary>
    public class SimulatedBluetoothLE : IBluetoothLE
    {
        public SimulatedBluetoothLE(IEnumerable<SimulatedLock> locks) => Adapter = new SimulatedAdapter(this, locks);

        public BluetoothState State { get; private set; } = BluetoothState.On;
        public IAdapter Adapter { get; }
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public void SetState(BluetoothState state)
        {
            var old = State;
            State = state;
            StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, state));
        }
    }

    public class SimulatedAdapter : IAdapter
    {
        private readonly SimulatedBluetoothLE bluetooth;
        private readonly List<SimulatedLock> locks;
        private List<IDevice> discovered = new List<IDevice>();

        public SimulatedAdapter(SimulatedBluetoothLE bluetooth, IEnumerable<SimulatedLock> locks)
        {
            this.bluetooth = bluetooth;
            this.locks = locks.ToList();
        }

        public IReadOnlyList<IDevice> DiscoveredDevices => discovered;

        private IEnumerable<SimulatedLock> InReach => bluetooth.State == BluetoothState.On ? locks.Where(x => x.InReach) : Enumerable.Empty<SimulatedLock>();

        /// <summary>
        /// Plugin.BLE scans until its scan timeout and raises discovery events. This version
        /// finishes at once and ignores the service ids and the duplicate flag. It replaces
        /// DiscoveredDevices with the in-reach locks that pass the filter, so the list is empty
        /// whenever Bluetooth is not On.
        /// </summary>
        public Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            discovered = InReach.Where(x => deviceFilter == null || deviceFilter(x)).Cast<IDevice>().ToList();
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            var simulated = device as SimulatedLock ?? throw new ArgumentException("Unknown device.", nameof(device));
            if (!InReach.Contains(simulated))
            {
                // Nothing answers: the attempt runs until it is cancelled.
                await Task.Delay(Timeout.Infinite, cancellationToken);
            }
            simulated.Connect();
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            var device = locks.FirstOrDefault(x => x.Id == deviceGuid);
            if (device == null) await Task.Delay(Timeout.Infinite, cancellationToken);
            await ConnectToDeviceAsync(device, connectParameters, cancellationToken);
            return device;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            (device as SimulatedLock)?.Disconnect();
            return Task.CompletedTask;
        }
    }
}
