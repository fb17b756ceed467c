using System;

namespace NORTENIX.Model.State
{
    /// <summary>
    /// Immutable state of a bike: free, reserved (which expires after MaximumReservationTime) or
    /// booked.
    /// </summary>
    public class StateInfo : IStateInfo
    {
        public static readonly TimeSpan MaximumReservationTime = TimeSpan.FromMinutes(15);

        private readonly Func<DateTime> m_oDateTimeNowProvider;

        /// <summary>
        /// A free bike.
        /// </summary>
        public StateInfo()
        {
            StateInfoObject = new StateAvailableInfo();
        }

        /// <summary>
        /// A bike reserved since from.
        /// </summary>
        public StateInfo(Func<DateTime> dateTimeNowProvider, DateTime from, string mailAddress, string code)
        {
            m_oDateTimeNowProvider = dateTimeNowProvider ?? (() => DateTime.Now);
            StateInfoObject = new StateRequestedInfo(from, mailAddress, code);
        }

        /// <summary>
        /// A bike booked since from.
        /// </summary>
        public StateInfo(DateTime from, string mailAddress, string code)
        {
            StateInfoObject = new StateOccupiedInfo(from, mailAddress, code);
        }

        public BaseState StateInfoObject { get; }

        public InUseStateEnum Value => StateInfoObject is StateRequestedInfo
            ? InUseStateEnum.Reserved
            : StateInfoObject is StateOccupiedInfo ? InUseStateEnum.Booked : InUseStateEnum.Disposable;

        public DateTime? From => Value == InUseStateEnum.Disposable ? (DateTime?)null : StateInfoObject.From;

        public string MailAddress => StateInfoObject.MailAddress;

        public string Code => StateInfoObject.Code;

        /// <summary>
        /// Whether a reservation is still running, and for how long; false for a booked or free
        /// bike, which have no remaining time.
        /// </summary>
        public bool GetIsStillReserved(out TimeSpan? remainingTime)
        {
            remainingTime = null;
            if (Value != InUseStateEnum.Reserved)
            {
                return false;
            }
            TimeSpan remaining = StateInfoObject.From + MaximumReservationTime - m_oDateTimeNowProvider();
            if (remaining <= TimeSpan.Zero)
            {
                return false;
            }
            remainingTime = remaining;
            return true;
        }

        public override string ToString() => Value == InUseStateEnum.Disposable ? $"State={Value}." : $"State={Value}, since {From}, mail={MailAddress}, code={Code}.";
    }
}
