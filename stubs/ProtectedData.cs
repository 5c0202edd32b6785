// Stand-in for Windows' DPAPI (ProtectedData), compiled where the system is not Windows.
// It encrypts with AES-GCM, the random nonce and the tag kept with the data, under a key
// derived from the scope's owner (the user for CurrentUser, the machine for LocalMachine) and the entropy.
using System.Text;

namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    CurrentUser,
    LocalMachine,
}

public static class ProtectedData
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        // A null userData fails here with NullReferenceException in this stub, whereas
        // ProtectedData throws ArgumentNullException.
        var protectedData = new byte[NonceSize + TagSize + userData.Length];
        var nonce = protectedData.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(Key(optionalEntropy, scope), TagSize);
        aes.Encrypt(nonce, userData, protectedData.AsSpan(NonceSize + TagSize), protectedData.AsSpan(NonceSize, TagSize));
        return protectedData;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (encryptedData.Length < NonceSize + TagSize)
        {
            throw new CryptographicException("The protected data is incomplete.");
        }

        var userData = new byte[encryptedData.Length - NonceSize - TagSize];
        using var aes = new AesGcm(Key(optionalEntropy, scope), TagSize);
        aes.Decrypt(
            encryptedData.AsSpan(0, NonceSize),
            encryptedData.AsSpan(NonceSize + TagSize),
            encryptedData.AsSpan(NonceSize, TagSize),
            userData);
        return userData;
    }

    private static byte[] Key(byte[]? entropy, DataProtectionScope scope)
    {
        var owner = scope == DataProtectionScope.CurrentUser ? Environment.UserName : Environment.MachineName;
        return HKDF.DeriveKey(HashAlgorithmName.SHA256, Encoding.UTF8.GetBytes(owner), 32, entropy ?? []);
    }
}
