/*
 * Runs the converter executable's thumbnail subcommand through the converter's shared process
 * runner. Success needs both exit code 0 and the file existing afterwards, so a clean exit that
 * writes nothing still gives false; standard error is discarded.
 */
using System.Diagnostics;

namespace ZalmeBex.Services;

public sealed class CommandLineThumbnailGenerator : IThumbnailGenerator
{
    private readonly string _executablePath;

    public CommandLineThumbnailGenerator(string executablePath)
    {
        _executablePath = executablePath;
    }

    public async Task<bool> GenerateAsync(
        string videoPath,
        string thumbnailPath,
        CancellationToken cancellationToken = default)
    {
        var startInfo = new ProcessStartInfo(_executablePath)
        {
            ArgumentList = { "thumbnail", "--output", thumbnailPath, videoPath },
        };
        var (exitCode, _) = await CommandLineVideoConverter.RunAsync(startInfo, null, cancellationToken);
        return exitCode == 0 && File.Exists(thumbnailPath);
    }
}
