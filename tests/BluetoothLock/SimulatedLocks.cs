using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Plugin.BLE;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Tests.BluetoothLock
{
    /// <summary>
    /// The scheme's seed data: a fresh Bluetooth with its simulated locks, and the auth data the
    /// backend hands out for a lock.
    /// </summary>
    public static class SimulatedLocks
    {
        public static readonly string DataFolder = FindDataFolder();

        private static string FindDataFolder()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "data", "bikes.json"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "data");
        }

        public static SimulatedBluetoothLE NewBluetooth() => new SimulatedBluetoothLE(SimulatedLock.Load(Path.Combine(DataFolder, "bikes.json")));

        /// <summary>Auth data of the lock with a fresh seed; the user key of the data unless one is given.</summary>
        public static LockInfoAuthTdo Auth(int lockId, byte[] userKey = null)
        {
            using var document = JsonDocument.Parse(File.ReadAllText(Path.Combine(DataFolder, "bikes.json")));
            var bike = document.RootElement.EnumerateArray().First(x => x.TryGetProperty("lockId", out var id) && id.GetInt32() == lockId);
            return new LockInfoAuthTdo.Builder
            {
                Id = lockId,
                Guid = bike.GetProperty("guid").GetGuid(),
                K_seed = RandomNumberGenerator.GetBytes(16),
                K_u = userKey ?? Convert.FromHexString(bike.GetProperty("userKey").GetString()),
            }.Build();
        }
    }
}
