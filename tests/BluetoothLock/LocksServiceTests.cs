/*
 * Drives the Bluetooth lock services against simulated locks loaded from the shared bike data.
 * Each test builds a fresh simulated Bluetooth, wraps it in a scan service through Scan, connects
 * with SimulatedLocks.Auth and then reaches the lock through the service's indexer by lock id.
 * Every Auth call draws a new random seed, so reusing one auth object replays its seed. The
 * theories repeat their steps on the event-based and the polling service.
 */
using System;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.BLE;
using NORTENIX.Services.BluetoothLock.Crypto;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;
using Xunit;

namespace NORTENIX.Tests.BluetoothLock
{
    public class LocksServiceTests
    {
        /// <summary>
        /// Time-out for each scan connect; the out-of-reach guid test passes 300 ms instead.
        /// </summary>
        private static readonly TimeSpan TimeOut = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Builds the polling or the event-based scan service, each with a new Cipher;
        /// permissionMissing is what the permission check returns and locationOff what the location
        /// check returns, so the defaults let both checks pass.
        /// </summary>
        private static ILocksService Scan(IBluetoothLE bluetooth, bool polling = false, bool permissionMissing = false, bool locationOff = false)
            => polling
                ? new LockItByScanServicePolling(new Cipher(), bluetooth, () => Task.FromResult(permissionMissing), () => locationOff)
                : new LockItByScanServiceEventBased(new Cipher(), bluetooth, () => Task.FromResult(permissionMissing), () => locationOff);

        [Fact]
        public async Task ConnectAuthenticatesAndReportsTheLock()
        {
            var auth = SimulatedLocks.Auth(2001);
            var service = Scan(SimulatedLocks.NewBluetooth());

            var found = await service.ConnectAsync(auth, TimeOut);

            Assert.Equal(LockitLockingState.LOCKED, found.State);
            Assert.Equal(auth.Guid, found.Guid);
            Assert.Equal(DeviceState.Connected, service[2001].GetDeviceState());
        }

