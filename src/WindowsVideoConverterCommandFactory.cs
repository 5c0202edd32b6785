/*
 * Builds command lines for an external video converter executable and parses its progress output.
 * Every start info carries, in order, either the check-support subcommand or the output folder and
 * path, then preset-specific format flags, then --software if requested, and always the input path
 * as the last argument. CreateSyntheticSupportStartInfo depends on that last position to swap the
 * input for fixed dimensions and a bit depth.
 */
using System.Diagnostics;
using System.Globalization;
using ZalmeBex.Models;

namespace ZalmeBex.Services;

public sealed class WindowsVideoConverterCommandFactory : IVideoConverterCommandFactory
{
    private readonly string _executablePath;

    public WindowsVideoConverterCommandFactory(string executablePath)
    {
        _executablePath = executablePath;
    }

    public bool SupportsSoftware => true;

    /// <summary>
    /// The switch in CreateStartInfo has a case for exactly these ids; adding an id here without a
    /// matching case there makes it throw UnreachableException.
    /// </summary>
    public static bool IsPresetSupported(VideoConversionPreset preset) =>
        preset.Id is "apple-vision-pro" or "meta-quest" or "side-by-side" or "2d";

    public bool SupportsPreset(VideoConversionPreset preset)
    {
        return IsPresetSupported(preset);
    }

    public ProcessStartInfo CreateStartInfo(VideoConversionRequest request)
    {
        return CreateStartInfo(request, false);
    }

    public ProcessStartInfo CreateSupportStartInfo(VideoConversionRequest request)
    {
        return CreateStartInfo(request, true);
    }

    public ProcessStartInfo CreateSyntheticSupportStartInfo(
        VideoConversionPreset preset,
        int inputBitDepth,
        bool useSoftware = false)
    {
        // Check-support mode skips the output branch, so the empty output path never reaches
        // GetDirectoryName.
        var startInfo = CreateStartInfo(
            new VideoConversionRequest(string.Empty, string.Empty, preset, useSoftware),
            checkSupport: true);
        // Drops the empty input path that CreateStartInfo always appends last.
        startInfo.ArgumentList.RemoveAt(startInfo.ArgumentList.Count - 1);
        Add(startInfo,
            "--input-width", "2464",
            "--input-height", "2464",
            "--input-bit-depth", inputBitDepth.ToString(CultureInfo.InvariantCulture));
        return startInfo;
    }

    private ProcessStartInfo CreateStartInfo(VideoConversionRequest request, bool checkSupport)
    {
        if (!SupportsPreset(request.Preset))
        {
            throw new NotSupportedException($"The {request.Preset.Name} preset is not enabled in the Windows app yet.");
        }

        var startInfo = new ProcessStartInfo(_executablePath);
        if (checkSupport)
        {
            startInfo.ArgumentList.Add("check-support");
        }
        else
        {
            // A null directory from GetDirectoryName, as for a root path, throws instead of
            // passing a missing output root.
            Add(startInfo,
                "--output-root", Path.GetDirectoryName(request.OutputPath) ?? throw new InvalidOperationException("The conversion output folder is missing."),
                "--output", request.OutputPath);
        }

        switch (request.Preset.Id)
        {
            case "apple-vision-pro":
                Add(startInfo, "--output-format", "spatial", "--sbs-codec", "hevc");
                break;
            case "meta-quest":
                Add(startInfo,
                    "--output-format", "sbs",
                    "--sbs-mode", "full",
                    "--sbs-aspect-ratio-padding", "4x3",
                    "--sbs-codec", "hevc",
                    "--sbs-spatial-metadata", "st3d");
                break;
            case "side-by-side":
                Add(startInfo,
                    "--output-format", "sbs",
                    "--sbs-mode", "full",
                    "--sbs-codec", "hevc",
                    "--sbs-spatial-metadata", "st3d");
                break;
            case "2d":
                Add(startInfo,
                    "--output-format", "mono",
                    "--mono-eye", "right",
                    "--sbs-codec", "hevc");
                break;
            default:
                throw new UnreachableException();
        }

        // --software comes after the preset flags but before the input path, keeping the input
        // last.
        if (request.UseSoftware)
        {
            startInfo.ArgumentList.Add("--software");
        }

        startInfo.ArgumentList.Add(request.InputPath);
        return startInfo;
    }

    public bool TryParseProgress(string line, out VideoConversionProgress? progress)
    {
        // Finds the first progress_percent: marker anywhere in the line and parses the rest with
        // invariant culture; for example, "progress_percent: 42.5" gives 42.5, and a value of 130
        // is clamped to 100.
        if (TryReadValue(line, "progress_percent:", out var percentText) &&
            double.TryParse(percentText, NumberStyles.Float, CultureInfo.InvariantCulture, out var percent))
        {
            progress = new VideoConversionProgress(Math.Clamp(percent, 0, 100), "Rectifying and encoding");
            return true;
        }

        // Lines without the marker, with nothing after it, or with a non-numeric value give false
        // and null progress.
        progress = null;
        return false;
    }

    private static bool TryReadValue(string line, string marker, out string value)
    {
        var index = line.IndexOf(marker, StringComparison.Ordinal);
        if (index < 0)
        {
            value = string.Empty;
            return false;
        }

        value = line[(index + marker.Length)..].Trim();
        return value.Length > 0;
    }

    private static void Add(ProcessStartInfo startInfo, params string[] arguments)
    {
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }
    }

}
