using System;

namespace NORTENIX.Model.User.Account
{
    /// <summary>
    /// Settings the backend unlocks for a rider, e.g. for developers.
    /// </summary>
    [Flags]
    public enum Permissions
    {
        None = 0,
        PickCopriServer = 1,
        ManagePolling = 2,
        ManageCopriCacheExpiration = 4
    }
}
