using System;
using System.Threading.Tasks;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Services.BluetoothLock
{
    /// <summary>
    /// Finds, connects and authenticates locks, and hands out the connected ones by lock id.
    /// </summary>
    public interface ILocksService
    {
        /// <summary>
        /// Connects to the lock and returns its state; throws OutOfReachException when the lock
        /// can not be found.
        /// </summary>
        Task<LockInfoTdo> ConnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout);

        Task<LockingState> DisconnectAsync(int lockId, Guid guid);

        /// <summary>
        /// The connected lock of that id, or one that is out of reach.
        /// </summary>
        ILockService this[int lockId] { get; }

        ITimeOutProvider TimeOut { get; set; }
    }
}
