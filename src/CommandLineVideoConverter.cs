/*
 * Runs an external converter process whose command lines and progress format come from the
 * injected factory. Each support check succeeds only when the process exits with 0. Conversion
 * feeds each standard-output line to the factory's progress parser and turns a nonzero exit into
 * an exception that carries standard error. RunAsync is also used by the thumbnail generator.
 */
using System.Diagnostics;
using ZalmeBex.Models;

namespace ZalmeBex.Services;

public sealed class CommandLineVideoConverter : IVideoConverter
{
    private readonly IVideoConverterCommandFactory _commandFactory;

    public CommandLineVideoConverter(IVideoConverterCommandFactory commandFactory)
    {
        _commandFactory = commandFactory;
    }

    public bool SupportsPreset(VideoConversionPreset preset) => _commandFactory.SupportsPreset(preset);

    public async Task<bool> IsSupportedAsync(
        VideoConversionRequest request,
        CancellationToken cancellationToken = default) =>
        (await RunAsync(_commandFactory.CreateSupportStartInfo(request), null, cancellationToken)).ExitCode == 0;

    public async Task<bool> IsSupportedAsync(
        VideoConversionPreset preset,
        int inputBitDepth,
        bool useSoftware = false,
        CancellationToken cancellationToken = default)
    {
        var startInfo = _commandFactory.CreateSyntheticSupportStartInfo(preset, inputBitDepth, useSoftware);
        return (await RunAsync(startInfo, null, cancellationToken)).ExitCode == 0;
    }

    public async Task ConvertAsync(
        VideoConversionRequest request,
        IProgress<VideoConversionProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var (exitCode, error) = await RunAsync(
            _commandFactory.CreateStartInfo(request),
            line =>
            {
                // Lines the factory does not recognize, or parses to null, are skipped; with no
                // progress sink, reports are dropped.
                if (_commandFactory.TryParseProgress(line, out var value) && value is not null)
                {
                    progress?.Report(value);
                }
            },
            cancellationToken);
        if (exitCode != 0)
        {
            throw new InvalidOperationException(error.Trim());
        }
    }

    internal static async Task<(int ExitCode, string Error)> RunAsync(
        ProcessStartInfo startInfo,
        Action<string>? onOutputLine,
        CancellationToken cancellationToken)
    {
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        using var process = Process.Start(startInfo)
            ?? throw new InvalidOperationException("The video converter could not be started.");
        // Cancellation kills the whole process tree, which closes its pipes and so ends the read
        // loop below. The registration is disposed before the process because using disposes in
        // reverse order.
        using var registration = cancellationToken.Register(() => process.Kill(entireProcessTree: true));
        // Standard error is read concurrently so that a full error pipe cannot stall the child
        // while standard output is being read.
        var error = process.StandardError.ReadToEndAsync(CancellationToken.None);
        while (await process.StandardOutput.ReadLineAsync(CancellationToken.None) is { } line)
        {
            onOutputLine?.Invoke(line);
        }

        await process.WaitForExitAsync(cancellationToken);
        // If cancellation arrives just as the wait completes, this still raises
        // OperationCanceledException instead of returning the exit code.
        cancellationToken.ThrowIfCancellationRequested();
        return (process.ExitCode, await error);
    }
}
