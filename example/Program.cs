/*
 * Command-line sample that checks whether the external converter supports a video, converts it
 * while printing progress, and writes a PNG thumbnail next to the output. It then reports whether
 * the USB device is attached. The command factory is chosen by operating system, and any exception
 * ends the run with its message and exit code 1.
 */
using ZalmeBex.Models;
using ZalmeBex.Services;

if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: example <input video> <output video> [preset id]");
    return 1;
}

// When the environment variable is set, it replaces the default executable name.
var executablePath = Environment.GetEnvironmentVariable("DRASAZO_VIDEO_CONVERTER") ?? "drasazo-video-converter";
var converter = new CommandLineVideoConverter(OperatingSystem.IsMacOS()
    ? new MacVideoConverterCommandFactory(executablePath)
    : new WindowsVideoConverterCommandFactory(executablePath));
var presetId = args.Length > 2 ? args[2] : "side-by-side";
// The preset id is also used as its display name, and both paths are made absolute before they
// reach the converter.
var request = new VideoConversionRequest(
    Path.GetFullPath(args[0]), Path.GetFullPath(args[1]), new(presetId, presetId), UseSoftware: false);
try
{
    if (!await converter.IsSupportedAsync(request))
    {
        throw new NotSupportedException($"The converter does not support {args[0]} with the {presetId} preset.");
    }

    await converter.ConvertAsync(request, new ConsoleProgress());
    // This runs after conversion because it reads the output file; for example, out.mov gives
    // out.png.
    var thumbnailPath = Path.ChangeExtension(request.OutputPath, ".png");
    var thumbnailWritten = await new CommandLineThumbnailGenerator(executablePath).GenerateAsync(request.OutputPath, thumbnailPath);
    Console.WriteLine(thumbnailWritten ? $"Thumbnail: {thumbnailPath}" : "No thumbnail was written.");
    Console.WriteLine($"Steam Frame plugged in: {new WindowsUsbDeviceDetector().IsSteamFramePresent()}");
    return 0;
}
catch (Exception exception)
{
    Console.Error.WriteLine(exception.Message);
    return 1;
}

sealed class ConsoleProgress : IProgress<VideoConversionProgress>
{
    public void Report(VideoConversionProgress value) => Console.WriteLine($"{value.Percent:0}% {value.Phase}");
}
