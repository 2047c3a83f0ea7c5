/*
 * Checks the camera layer through a stub camera, an older stub device and bare image streams and
 * sensors. Every camera test builds the same 64x32 sensor from the Sensor helper, so region steps
 * and sizes can be computed by hand. The tests cover how region lists are checked against the
 * sensor's steps and the camera's region limit, and how those regions turn into the stream's byte
 * mask. They also cover background size checks, calibration files kept per camera name in a
 * folder, and how binning shrinks the usable size. The remaining tests check configuration
 * copying, device limit events and acquisition progress completion.
 */
using Zensalor.Core;
using Zensalor.Core.Hardware;
using Zensalor.Stubs;
using Rect = Zensalor.Core.Drawing.Rectangle;
using Size = Zensalor.Core.Drawing.Size;

namespace Zensalor.Tests;

public class CameraTests
{
    /// <summary>
    /// A 64x32 12-bit sensor with width and offset steps of 4 and height steps of 2.
    /// </summary>
    private static ImageSensor Sensor(int maxBinning = 2) => new("model", 12, 64, 32, 4, 2, 4, 2, maxBinning);

    [Fact]
    public void CameraSourceTakesRegionsBackgroundAndFrames()
    {
        // The last constructor argument is the number of regions the camera accepts: 2 here, which
        // BadRegions relies on, and 0 in the test that refuses regions.
        var camera = new StubCamera("cam", Sensor(), 2);
        // FrameSize is in bytes: 64 * 32 pixels at two bytes each for a 12-bit depth gives 4096.
        Assert.Equal((new Size(64, 32), 64 * 32 * 2, 12), (camera.Resolution, camera.FrameSize, camera.Stream.CurrentFrame.BitDepth));

        camera.SetRegions([new Rect(0, 0, 8, 4), new Rect(16, 8, 4, 2)]);
        Assert.Equal([new Rect(0, 0, 8, 4), new Rect(16, 8, 4, 2)], camera.Regions);
        // The mask gets one 255 byte per pixel inside a region, 32 + 8 = 40 here, and 0 elsewhere.
        Assert.Equal(8 * 4 + 4 * 2, camera.Stream.Mask.Count(b => b == 255));
        // The mask is row-major with the sensor width as stride, so index 8 * 64 + 16 = 528 is
        // column 16 of row 8, the top-left pixel of the second region.
        Assert.Equal(255, camera.Stream.Mask[8 * 64 + 16]);

        camera.SetFullSize();
        // Full size selects the whole sensor, so every mask byte goes back to 255.
        Assert.All(camera.Stream.Mask, b => Assert.Equal(255, b));

        var background = Enumerable.Repeat((ushort)9, 64 * 32).ToArray();
        camera.SetBackgroundImage(background);
        // The stream holds the very Frame object the camera keeps, not a copy.
        Assert.Same(camera.Background, camera.Stream.BackgroundFrame);
        // A background must have one value per sensor pixel (2048); 10 values are refused.
        Assert.Throws<InvalidOperationException>(() => camera.SetBackgroundImage(new ushort[10]));

        var frame = new Frame(new ushort[64 * 32], 12, 64, 32);
        camera.Capture(frame);
        Assert.Same(frame, camera.Stream.CurrentFrame);
    }

    /// <summary>
    /// Each case pairs a region list with a fragment of the expected error text. Out of bounds: x
    /// 60 + width 8 = 68 passes the width of 64. Intersecting: the two rectangles share the area x
    /// 4..8, y 2..4.
    /// </summary>
    public static TheoryData<IReadOnlyList<Rect>, string> BadRegions => new()
    {
        { null, "rectangles" },
        { [new Rect(0, 0, 4, 2), new Rect(8, 0, 4, 2), new Rect(16, 0, 4, 2)], "more than 2 region" },
        { [], "at least 1 region" },
        { [new Rect(-4, 0, 4, 2)], "cannot be negative" },
        { [new Rect(60, 0, 8, 2)], "out of bounds" },
        { [new Rect(0, 0, 6, 2)], "width must be a multiple of 4" },
        { [new Rect(0, 0, 4, 3)], "height must be a multiple of 2" },
        { [new Rect(2, 0, 4, 2)], "offset (x) must be a multiple of 4" },
        { [new Rect(0, 1, 4, 2)], "offset (y) must be a multiple of 2" },
        { [new Rect(0, 0, 8, 4), new Rect(4, 2, 8, 4)], "intersecting" },
    };

