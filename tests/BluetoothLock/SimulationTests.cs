/*
 * Checks the simulated lock services, which are built without any Bluetooth: LocksServiceInReach
 * connects and moves any lock, LocksServiceOutOfReach refuses every one, and
 * LocksServicesContainerMutable picks its active service by full type name and passes the time-out
 * on to it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.BLE;
using NORTENIX.Services.BluetoothLock.Crypto;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;
using Xunit;

namespace NORTENIX.Tests.BluetoothLock
{
    public class SimulationTests
    {
        [Fact]
        public async Task InReachEveryLockConnectsAndMoves()
        {
            var service = new LocksServiceInReach();

            // Lock 2005, which the scan services cannot find, connects here even with a zero
            // time-out.
            var found = await service.ConnectAsync(SimulatedLocks.Auth(2005), TimeSpan.Zero);

            Assert.Equal(LockitLockingState.LOCKED, found.State);
            Assert.Equal(LockitLockingState.UNLOCKED, await service[2005].OpenAsync());
            await service.DisconnectAsync(2005, found.Guid);
            // After DisconnectAsync the lock is out of reach again.
            await Assert.ThrowsAsync<OutOfReachException>(() => service[2005].CloseAsync());
        }

        [Fact]
        public async Task OutOfReachNoLockConnects()
        {
            var service = new LocksServiceOutOfReach();

            await Assert.ThrowsAsync<OutOfReachException>(() => service.ConnectAsync(SimulatedLocks.Auth(2001), TimeSpan.Zero));
            // The indexer still gives a lock for 2001 after the failed connect, and its calls
            // throw too.
            await Assert.ThrowsAsync<OutOfReachException>(() => service[2001].GetBatteryPercentageAsync());
        }

        [Fact]
        public void TheContainerActivatesByNameAndKeepsTheTimeOut()
        {
            var bluetooth = SimulatedLocks.NewBluetooth();
            var services = new HashSet<ILocksService>
            {
                new LockItByScanServicePolling(new Cipher(), bluetooth, () => Task.FromResult(false), () => false),
                new LocksServiceInReach(),
            };

            var container = new LocksServicesContainerMutable(typeof(LocksServiceInReach).FullName, services);
            container.SetTimeOut(TimeSpan.FromSeconds(3));

            Assert.IsType<LocksServiceInReach>(container.Active);
            // SetTimeOut sets the multi connect time-out and the single one per count: 3 s for 1,
            // and 3 s × 2 = 6 s for 2.
            Assert.Equal(TimeSpan.FromSeconds(3), container.Active.TimeOut.MultiConnect);
            Assert.Equal(TimeSpan.FromSeconds(3), container.Active.TimeOut.GetSingleConnect(1));
            Assert.Equal(TimeSpan.FromSeconds(6), container.Active.TimeOut.GetSingleConnect(2));
            // A name that matches no service leaves the polling scan service active.
            Assert.IsType<LockItByScanServicePolling>(new LocksServicesContainerMutable("unknown", services).Active);
        }
    }
}
