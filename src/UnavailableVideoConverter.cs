/*
 * Converter that refuses all work: both support checks return false, and conversion returns a
 * faulted task carrying the constructor's message. Only SupportsPreset gives a real answer,
 * through the supplied predicate.
 */
using ZalmeBex.Models;

namespace ZalmeBex.Services;

public sealed class UnavailableVideoConverter : IVideoConverter
{
    private readonly string _message;
    private readonly Func<VideoConversionPreset, bool> _supportsPreset;

    public UnavailableVideoConverter(string message, Func<VideoConversionPreset, bool> supportsPreset)
    {
        _message = message;
        _supportsPreset = supportsPreset;
    }

    public bool SupportsPreset(VideoConversionPreset preset) => _supportsPreset(preset);

    public Task<bool> IsSupportedAsync(
        VideoConversionRequest request,
        CancellationToken cancellationToken = default) => Task.FromResult(false);

    public Task<bool> IsSupportedAsync(
        VideoConversionPreset preset,
        int inputBitDepth,
        bool useSoftware = false,
        CancellationToken cancellationToken = default) => Task.FromResult(false);

    public Task ConvertAsync(
        VideoConversionRequest request,
        IProgress<VideoConversionProgress>? progress = null,
        CancellationToken cancellationToken = default) =>
        Task.FromException(new InvalidOperationException(_message));
}