    [Theory]
    [MemberData(nameof(BadRegions))]
    public void RegionsThatDoNotFitTheSensorAreRefused(IReadOnlyList<Rect> regions, string message)
    {
        var camera = new StubCamera("cam", Sensor(), 2);
        // A valid region is set first, so the last assert can show that a refused list leaves the
        // earlier regions in place.
        camera.SetRegion(0, 0, 8, 8);
        // ThrowsAny also accepts derived types such as ArgumentNullException for the null list.
        var error = Assert.ThrowsAny<ArgumentException>(() => camera.SetRegions(regions));
        Assert.Contains(message, error.Message);
        Assert.Equal([new Rect(0, 0, 8, 8)], camera.Regions);
    }

    [Fact]
    public void CameraWithoutRegionSupportRefusesRegions()
    {
        // With a region limit of 0 the call fails as an invalid operation, not as a bad argument.
        var noRegions = new StubCamera("cam", Sensor(), 0);
        Assert.Throws<InvalidOperationException>(() => noRegions.SetRegions([new Rect(0, 0, 8, 8)]));
    }

    [Fact]
    public void CalibrationIsKeptPerCameraInItsFolder()
    {
        using var folder = new TempFolder();
        var camera = new StubCamera("cam", Sensor(), 1);
        // Before any folder is loaded, SetCalibration neither marks the camera calibrated nor
        // changes the scale it reports.
        camera.SetCalibration(new CalibrationInfo { Scale = new ImageScale(1) });
        Assert.False(camera.IsCalibrated);
        Assert.Equal(new ImageScale(), camera.GetCalibration().Scale);

        camera.LoadCalibration(folder.Path);
        Assert.False(camera.IsCalibrated);
        // Once a folder is loaded, the calibration is kept there under the camera's name. A new
        // camera named "cam" reads it back, while "other" finds nothing.
        camera.SetCalibration(new CalibrationInfo { Scale = new ImageScale(0.01, 0.02) });
        Assert.True(camera.IsCalibrated);
        Assert.Equal(new ImageScale(0.01, 0.02), camera.GetCalibration().Scale);

        var again = new StubCamera("cam", Sensor(), 1);
        again.LoadCalibration(folder.Path);
        Assert.Equal(new ImageScale(0.01, 0.02), again.GetCalibration().Scale);
        var other = new StubCamera("other", Sensor(), 1);
        other.LoadCalibration(folder.Path);
        Assert.False(other.IsCalibrated);
    }

    [Fact]
    public void ImageStreamResetsOnResizeAndChecksSizes()
    {
        // Setting Resolution allocates a width * height mask filled with 255 and resets the
        // reference frame to an empty one.
        var stream = new ImageStream { Resolution = new Size(4, 2) };
        Assert.Equal(8, stream.Mask.Length);
        Assert.All(stream.Mask, b => Assert.Equal(255, b));
        Assert.IsType<EmptyFrame>(stream.ReferenceFrame);

        var first = new Frame([1, 2, 3, 4, 5, 6, 7, 8], 16, 4, 2);
        var second = new Frame(new ushort[8], 16, 4, 2);
        // The first frame set on a fresh stream also becomes the reference, and later frames do
        // not replace it.
        stream.SetFrame(first);
        stream.SetFrame(second);
        Assert.Same(first, stream.ReferenceFrame);
        // The reference is taken as a copy with the same pixels, not the current frame object
        // itself.
        stream.SetCurrentAsReferenceFrame();
        Assert.Equal(second.Pixels, stream.ReferenceFrame.Pixels);
        Assert.NotSame(second, stream.ReferenceFrame);
        // Frames of another size than the stream's 4x2 resolution are refused by each setter.
        Assert.Throws<ArgumentException>(() => stream.SetFrame(new EmptyFrame(2, 2)));
        Assert.Throws<ArgumentException>(() => stream.SetReferenceFrame(new EmptyFrame(2, 2)));
        Assert.Throws<ArgumentException>(() => stream.SetBackgroundFrame(new EmptyFrame(2, 2)));

        // Rect(1, 1, 2, 1) covers columns 1 and 2 of row 1, which are mask indices 4 + 1 = 5 and
        // 6.
        stream.SetMask([new Rect(1, 1, 2, 1)]);
        Assert.Equal([0, 0, 0, 0, 0, 255, 255, 0], stream.Mask);
        // The byte overload stores the given values as they are, but its length must equal the
        // pixel count.
        stream.SetMask(new byte[] { 1, 1, 1, 1, 0, 0, 0, 0 });
        Assert.Equal([1, 1, 1, 1, 0, 0, 0, 0], stream.Mask);
        Assert.Throws<ArgumentException>(() => stream.SetMask(new byte[3]));

        // A resize drops the custom mask and the reference frame again.
        stream.Resolution = new Size(2, 2);
        Assert.Equal([255, 255, 255, 255], stream.Mask);
        Assert.IsType<EmptyFrame>(stream.ReferenceFrame);
    }

