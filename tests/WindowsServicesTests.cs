/*
 * Tests the Windows key store and USB detector in a temporary folder. The key store must
 * round-trip a key without writing it in plain form, delete it, and refuse a parent-folder key id.
 * It must also import a legacy blob protected for the current user with a fixed SHA-256 entropy.
 */
using System.Security.Cryptography;
using ZalmeBex.Services;

namespace ZalmeBex.Services.Tests;

public sealed class WindowsServicesTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void KeyIsKeptProtectedUntilDeleted()
    {
        var store = new WindowsDpapiPrivateKeyStore(_folder);
        byte[] privateKey = [1, 2, 3, 4, 5, 6, 7, 8];

        var keyId = store.Store(privateKey);

        Assert.Equal(privateKey, store.Load(keyId));
        var path = Path.Combine(_folder, keyId + ".key");
        Assert.DoesNotContain(Convert.ToHexString(privateKey), Convert.ToHexString(File.ReadAllBytes(path)));
        store.Delete(keyId);
        Assert.False(File.Exists(path));
        // A key id with a ../ prefix must throw exactly CryptographicException.
        Assert.Throws<CryptographicException>(() => store.Load("../" + keyId));
    }

    [Fact]
    public void LegacyKeyIsImported()
    {
        var store = new WindowsDpapiPrivateKeyStore(_folder);
        byte[] privateKey = [9, 8, 7];
        var legacy = ProtectedData.Protect(
            privateKey, SHA256.HashData("ZalmeBex network key v1"u8), DataProtectionScope.CurrentUser);

        Assert.Equal(privateKey, store.Load(store.ImportLegacy(Convert.ToBase64String(legacy))));
        // Input that is not Base64 must surface as exactly CryptographicException.
        Assert.Throws<CryptographicException>(() => store.ImportLegacy("not base64!"));
    }

    [Fact]
    public void SteamFrameIsDetectedAmongUsbDevices()
    {
        var device = Directory.CreateDirectory(Path.Combine(_folder, "1-2")).FullName;
        File.WriteAllText(Path.Combine(device, "idVendor"), "28de\n");
        File.WriteAllText(Path.Combine(device, "idProduct"), "2461\n");
        // The System.Management searcher shown here reads this folder as its USB device root;
        // product 2461 must not match and 2460 must.
        Environment.SetEnvironmentVariable("ZALMEBEX_USB_DEVICES", _folder);
        try
        {
            Assert.False(new WindowsUsbDeviceDetector().IsSteamFramePresent());
            File.WriteAllText(Path.Combine(device, "idProduct"), "2460\n");
            Assert.True(new WindowsUsbDeviceDetector().IsSteamFramePresent());
        }
        finally
        {
            // Cleared in finally so that later tests see the default device root.
            Environment.SetEnvironmentVariable("ZALMEBEX_USB_DEVICES", null);
        }
    }
}
