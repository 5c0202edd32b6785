/*
 * Shared single instance that never writes a thumbnail and returns false at once, ignoring
 * cancellation.
 */
namespace ZalmeBex.Services;

public sealed class UnavailableThumbnailGenerator : IThumbnailGenerator
{
    public static UnavailableThumbnailGenerator Instance { get; } = new();

    private UnavailableThumbnailGenerator()
    {
    }

    public Task<bool> GenerateAsync(
        string videoPath,
        string thumbnailPath,
        CancellationToken cancellationToken = default) => Task.FromResult(false);
}
