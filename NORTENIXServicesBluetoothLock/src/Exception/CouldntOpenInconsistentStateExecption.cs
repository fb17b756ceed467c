using NORTENIX.Model.Bike.BluetoothLock;

namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// Opening ended in a state other than open.
    /// </summary>
    public class CouldntOpenInconsistentStateExecption : StateAwareException
    {
        public CouldntOpenInconsistentStateExecption(LockingState state) : base(state, $"Lock can not be opened. Lock reports state {state}.") { }
    }
}
