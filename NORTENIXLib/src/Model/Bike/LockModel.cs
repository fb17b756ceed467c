namespace NORTENIX.Model.Bike
{
    /// <summary>
    /// The kind of lock a bike carries.
    /// </summary>
    public enum LockModel
    {
        /// <summary>Bluetooth lock that the phone opens and closes.</summary>
        ILockIt,
        /// <summary>Lock that the backend opens and closes.</summary>
        CopriLock,
        /// <summary>Classic lock with a code.</summary>
        BC,
    }
}
