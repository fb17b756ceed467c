using NORTENIX.Model.Bike.BluetoothLock;

namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// A failed lock command that knows the state the lock is in afterwards.
    /// </summary>
    public abstract class StateAwareException : System.Exception
    {
        protected StateAwareException(LockingState state, string message) : base(message) => State = state;

        public LockingState State { get; }
    }
}
