using System;
using System.Linq;

namespace NORTENIX.Model.Connector
{
    public static class TextToLockItTypeHelper
    {
        /// <summary>
        /// Guid of no lock.
        /// </summary>
        public static readonly Guid INVALIDLOCKGUID = Guid.Empty;

        /// <summary>
        /// A lock advertises its id as the digits that end its name, e.g. "LOCKIT+2001"; a name
        /// without such digits gives 0, no lock.
        /// </summary>
        public static int GetBluetoothLockId(string bluetoothName)
        {
            string digits = new string((bluetoothName ?? string.Empty).Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            return int.TryParse(digits, out int id) ? id : 0;
        }
    }
}
