using NORTENIX.Model.Bike.BluetoothLock;

namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// Closing ended in a state other than closed.
    /// </summary>
    public class CouldntCloseInconsistentStateExecption : StateAwareException
    {
        public CouldntCloseInconsistentStateExecption(LockingState state) : base(state, $"Lock can not be closed. Lock reports state {state}.") { }
    }
}
