/*
 * Extends the view-side bike with a backend lock whose state starts as the source bike's lock
 * state and is replaced by the open and close commands.
 */
using System;
using NORTENIX.Model.Bike.CopriLock;

namespace NORTENIX.Model.Bikes.Bike.CopriLock
{
    public class BikeInfoMutable : BC.BikeInfoMutable, IBikeInfoMutable
    {
        public BikeInfoMutable(BikeInfo bike, Func<DateTime> dateTimeProvider = null) : base(bike, dateTimeProvider)
        {
            LockInfo = new LockInfoMutable { State = bike.LockInfo.State };
        }

        public ILockInfoMutable LockInfo { get; }

        public override string ToString() => $"{base.ToString()}, lock {LockInfo.State}";
    }

    public class LockInfoMutable : ILockInfoMutable
    {
        public LockingState State { get; set; }
    }
}
