/*
 * Declares a class with only an empty parameterless constructor and no other members.
 */
namespace NORTENIX.Droid.Services.BluetoothLock.Arendi
{
    public class Central
    {
        #region Konstruktor
        public Central()
        {
        }
        #endregion
    }
}
