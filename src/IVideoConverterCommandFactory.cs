/*
 * Builds process start info for conversion and support checks and parses converter output lines
 * into progress; CommandLineVideoConverter runs what it builds.
 */
using System.Diagnostics;
using ZalmeBex.Models;

namespace ZalmeBex.Services;

public interface IVideoConverterCommandFactory
{
    bool SupportsPreset(VideoConversionPreset preset);

    ProcessStartInfo CreateStartInfo(VideoConversionRequest request);

    ProcessStartInfo CreateSupportStartInfo(VideoConversionRequest request);

    ProcessStartInfo CreateSyntheticSupportStartInfo(
        VideoConversionPreset preset,
        int inputBitDepth,
        bool useSoftware = false);

    bool TryParseProgress(string line, out VideoConversionProgress? progress);
}