    [Fact]
    public void SensorBinningRoundsSizesToTheSteps()
    {
        // Sizes are rounded down to the steps: a height of 601 with a step of 4 becomes 600.
        var sensor = new ImageSensor("model", 12, 1000, 601, 4, 4, 1, 1, 3);
        Assert.Equal(new Size(1000, 600), sensor.Resolution);
        // Binning 3 divides the sensor size: 1000 / 3 = 333 rounds down to 332 for a width step of
        // 4, and 600 / 3 gives 200. Values outside 1 to the maximum of 3 are refused.
        sensor.Binning = 3;
        Assert.Equal((332, 200), (sensor.MaxWidth, sensor.MaxHeight));
        Assert.Equal(new Size(332, 200), sensor.Resolution);
        Assert.Throws<ArgumentOutOfRangeException>(() => sensor.Binning = 0);
        Assert.Throws<ArgumentOutOfRangeException>(() => sensor.Binning = 4);
    }

    [Fact]
    public void ConfigurationCarriesSettingsToAnotherSource()
    {
        var source = new StubCamera("left", Sensor(), 1) { ReverseX = true };
        var target = new StubCamera("right", Sensor(), 1);
        // The configuration copies the name and flip settings, and the target's stream is renamed
        // along with it.
        new CameraConfiguration(source).Apply(target);
        Assert.Equal(("left", true, false), (target.Name, target.ReverseX, target.ReverseY));
        Assert.Equal("left", target.Stream.Name);
    }

    [Fact]
    public void OlderCameraDeviceChecksRegionsAndRaisesLimits()
    {
        var camera = new StubCameraDevice(Sensor(), 1);
        var changed = new List<string>();
        camera.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        // ReadLimits raises change events for the three limits in this order.
        camera.ReadLimits(0.001, 2, 500);
        Assert.Equal(["MinExposureTime", "MaxExposureTime", "MaxFrameRate"], changed);
        Assert.Equal((0.001, 2.0, 500.0), (camera.MinExposureTime, camera.MaxExposureTime, camera.MaxFrameRate));

        camera.SetRegion(4, 2, 8, 4);
        Assert.Equal([new Rect(4, 2, 8, 4)], camera.Regions);
        // This device accepts only one region. Misaligned sizes fail as ArgumentException and
        // regions outside the sensor as ArgumentOutOfRangeException.
        Assert.Throws<ArgumentException>(() => camera.SetRegions([new Rect(0, 0, 4, 2), new Rect(8, 0, 4, 2)]));
        Assert.Throws<ArgumentException>(() => camera.SetRegion(0, 0, 6, 2));
        Assert.Throws<ArgumentOutOfRangeException>(() => camera.SetRegion(60, 0, 8, 2));
        Assert.Equal([new Rect(4, 2, 8, 4)], camera.Regions);
        camera.SetFullSize();
        Assert.Equal([new Rect(0, 0, 64, 32)], camera.Regions);

        // Without binning the background covers the full 64 * 32 sensor.
        Assert.Equal(64 * 32, camera.BackgroundImage.Length);
        Assert.Throws<InvalidOperationException>(() => camera.SetBackgroundImage(new ushort[5]));
        // After binning 2 the sensor is 32x16, so a background needs 512 values and a frame takes
        // 1024 bytes.
        camera.Sensor.Binning = 2;
        camera.SetBackgroundImage(new ushort[32 * 16]);
        Assert.Equal((32 * 16, 32 * 16 * 2), (camera.BackgroundImage.Length, camera.FrameSize));
    }

    [Fact]
    public void AcquisitionProgressCompletesOnlyAtExactlyHundred()
    {
        // Completion depends on ReadProgress being exactly 100: 99.999 is not enough, and
        // WriteProgress of 40 does not prevent it.
        var progress = new AcquisitionProgress("cam") { ReadProgress = 99.999, WriteProgress = 40, ReadMBps = 3 };
        Assert.False(progress.IsComplete);
        progress.ReadProgress = 100;
        Assert.True(progress.IsComplete);
        progress.Reset();
        Assert.Equal((0.0, 0.0, 0.0, false), (progress.ReadProgress, progress.WriteProgress, progress.ReadMBps, progress.IsComplete));
    }
}
