/*
 * Checks that the macOS and Windows command factories build identical converter command lines and
 * parse progress the same way. They differ only in the phase suffix reported after a spatial
 * command and in the wording of the VR180 refusal, and the theory data supplies both per factory.
 */
using ZalmeBex.Models;
using ZalmeBex.Services;

namespace ZalmeBex.Services.Tests;

public sealed class CommandFactoryTests
{
    public static TheoryData<IVideoConverterCommandFactory, string, string> Factories => new()
    {
        { new MacVideoConverterCommandFactory("conv"), " Stereo MV-HEVC", "not supported by the native converter" },
        { new WindowsVideoConverterCommandFactory("conv"), "", "not enabled in the Windows app yet" },
    };

    private static string Arguments(System.Diagnostics.ProcessStartInfo startInfo) =>
        $"{startInfo.FileName} {string.Join(' ', startInfo.ArgumentList)}";

    private static VideoConversionRequest Request(string presetId, string outputPath = "", bool useSoftware = false) =>
        new("in.mov", outputPath, new(presetId, presetId.ToUpperInvariant()), useSoftware);

    [Theory]
    [MemberData(nameof(Factories))]
    public void BuildsCommandLinesAndReadsProgress(IVideoConverterCommandFactory factory, string spatialPhase, string refusal)
    {
        var output = Path.Combine("out", "v.mov");
        // The output's folder becomes the output root, this preset adds 4x3 padding, and
        // requesting software encoding adds --software; the input path always comes last.
        Assert.Equal(
            $"conv --output-root out --output {output} --output-format sbs --sbs-mode full --sbs-aspect-ratio-padding 4x3 --sbs-codec hevc --sbs-spatial-metadata st3d --software in.mov",
            Arguments(factory.CreateStartInfo(Request("meta-quest", output, useSoftware: true))));
        Assert.Equal(
            "conv check-support --output-format sbs --sbs-mode full --sbs-codec hevc --sbs-spatial-metadata st3d in.mov",
            Arguments(factory.CreateSupportStartInfo(Request("side-by-side"))));
        // Synthetic checks pass no input file, only a fixed 2464 by 2464 size and the given bit
        // depth.
        Assert.Equal(
            "conv check-support --output-format mono --mono-eye right --sbs-codec hevc --software --input-width 2464 --input-height 2464 --input-bit-depth 8",
            Arguments(factory.CreateSyntheticSupportStartInfo(Request("2d").Preset, 8, useSoftware: true)));
        Assert.Equal(
            "conv check-support --output-format spatial --sbs-codec hevc --input-width 2464 --input-height 2464 --input-bit-depth 10",
            Arguments(factory.CreateSyntheticSupportStartInfo(Request("apple-vision-pro").Preset, 10)));

        // Percentages are clamped, so 150 reads as 100 and -2.5 as 0. The phase follows the preset
        // of the most recently built command: after the spatial check it carries the factory's
        // suffix, and after a 2d command it does not.
        Assert.True(factory.TryParseProgress("progress_percent: 150", out var progress));
        Assert.Equal(new VideoConversionProgress(100, "Rectifying and encoding" + spatialPhase), progress);
        factory.CreateSupportStartInfo(Request("2d"));
        // The marker is found even when other text comes before it on the line.
        Assert.True(factory.TryParseProgress("frame 3 progress_percent: -2.5", out progress));
        Assert.Equal(new VideoConversionProgress(0, "Rectifying and encoding"), progress);
        // A non-numeric value is refused and leaves the output null.
        Assert.False(factory.TryParseProgress("progress_percent: done", out progress));
        Assert.Null(progress);

        var exception = Assert.Throws<NotSupportedException>(() => factory.CreateStartInfo(Request("vr180")));
        Assert.Equal($"The VR180 preset is {refusal}.", exception.Message);
    }
}
