// Builds a small image sequence, writes it as TIFF, GSD and RAW, reads the files back and shows
// the analysis, file picking and progress parts at work.
using Zensalor.Core;
using Zensalor.Core.Analysis;
using Zensalor.Core.IO;
using Zensalor.Core.Pipes;
using Zensalor.Framework.ViewModel;
using Rect = Zensalor.Core.Drawing.Rectangle;

if (args.Length == 0)
{
    Console.Error.WriteLine("Usage: Zensalor.Example <output folder>");
    return 1;
}

var folder = Directory.CreateDirectory(args[0]).FullName;
const int width = 16, height = 8, frameCount = 4, bitDepth = 14;
const double samplingTime = 0.001;

// 1. A bright spot moving right across a dim 16x8 image, in one region.
var region = new Rect(0, 0, width, height);
var metadata = new ImageSequenceMetadata
{
    Name = "spot",
    Image = new CameraInfo { Width = width, Height = height, BitDepth = bitDepth, SamplingTime = samplingTime, Regions = [region] }
};
var sequence = ImageSequence.FromMetadata(metadata);
for (var f = 0; f < frameCount; f++)
{
    var pixels = new ushort[width * height];
    Array.Fill(pixels, (ushort)1000);
    for (var y = 3; y <= 4; y++)
        for (var x = 2 + 3 * f; x <= 3 + 3 * f; x++)
            pixels[y * width + x] = 12000;
    sequence.Add(new Frame(pixels, bitDepth, width, height, [region]));
}
sequence.Background = new EmptyFrame(width, height, bitDepth);
sequence.ReferenceFrame = sequence[0].DeepCopy();
sequence.RegionsOfInterest.Add(new Circle(8, 4, new Point2D(10, 4)) { Name = "centre" });

// 2. The sequence as .tif, .gsd (with an analog channel sampled 20 times a frame) and .raw.
var analog = new Waveform("stimulus",
    Enumerable.Range(0, frameCount * 20).Select(i => Math.Sin(i * Math.PI / 10)).ToArray(),
    0, samplingTime / 20, new Range<double>(-1, 1));
var fileSystem = new FileSystem();
// Each file gets a name of its own, as each writes a .json sidecar named after it.
var files = new[] { (ImageFormats.TIFF, "spot.tif"), (ImageFormats.GSD, "spot_gsd.gsd"), (ImageFormats.RAW, "spot_raw.raw") };
foreach (var (format, name) in files)
{
    var path = Path.Combine(folder, name);
    ImageSequenceWriter.Create(format, fileSystem).Write(path, sequence, [analog], null);
    Console.WriteLine($"Wrote {Path.GetFileName(path)}");
}
ImageSequenceWriter.Create(ImageFormats.TIFF, fileSystem).WriteROI(Path.Combine(folder, "spot.tif"), sequence);
Console.WriteLine($"Wrote spot.roi with {sequence.RegionsOfInterest.Count} region of interest");

// 3. Each file read back.
foreach (var (format, name) in files)
{
    var reader = ImageSequenceReader.Create(Path.Combine(folder, name));
    var read = reader.Open(null, default);
    var signal = new double[read.Count];
    reader.GetPixelSignal(5, 3, 0, read.Count, signal, null, default);
    Console.WriteLine($"{name}: {read.Width}x{read.Height}, {read.BitDepth}-bit, {read.Count} frames, " +
                      $"pixel (5,3): {string.Join(" ", signal)}");
    if (format == ImageFormats.GSD)
        Console.WriteLine($"{name} analog channel: {reader.GetEmbeddedSignals()[0].Length} samples");
}

// 4. The histogram of frame 0.
Console.WriteLine("Histogram of frame 0:");
Console.Write(Histogram.FromBinCount(sequence[0], 8).ToCsv());

// 5. The image files in the output folder.
var picker = new FilePicker(folder, ".tif", ".gsd", ".raw");
Console.WriteLine($"Image files in {picker.SelectedDirectory.FullName}:");
foreach (var entry in picker.DirectoryContents.OrderBy(e => e.Name))
    Console.WriteLine($"  {entry.Name}");

// 6. A progress window model run to 100.
var progress = new Progress<double>();
var progressView = new ProgressViewModel("Saving", false, progress);
using var closed = new ManualResetEventSlim();
progressView.RequestClose += (_, _) => closed.Set();
for (var p = 25; p <= 100; p += 25)
    ((IProgress<double>)progress).Report(p);
closed.Wait(TimeSpan.FromSeconds(10));
Console.WriteLine($"Progress complete: {progressView.IsComplete}, asked to close: {closed.IsSet}");
return 0;
