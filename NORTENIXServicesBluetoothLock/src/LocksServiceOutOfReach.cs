/*
 * Simulates a service in which no lock is ever reachable: connect always throws
 * OutOfReachException, the indexer always gives a NullLock, and disconnect always reports
 * Disconnected.
 */
using System;
using System.Threading.Tasks;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Services.BluetoothLock
{
    /// <summary>
    /// Simulation in which no lock is ever in reach.
    /// </summary>
    public class LocksServiceOutOfReach : ILocksService
    {
        public ITimeOutProvider TimeOut { get; set; }

        public ILockService this[int lockId] => new NullLock(lockId);

        /// <summary>
        /// The method is not async, so the exception is thrown by the call itself rather than
        /// stored in a returned task.
        /// </summary>
        public Task<LockInfoTdo> ConnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout) => throw new OutOfReachException();

        public Task<LockingState> DisconnectAsync(int lockId, Guid guid) => Task.FromResult(LockingState.Disconnected);
    }
}
