using System.Security.Cryptography;
using NORTENIX.Model.Device;

namespace NORTENIX.Services.BluetoothLock.Crypto
{
    /// <summary>
    /// AES in ECB mode without padding: every value is a whole number of 16-byte blocks.
    /// </summary>
    public class Cipher : ICipher
    {
        public byte[] Encrypt(byte[] key, byte[] clear)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.EncryptEcb(clear, PaddingMode.None);
            }
        }

        public byte[] Decrypt(byte[] key, byte[] encrypted)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.DecryptEcb(encrypted, PaddingMode.None);
            }
        }
    }
}
