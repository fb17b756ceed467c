namespace NORTENIX.Model.Bikes.Bike.CopriLock
{
    /// <summary>
    /// A bike whose lock the backend opens and closes.
    /// </summary>
    public interface IBikeInfoMutable : BC.IBikeInfoMutable
    {
        ILockInfoMutable LockInfo { get; }
    }

    public interface ILockInfoMutable
    {
        LockingState State { get; set; }
    }
}
