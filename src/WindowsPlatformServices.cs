/*
 * Builds the Windows set of platform services: the bundled adb path, USB detection, DPAPI key
 * storage, and a video converter and thumbnail generator that both depend on one external
 * converter executable.
 */
namespace ZalmeBex.Services;

public static class WindowsPlatformServices
{
    public static AppPlatformServices Create()
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException("Windows platform services require Windows.");
        }

        return new AppPlatformServices(
            Path.Combine(AppContext.BaseDirectory, "third_party", "android-platform-tools", "adb.exe"),
            new WindowsUsbDeviceDetector(),
            new WindowsDpapiPrivateKeyStore(),
            videoConverter: CreateVideoConverter(),
            thumbnailGenerator: CreateThumbnailGenerator());
    }

    private static Models.IVideoConverter CreateVideoConverter()
    {
        // The executable's existence is checked once, at creation; if it is missing, an
        // unavailable converter is used that still reports which presets the Windows factory
        // supports.
        var executablePath = ResolveVideoConverterPath();
        return File.Exists(executablePath)
            ? new CommandLineVideoConverter(new WindowsVideoConverterCommandFactory(executablePath))
            : new UnavailableVideoConverter(
                "Video conversion is unavailable because a required component is missing.",
                WindowsVideoConverterCommandFactory.IsPresetSupported);
    }

    private static IThumbnailGenerator CreateThumbnailGenerator()
    {
        var executablePath = ResolveVideoConverterPath();
        return File.Exists(executablePath)
            ? new CommandLineThumbnailGenerator(executablePath)
            : UnavailableThumbnailGenerator.Instance;
    }

    private static string ResolveVideoConverterPath()
    {
        // A non-blank environment variable overrides the bundled path, and GetFullPath resolves a
        // relative value against the current working directory.
        var configured = Environment.GetEnvironmentVariable("DRASAZO_VIDEO_CONVERTER");
        if (!string.IsNullOrWhiteSpace(configured))
        {
            return Path.GetFullPath(configured);
        }

        return Path.Combine(AppContext.BaseDirectory, "video-converter", "drasazo-video-converter.exe");
    }
}
