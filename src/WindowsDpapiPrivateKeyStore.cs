/*
 * Stores private keys as per-user DPAPI-protected files, each named by a random GUID id, in a key
 * directory that defaults to a keys folder under the app data directory. Store, Load and
 * ImportLegacy all use the same Entropy and CurrentUser scope, so a key only unprotects for the
 * same Windows user. ImportLegacy unprotects a Base64 blob and saves the key again under a new id.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace ZalmeBex.Services;

[SupportedOSPlatform("windows")]
public sealed class WindowsDpapiPrivateKeyStore : IPrivateKeyStore, ILegacyPrivateKeyImporter
{
    /// <summary>
    /// Fixed extra entropy for DPAPI; changing the input text would make every existing key file
    /// and legacy blob fail to unprotect.
    /// </summary>
    private static readonly byte[] Entropy = SHA256.HashData(
        Encoding.UTF8.GetBytes("ZalmeBex network key v1"));
    private readonly string _keyDirectory;

    public WindowsDpapiPrivateKeyStore(string? keyDirectory = null)
    {
        _keyDirectory = keyDirectory ?? Path.Combine(AppStorage.DataDirectory, "keys");
    }

    public string Store(byte[] privateKey)
    {
        var keyId = Guid.NewGuid().ToString("N");
        var protectedKey = ProtectedData.Protect(privateKey, Entropy, DataProtectionScope.CurrentUser);
        try
        {
            Directory.CreateDirectory(_keyDirectory);
            var path = KeyPath(keyId);
            var temporaryPath = path + ".tmp";
            File.WriteAllBytes(temporaryPath, protectedKey);
            // File.Move without overwrite would throw if the target existed; the fresh GUID id
            // keeps names distinct, and writing to .tmp first means the .key file only appears
            // once its bytes are fully written.
            File.Move(temporaryPath, path);
            return keyId;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(protectedKey);
        }
    }

    public byte[] Load(string keyId)
    {
        var protectedKey = File.ReadAllBytes(KeyPath(keyId));
        try
        {
            return ProtectedData.Unprotect(protectedKey, Entropy, DataProtectionScope.CurrentUser);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(protectedKey);
        }
    }

    public void Delete(string keyId)
    {
        var path = KeyPath(keyId);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    public string ImportLegacy(string protectedPrivateKey)
    {
        byte[] protectedKey;
        try
        {
            protectedKey = Convert.FromBase64String(protectedPrivateKey);
        }
        catch (FormatException exception)
        {
            throw new CryptographicException("The saved network key is invalid.", exception);
        }

        var privateKey = ProtectedData.Unprotect(protectedKey, Entropy, DataProtectionScope.CurrentUser);
        try
        {
            return Store(privateKey);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(privateKey);
            CryptographicOperations.ZeroMemory(protectedKey);
        }
    }

    private string KeyPath(string keyId)
    {
        // Only 32-hex-digit ids pass, so the id can't add directory parts to the path; Load and
        // Delete throw CryptographicException for any other id.
        if (!Guid.TryParseExact(keyId, "N", out _))
        {
            throw new CryptographicException("The saved network key identifier is invalid.");
        }

        return Path.Combine(_keyDirectory, keyId + ".key");
    }
}