        [Fact]
        public async Task AReusedSeedAndAWrongKeyAreRefused()
        {
            // One Bluetooth and one auth object serve every step, so the second connect offers the
            // seed of the first.
            var bluetooth = SimulatedLocks.NewBluetooth();
            var service = Scan(bluetooth);
            var auth = SimulatedLocks.Auth(2001);
            await service.ConnectAsync(auth, TimeOut);
            var lockIt = service[2001];
            await service.DisconnectAsync(2001, auth.Guid);

            // A replayed seed fails both a fresh connect and ReconnectAsync on the lock object
            // kept from before.
            await Assert.ThrowsAsync<AuthKeyException>(() => service.ConnectAsync(auth, TimeOut));
            await Assert.ThrowsAsync<AuthKeyException>(() => lockIt.ReconnectAsync(auth, TimeOut));
            // A new Auth call draws a new seed, so this reconnect is accepted.
            await lockIt.ReconnectAsync(SimulatedLocks.Auth(2001), TimeOut);
            Assert.Equal(80, await lockIt.GetBatteryPercentageAsync());
            await lockIt.Disconnect();

            // A given user key replaces the one from the data; ThrowsAsync matches the exact type,
            // so the refusal must be a plain Exception naming the access key, and the lock stays
            // disconnected.
            var wrongKey = SimulatedLocks.Auth(2001, new byte[16]);
            var refused = await Assert.ThrowsAsync<Exception>(() => service.ConnectAsync(wrongKey, TimeOut));
            Assert.Contains("access key", refused.Message);
            Assert.Equal(DeviceState.Disconnected, service[2001].GetDeviceState());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task OpenAndCloseMoveTheBolt(bool polling)
        {
            var service = Scan(SimulatedLocks.NewBluetooth(), polling);
            await service.ConnectAsync(SimulatedLocks.Auth(2001), TimeOut);
            var lockIt = service[2001];

            Assert.Equal(LockitLockingState.UNLOCKED, await lockIt.OpenAsync());
            // Opening an already open lock answers null instead of a state.
            Assert.Null(await lockIt.OpenAsync());
            Assert.Equal(LockitLockingState.LOCKED, await lockIt.CloseAsync());
            Assert.Equal(LockitLockingState.LOCKED, (await lockIt.GetLockStateAsync()).State);
            Assert.Equal(80, await lockIt.GetBatteryPercentageAsync());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ABlockedOrMovingBoltFailsTheCommand(bool polling)
        {
            var service = Scan(SimulatedLocks.NewBluetooth(), polling);
            await service.ConnectAsync(SimulatedLocks.Auth(2002), TimeOut);
            await service.ConnectAsync(SimulatedLocks.Auth(2003), TimeOut);
            await service.ConnectAsync(SimulatedLocks.Auth(2004), TimeOut);

            // Three locks stay connected on one service: 2002 fails on open, 2003 opens but its
            // close meets a blocked bolt, 2004 opens but its close finds the bolt moving.
            await Assert.ThrowsAsync<CouldntOpenBoldIsBlockedException>(() => service[2002].OpenAsync());
            await service[2003].OpenAsync();
            await Assert.ThrowsAsync<CouldntCloseBoldBlockedException>(() => service[2003].CloseAsync());
            await service[2004].OpenAsync();
            await Assert.ThrowsAsync<CouldntCloseMovingException>(() => service[2004].CloseAsync());
        }

        [Fact]
        public async Task AlarmAndSoundSettingsAreWritten()
        {
            var service = Scan(SimulatedLocks.NewBluetooth());
            await service.ConnectAsync(SimulatedLocks.Auth(2001), TimeOut);
            var lockIt = service[2001];

            // Expects the alarm-off flag to read true after connect and false after
            // SetIsAlarmOffAsync(true).
            Assert.True(await lockIt.GetIsAlarmOffAsync());
            await lockIt.SetIsAlarmOffAsync(true);
            Assert.False(await lockIt.GetIsAlarmOffAsync());
            Assert.True(await lockIt.SetSoundAsync(SoundSettings.AllOff));
            Assert.True(await lockIt.SetAlarmSettingsAsync(AlarmSettings.On));
        }

        [Fact]
        public async Task ADisconnectedLockIsOutOfReach()
        {
            var service = Scan(SimulatedLocks.NewBluetooth());
            var auth = SimulatedLocks.Auth(2001);
            await service.ConnectAsync(auth, TimeOut);

            // DisconnectAsync returns Disconnected; the indexer still gives the lock afterwards,
            // but its commands throw OutOfReachException.
            Assert.Equal(LockingState.Disconnected, await service.DisconnectAsync(2001, auth.Guid));

            Assert.Equal(DeviceState.Disconnected, service[2001].GetDeviceState());
            await Assert.ThrowsAsync<OutOfReachException>(() => service[2001].OpenAsync());
        }

        [Fact]
        public async Task WhatTheSearchNeedsIsCheckedFirst()
        {
            // Each failing check alone gives its own exception from ConnectAsync; the three
            // services share one Bluetooth, so the Off state set next holds for the last one.
            var bluetooth = SimulatedLocks.NewBluetooth();
            await Assert.ThrowsAsync<ConnectLocationPermissionMissingException>(() => Scan(bluetooth, permissionMissing: true).ConnectAsync(SimulatedLocks.Auth(2001), TimeOut));
            await Assert.ThrowsAsync<ConnectLocationOffException>(() => Scan(bluetooth, locationOff: true).ConnectAsync(SimulatedLocks.Auth(2001), TimeOut));

            bluetooth.SetState(BluetoothState.Off);
            await Assert.ThrowsAsync<ConnectBluetoothNotOnException>(() => Scan(bluetooth).ConnectAsync(SimulatedLocks.Auth(2001), TimeOut));
        }

        [Fact]
        public async Task ALockOutOfReachIsNotFound()
        {
            await Assert.ThrowsAsync<OutOfReachException>(() => Scan(SimulatedLocks.NewBluetooth()).ConnectAsync(SimulatedLocks.Auth(2005), TimeOut));
            // Neither service finds lock 2005; the guid service is built from a Cipher alone, with
            // no Bluetooth.
            await Assert.ThrowsAsync<OutOfReachException>(() => new LockItByGuidService(new Cipher()).ConnectAsync(SimulatedLocks.Auth(2005), TimeSpan.FromMilliseconds(300)));
        }

        [Fact]
        public async Task TheGuidServiceConnectsWithoutAScan()
        {
            var found = await new LockItByGuidService(new Cipher()).ConnectAsync(SimulatedLocks.Auth(2001), TimeOut);

            Assert.Equal(2001, found.Id);
            Assert.Equal(LockitLockingState.LOCKED, found.State);
        }

        [Fact]
        public async Task TheBluetoothStateIsAwaitedWhileUnknown()
        {
            var bluetooth = SimulatedLocks.NewBluetooth();
            bluetooth.SetState(BluetoothState.Unknown);

            // While the state is Unknown the returned task stays pending; setting Off completes
            // it, and later calls return Off too.
            var state = bluetooth.GetBluetoothState();
            Assert.False(state.IsCompleted);
            bluetooth.SetState(BluetoothState.Off);

            Assert.Equal(BluetoothState.Off, await state);
            Assert.Equal(BluetoothState.Off, await bluetooth.GetBluetoothState());
        }
    }
}
