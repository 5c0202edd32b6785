/*
 * Immutable bundle that holds the app's platform-specific pieces: the adb path, USB detection, key
 * storage, video conversion and thumbnails. The constructor stores each argument as given, with no
 * null checks.
 */
using ZalmeBex.Models;

namespace ZalmeBex.Services;

public sealed class AppPlatformServices
{
    public AppPlatformServices(
        string adbPath,
        IUsbDeviceDetector usbDeviceDetector,
        IPrivateKeyStore privateKeyStore,
        IVideoConverter videoConverter,
        IThumbnailGenerator thumbnailGenerator)
    {
        AdbPath = adbPath;
        UsbDeviceDetector = usbDeviceDetector;
        PrivateKeyStore = privateKeyStore;
        VideoConverter = videoConverter;
        ThumbnailGenerator = thumbnailGenerator;
    }

    public string AdbPath { get; }

    public IUsbDeviceDetector UsbDeviceDetector { get; }

    public IPrivateKeyStore PrivateKeyStore { get; }

    public IVideoConverter VideoConverter { get; }

    public IThumbnailGenerator ThumbnailGenerator { get; }
}
