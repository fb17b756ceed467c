using System;

namespace NORTENIX.Services.BluetoothLock.Tdo
{
    /// <summary>
    /// What authenticating at a lock needs: the lock, the seed from the backend and the user key.
    /// </summary>
    public class LockInfoAuthTdo
    {
        private LockInfoAuthTdo(int id, Guid guid, byte[] seed, byte[] userKey)
        {
            Id = id;
            Guid = guid;
            K_seed = seed ?? new byte[0];
            K_u = userKey ?? new byte[0];
        }

        public int Id { get; }
        public Guid Guid { get; }
        public byte[] K_seed { get; }
        public byte[] K_u { get; }

        public class Builder
        {
            public int Id { get; set; }
            public Guid Guid { get; set; }
            public byte[] K_seed { get; set; }
            public byte[] K_u { get; set; }

            public LockInfoAuthTdo Build() => new LockInfoAuthTdo(Id, Guid, K_seed, K_u);
        }
    }
}
