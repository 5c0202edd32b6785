using ZalmeBex.Models;
using ZalmeBex.Services;

namespace ZalmeBex.Services.Tests;

public sealed class CommandFactoryTests
{
    public static TheoryData<IVideoConverterCommandFactory, string> Refusals => new()
    {
        { new MacVideoConverterCommandFactory("conv"), "not supported by the native converter" },
        { new WindowsVideoConverterCommandFactory("conv"), "not enabled in the Windows app yet" },
    };

    public static TheoryData<IVideoConverterCommandFactory, string> SpatialPhases => new()
    {
        { new MacVideoConverterCommandFactory("conv"), "Rectifying and encoding Stereo MV-HEVC" },
        { new WindowsVideoConverterCommandFactory("conv"), "Rectifying and encoding" },
    };

    private static VideoConversionPreset Preset(string id) => new(id, id);

    private static string Arguments(System.Diagnostics.ProcessStartInfo startInfo) =>
        $"{startInfo.FileName} {string.Join(' ', startInfo.ArgumentList)}";

    [Theory]
    [MemberData(nameof(Refusals))]
    public void BuildsCommandLinesForEachPreset(IVideoConverterCommandFactory factory, string refusal)
    {
        var output = Path.Combine("out", "v.mov");
        Assert.Equal(
            $"conv --output-root out --output {output} --output-format sbs --sbs-mode full --sbs-aspect-ratio-padding 4x3 --sbs-codec hevc --sbs-spatial-metadata st3d --software in.mov",
            Arguments(factory.CreateStartInfo(new VideoConversionRequest("in.mov", output, Preset("meta-quest"), true))));
        Assert.Equal(
            "conv check-support --output-format spatial --sbs-codec hevc in.mov",
            Arguments(factory.CreateSupportStartInfo(new VideoConversionRequest("in.mov", "", Preset("apple-vision-pro"), false))));
        Assert.Equal(
            "conv check-support --output-format sbs --sbs-mode full --sbs-codec hevc --sbs-spatial-metadata st3d --input-width 2464 --input-height 2464 --input-bit-depth 10",
            Arguments(factory.CreateSyntheticSupportStartInfo(Preset("side-by-side"), 10)));
        Assert.Equal(
            "conv check-support --output-format mono --mono-eye right --sbs-codec hevc --software --input-width 2464 --input-height 2464 --input-bit-depth 8",
            Arguments(factory.CreateSyntheticSupportStartInfo(Preset("2d"), 8, useSoftware: true)));

        var exception = Assert.Throws<NotSupportedException>(
            () => factory.CreateSupportStartInfo(new VideoConversionRequest("in.mov", "", new("vr180", "VR180"), false)));
        Assert.Equal($"The VR180 preset is {refusal}.", exception.Message);
    }

    [Theory]
    [MemberData(nameof(SpatialPhases))]
    public void ParsesProgressClampedWithThePresetsPhase(IVideoConverterCommandFactory factory, string spatialPhase)
    {
        factory.CreateSyntheticSupportStartInfo(Preset("apple-vision-pro"), 10);
        Assert.True(factory.TryParseProgress("progress_percent: 150", out var progress));
        Assert.Equal(new VideoConversionProgress(100, spatialPhase), progress);

        factory.CreateSyntheticSupportStartInfo(Preset("meta-quest"), 10);
        Assert.True(factory.TryParseProgress("frame 3 progress_percent: -2.5", out progress));
        Assert.Equal(new VideoConversionProgress(0, "Rectifying and encoding"), progress);

        Assert.False(factory.TryParseProgress("frame 3", out progress));
        Assert.Null(progress);
        Assert.False(factory.TryParseProgress("progress_percent: done", out _));
    }
}
