using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using NORTENIX.Model.Device;
using Xamarin.Forms;

namespace NORTENIX.Model.User.Account
{
    /// <summary>
    /// Keeps the account as a JSON file in the app's private folder. Reads and writes at once, so
    /// Load().Result does not block on the UI thread.
    /// </summary>
    public class Store : IStore
    {
        private const string ACCOUNTFILENAME = "Account.json";

        private string FilePath { get; }

        public Store() : this(DependencyService.Get<ISpecialFolder>()?.GetInternalPersonalDir())
        {
        }

        /// <param name="folder">The folder the account file is kept in.</param>
        public Store(string folder)
        {
            FilePath = Path.Combine(folder ?? throw new ArgumentException("No folder for the account file available."), ACCOUNTFILENAME);
        }

        public Task<IAccount> Load()
        {
            if (!File.Exists(FilePath))
            {
                Log.ForContext<Store>().Debug("No account file found, empty account loaded.");
                return Task.FromResult<IAccount>(new Account(null, null, null));
            }

            return Task.FromResult<IAccount>(JsonConvert.DeserializeObject<Account>(File.ReadAllText(FilePath)));
        }

        public Task Save(IAccount account)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(new Account(account.Mail, account.SessionCookie, account.Group, account.DebugLevel)));
            return Task.CompletedTask;
        }
    }
}
