using System;

namespace NORTENIX.Model.State
{
    public interface IStateInfo
    {
        InUseStateEnum Value { get; }

        /// <summary>
        /// Start of the reservation or booking; null while the bike is free.
        /// </summary>
        DateTime? From { get; }

        string MailAddress { get; }

        /// <summary>
        /// Code of the reservation or booking, e.g. of a classic lock.
        /// </summary>
        string Code { get; }
    }
}
