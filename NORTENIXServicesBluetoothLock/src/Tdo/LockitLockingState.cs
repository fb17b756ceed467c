namespace NORTENIX.Services.BluetoothLock.Tdo
{
    /// <summary>
    /// The state byte of the lock's state characteristic.
    /// </summary>
    public enum LockitLockingState
    {
        UNLOCKED = 0,
        LOCKED = 1,
        MOVING = 2,
        COULDNT_CLOSE_BOLD_BLOCKED = 3,
        BOLD_IS_BLOCKED = 4,
        BOLD_WAS_BLOCKED = 5,
    }
}
