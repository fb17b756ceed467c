using System.Collections.Generic;
using NORTENIX.Model.User.Account;

namespace NORTENIX.Model.User
{
    /// <summary>
    /// The rider using the app, logged in or not.
    /// </summary>
    public interface IUser
    {
        bool IsLoggedIn { get; }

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

        /// <summary>
        /// Identifies the phone to the backend.
        /// </summary>
        string DeviceId { get; }

        /// <summary>
        /// Narrows the groups shown to the rider's groups while logged in.
        /// </summary>
        /// <param name="filter">The groups to narrow; null stands for all groups.</param>
        /// <returns>The groups shown; null for all groups.</returns>
        IEnumerable<string> DoFilter(IEnumerable<string> filter);
    }
}
