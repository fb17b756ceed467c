/*
 * Holds an account's values, replacing a null mail or cookie with empty text and a null group list
 * with an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace NORTENIX.Model.User.Account
{
    public class Account : IAccount
    {
        public Account(string mail, string sessionCookie, IEnumerable<string> group, Permissions debugLevel = Permissions.None)
        {
            Mail = mail ?? string.Empty;
            SessionCookie = sessionCookie ?? string.Empty;
            // The groups are copied into a new list, so later changes to the caller's sequence do
            // not change the account.
            Group = group?.ToList() ?? new List<string>();
            DebugLevel = debugLevel;
        }

        public string Mail { get; }

        public string SessionCookie { get; }

        public IEnumerable<string> Group { get; }

        public Permissions DebugLevel { get; }
    }
}
