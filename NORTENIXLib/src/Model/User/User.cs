using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Serilog;
using NORTENIX.Model.User.Account;

namespace NORTENIX.Model.User
{
    public class User : IUser, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for IsLoggedIn at log in and log out.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private IStore Store { get; }

        private IAccount CurrentAccount { get; set; }

        /// <param name="store">Saves the account at login and logout.</param>
        /// <param name="account">The account loaded at start.</param>
        /// <param name="deviceId">Identifies the phone to the backend.</param>
        public User(IStore store, IAccount account, string deviceId)
        {
            Store = store;
            CurrentAccount = account ?? new Account.Account(null, null, null);
            DeviceId = deviceId;
        }

        public bool IsLoggedIn => !string.IsNullOrEmpty(SessionCookie);

        public string Mail => CurrentAccount.Mail;

        public string SessionCookie => CurrentAccount.SessionCookie;

        public IEnumerable<string> Group => CurrentAccount.Group;

        public Permissions DebugLevel => CurrentAccount.DebugLevel;

        public string DeviceId { get; }

        /// <summary>
        /// Keeps the account given by the backend and saves it.
        /// </summary>
        public void Login(IAccount account)
        {
            CurrentAccount = account ?? throw new System.ArgumentNullException(nameof(account));
            Store.Save(account).GetAwaiter().GetResult();
            Log.ForContext<User>().Information("User {Mail} logged in.", Mail);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoggedIn)));
        }

        /// <summary>
        /// Forgets the session and the saved account.
        /// </summary>
        public void Logout()
        {
            Log.ForContext<User>().Information("User {Mail} logs out.", Mail);
            CurrentAccount = new Account.Account(null, null, null);
            Store.Save(CurrentAccount).GetAwaiter().GetResult();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoggedIn)));
        }

        public IEnumerable<string> DoFilter(IEnumerable<string> filter)
        {
            if (!IsLoggedIn)
                return filter;

            return filter == null ? Group.ToList() : filter.Intersect(Group).ToList();
        }
    }
}
