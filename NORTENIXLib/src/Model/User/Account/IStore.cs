using System.Threading.Tasks;

namespace NORTENIX.Model.User.Account
{
    /// <summary>
    /// Keeps the rider's account between sessions of the app.
    /// </summary>
    public interface IStore
    {
        /// <summary>
        /// The account saved last, an empty one if none was saved.
        /// </summary>
        Task<IAccount> Load();

        Task Save(IAccount account);
    }
}
