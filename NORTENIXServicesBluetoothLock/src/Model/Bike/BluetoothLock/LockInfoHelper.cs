using NORTENIX.Services.BluetoothLock.Tdo;

namespace NORTENIX.Model.Bike.BluetoothLock
{
    public static class LockInfoHelper
    {
        /// <summary>
        /// Maps the lock's own state to the app's: only unlocked and locked are known states.
        /// </summary>
        public static LockingState GetLockingState(this LockitLockingState state)
        {
            switch (state)
            {
                case LockitLockingState.UNLOCKED:
                    return LockingState.Open;
                case LockitLockingState.LOCKED:
                    return LockingState.Closed;
                default:
                    return LockingState.Unknown;
            }
        }
    }
}
