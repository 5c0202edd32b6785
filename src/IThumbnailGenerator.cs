/*
 * Writes a thumbnail image for a video and returns whether it succeeded.
 */
namespace ZalmeBex.Services;

public interface IThumbnailGenerator
{
    Task<bool> GenerateAsync(string videoPath, string thumbnailPath, CancellationToken cancellationToken = default);
}
