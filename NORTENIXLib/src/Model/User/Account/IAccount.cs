using System.Collections.Generic;

namespace NORTENIX.Model.User.Account
{
    /// <summary>
    /// The rider's account as the backend gave it at login.
    /// </summary>
    public interface IAccount
    {
        string Mail { get; }

        /// <summary>
        /// Empty if the rider is not logged in.
        /// </summary>
        string SessionCookie { get; }

        /// <summary>
        /// The groups of bikes and stations the rider may use.
        /// </summary>
        IEnumerable<string> Group { get; }

        Permissions DebugLevel { get; }
    }
}
