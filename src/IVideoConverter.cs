/*
 * Contract for video conversion: a preset check, support checks either for a real request or for a
 * preset and input bit depth alone, and conversion with optional progress reports.
 */
namespace ZalmeBex.Models;

public interface IVideoConverter
{
    bool SupportsPreset(VideoConversionPreset preset);

    Task<bool> IsSupportedAsync(VideoConversionRequest request, CancellationToken cancellationToken = default);

    Task<bool> IsSupportedAsync(
        VideoConversionPreset preset,
        int inputBitDepth,
        bool useSoftware = false,
        CancellationToken cancellationToken = default);

    Task ConvertAsync(
        VideoConversionRequest request,
        IProgress<VideoConversionProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
