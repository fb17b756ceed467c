using NORTENIX.Model.Device;

namespace NORTENIX.Services.BluetoothLock.Crypto
{
    /// <summary>
    /// Answers the lock's challenge: the lock sends a random value encrypted with the user key,
    /// and accepts that value plus one, encrypted with the same key, as the access key.
    /// </summary>
    public class AuthCryptoHelper
    {
        private readonly byte[] seedLockEncrypted;
        private readonly ICipher cipher;

        public AuthCryptoHelper(byte[] seedLockEncrypted, byte[] keyCopri, ICipher cipher)
        {
            this.seedLockEncrypted = seedLockEncrypted;
            KeyCopri = keyCopri;
            this.cipher = cipher;
        }

        public byte[] KeyCopri { get; }

        public byte[] GetAccessKeyEncrypted()
        {
            byte[] accessKey = cipher.Decrypt(KeyCopri, seedLockEncrypted);
            // The value is one big-endian number; the carry runs from the last byte forward.
            for (int i = accessKey.Length - 1; i >= 0 && ++accessKey[i] == 0; i--) { }
            return cipher.Encrypt(KeyCopri, accessKey);
        }
    }
}
