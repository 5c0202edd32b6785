/*
 * Immutable records compared by value, which the tests rely on when they assert progress reports.
 */
namespace ZalmeBex.Models;

public sealed record VideoConversionPreset(string Id, string Name);

public sealed record VideoConversionRequest(
    string InputPath,
    string OutputPath,
    VideoConversionPreset Preset,
    bool UseSoftware);

public sealed record VideoConversionProgress(double Percent, string Phase);
