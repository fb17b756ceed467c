namespace NORTENIX.Model.Bikes.Bike.CopriLock
{
    /// <summary>
    /// State of a lock that the backend opens and closes; Failed after a command that failed.
    /// </summary>
    public enum LockingState
    {
        Open,
        Closed,
        Unknown,
        Failed,
    }
}
