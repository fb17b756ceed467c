using NORTENIX.Model.Bikes.Bike.CopriLock;

namespace NORTENIX.Services.CopriLock.Exception
{
    /// <summary>
    /// The bolt was blocked while opening.
    /// </summary>
    public class CouldntOpenBoldWasBlockedException : StateAwareException
    {
        public CouldntOpenBoldWasBlockedException(string message) : base(LockingState.Unknown, message) { }
    }
}
