/*
 * Runs both command factories against the converter script in the stubs folder, each test in a
 * fresh temporary folder that Dispose removes. The tests expect that script to copy the input to
 * the output while printing progress at 0, 50 and 100, to fail with a not-found message on a
 * missing input, and to write a PNG thumbnail. They also check that the unavailable converter and
 * thumbnail generator refuse work and that the Windows platform services cannot be created here.
 */
using ZalmeBex.Models;
using ZalmeBex.Services;

namespace ZalmeBex.Services.Tests;

public sealed class ConverterTests : IDisposable
{
    /// <summary>
    /// Resolved four levels up from the test output folder, so changing that folder's depth breaks
    /// this path.
    /// </summary>
    private static readonly string Converter = Path.GetFullPath(
        Path.Combine(AppContext.BaseDirectory, "../../../../stubs/drasazo-video-converter"));

    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public static TheoryData<string> Platforms => new() { "mac", "windows" };

    private static CommandLineVideoConverter Create(string platform) => new(platform == "mac"
        ? new MacVideoConverterCommandFactory(Converter)
        : new WindowsVideoConverterCommandFactory(Converter));

    private VideoConversionRequest Request(string input) =>
        new(Path.Combine(_folder, input), Path.Combine(_folder, "out.mov"), new("apple-vision-pro", "Apple Vision Pro"), false);

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Theory]
    [MemberData(nameof(Platforms))]
    public async Task ConvertsReportingEachProgressLine(string platform)
    {
        var request = Request("in.mov");
        File.WriteAllText(request.InputPath, "stereo video");
        var progress = new Collector();

        await Create(platform).ConvertAsync(request, progress);

        Assert.Equal("stereo video", File.ReadAllText(request.OutputPath));
        // Every progress line must reach the sink, in order, with none dropped or added.
        Assert.Equal(new double[] { 0, 50, 100 }, progress.Reports.Select(report => report.Percent));
    }

    [Theory]
    [MemberData(nameof(Platforms))]
    public async Task FailingConverterReachesTheCallerWithItsMessage(string platform)
    {
        var exception = await Assert.ThrowsAsync<InvalidOperationException>(
            () => Create(platform).ConvertAsync(Request("missing.mov")));
        // The message is the converter's trimmed standard error, passed through unchanged.
        Assert.Equal($"The input video was not found: {Path.Combine(_folder, "missing.mov")}", exception.Message);
    }

    [Theory]
    [MemberData(nameof(Platforms))]
    public async Task SupportFollowsTheExitCode(string platform)
    {
        var converter = Create(platform);
        File.WriteAllText(Path.Combine(_folder, "in.mov"), "stereo video");

        Assert.True(await converter.IsSupportedAsync(Request("in.mov")));
        Assert.False(await converter.IsSupportedAsync(Request("missing.mov")));
        // A synthetic check needs no input file, so it succeeds with only the preset and a 10-bit
        // depth.
        Assert.True(await converter.IsSupportedAsync(new VideoConversionPreset("2d", "2D"), 10));
    }

    [Fact]
    public async Task UnavailableConverterRefusesWithItsMessage()
    {
        // The Windows factory's preset predicate still decides SupportsPreset, even though every
        // check and conversion is refused.
        var converter = new UnavailableVideoConverter("missing", WindowsVideoConverterCommandFactory.IsPresetSupported);

        Assert.True(converter.SupportsPreset(new("2d", "2D")));
        Assert.False(converter.SupportsPreset(new("vr180", "VR180")));
        Assert.False(await converter.IsSupportedAsync(Request("in.mov")));
        Assert.False(await converter.IsSupportedAsync(new VideoConversionPreset("2d", "2D"), 10));
        var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => converter.ConvertAsync(Request("in.mov")));
        Assert.Equal("missing", exception.Message);
    }

    [Fact]
    public async Task ThumbnailIsWrittenThroughTheConverter()
    {
        var video = Path.Combine(_folder, "in.mov");
        var thumbnail = Path.Combine(_folder, "in.png");
        File.WriteAllText(video, "stereo video");

        Assert.False(await UnavailableThumbnailGenerator.Instance.GenerateAsync(video, thumbnail));
        Assert.False(File.Exists(thumbnail));
        // A missing video gives false, whether from a nonzero exit or from no file being written.
        Assert.False(await new CommandLineThumbnailGenerator(Converter).GenerateAsync(video + ".missing", thumbnail));
        Assert.True(await new CommandLineThumbnailGenerator(Converter).GenerateAsync(video, thumbnail));
        // Bytes 1 to 3 of the PNG file signature spell PNG.
        Assert.Equal("PNG"u8.ToArray(), File.ReadAllBytes(thumbnail)[1..4]);
    }

    [Fact]
    public void PlatformServicesAreRefusedOffWindows()
    {
        // Create is expected to throw PlatformNotSupportedException on the system the tests run
        // on.
        Assert.Throws<PlatformNotSupportedException>(() => WindowsPlatformServices.Create());
    }

    private sealed class Collector : IProgress<VideoConversionProgress>
    {
        public List<VideoConversionProgress> Reports { get; } = [];

        public void Report(VideoConversionProgress value) => Reports.Add(value);
    }
}
