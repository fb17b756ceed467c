using NORTENIX.Model.Bikes.Bike.CopriLock;

namespace NORTENIX.Services.CopriLock.Exception
{
    /// <summary>
    /// The bolt could not move, so the lock stays closed.
    /// </summary>
    public class CouldntOpenBoldIsBlockedException : StateAwareException
    {
        public CouldntOpenBoldIsBlockedException(string message) : base(LockingState.Closed, message) { }
    }
}
