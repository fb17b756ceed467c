using System;

namespace NORTENIX.Services.BluetoothLock.Tdo
{
    /// <summary>
    /// A lock and the state it reported; State is null while no state is known.
    /// </summary>
    public class LockInfoTdo
    {
        private LockInfoTdo(int id, Guid guid, LockitLockingState? state)
        {
            Id = id;
            Guid = guid;
            State = state;
        }

        public int Id { get; }
        public Guid Guid { get; }
        public LockitLockingState? State { get; }

        public class Builder
        {
            public int Id { get; set; }
            public Guid Guid { get; set; }
            public LockitLockingState? State { get; set; }

            public LockInfoTdo Build() => new LockInfoTdo(Id, Guid, State);
        }
    }
}
