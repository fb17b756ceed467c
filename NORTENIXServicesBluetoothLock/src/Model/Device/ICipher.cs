namespace NORTENIX.Model.Device
{
    /// <summary>
    /// Block cipher for the lock's 16-byte commands and auth values.
    /// </summary>
    public interface ICipher
    {
        byte[] Encrypt(byte[] key, byte[] clear);
        byte[] Decrypt(byte[] key, byte[] encrypted);
    }
}
