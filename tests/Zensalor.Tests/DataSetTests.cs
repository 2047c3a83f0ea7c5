/*
 * Tests saving, loading and importing of waveforms and datasets. Waveforms make a round trip
 * through their binary serializer, and damaged or foreign data is refused. An in-memory dataset is
 * checked for name de-duplication, tag and comment sharing, and change tracking, then saved as
 * JSON. Helper methods write whole dataset folders: one in the current JSON layout with TIFF, GSD,
 * raw and waveform files plus a JSON sidecar, and one in the legacy XML layout with CSV waveform
 * files. DataSetReader and the legacy reader then load these folders back. A last test converts
 * legacy image metadata into the current form.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Xml.Serialization;
using Zensalor.Core;
using Zensalor.Core.Analysis;
using Zensalor.Core.Drawing;
using Zensalor.Core.IO;
using Legacy = Zensalor.Core.Compatibility;

namespace Zensalor.Tests;

public class DataSetTests
{
    private static Waveform Wave(string name) => new(name, [1.5, -2, 3], 0.25, 0.001, new Range<double>(-5, 5));

    private static void WriteWaveform(string path, Waveform wave)
    {
        using var stream = File.Create(path);
        new WaveformSerializer().Write(stream, wave);
    }

    [Fact]
    public void WaveformFileKeepsEveryField()
    {
        using var folder = new TempFolder();
        // The non-ASCII name, the color and the millisecond timestamps check that text, ARGB
        // values and full date precision survive the round trip.
        var wave = Wave("trace µ");
        wave.Color = Color.FromArgb(0xFF102030);
        wave.DateCreated = new DateTime(2024, 5, 6, 7, 8, 9, 123);
        wave.DateModified = wave.DateCreated.AddHours(1);
        WriteWaveform(folder.File("w.dat"), wave);

        using var stream = File.OpenRead(folder.File("w.dat"));
        var read = new WaveformSerializer().Read(stream);
        Assert.Equal((wave.Name, wave.StartTime, wave.SamplingTime, wave.SaturationRange, wave.Id, wave.DateCreated, wave.DateModified, wave.Color),
            (read.Name, read.StartTime, read.SamplingTime, read.SaturationRange, read.Id, read.DateCreated, read.DateModified, read.Color));
        Assert.Equal(wave.Points, read.Points);
    }

    [Fact]
    public void WaveformReaderRefusesOtherDataAndShortFiles()
    {
        using var folder = new TempFolder();
        // A stream of zero bytes is refused even though it is long enough.
        Assert.Throws<FileFormatException>(() => new WaveformSerializer().Read(new MemoryStream(new byte[600])));
        WriteWaveform(folder.File("w.dat"), Wave("w"));
        var bytes = File.ReadAllBytes(folder.File("w.dat"));
        // Overwriting the four bytes at offset 40 with the value 100 must also make the reader
        // refuse the file.
        BitConverter.GetBytes(100).CopyTo(bytes, 40);
        Assert.Throws<FileFormatException>(() => new WaveformSerializer().Read(new MemoryStream(bytes)));
    }

    [Fact]
    public void DataSetRenamesSharesTagsAndTracksChanges()
    {
        var set = DataSet.Create("set");
        Waveform a = Wave("a"), b = Wave("a"), c = Wave("a"), d = Wave("d");
        set.Add(a);
        set.Add(b);
        set.Insert(0, c);
        // Each duplicate name gets the next free suffix in the order the items arrive, wherever
        // they are placed. b, added second, becomes "a (1)", and c, inserted at index 0 but added
        // third, becomes "a (2)".
        Assert.Equal(["a (2)", "a", "a (1)"], set.Items.Select(i => i.Name));
        // Adding an item sets its ParentId to the set, and tags and the comment set on the set
        // then show on every item.
        Assert.Equal(set.Id, b.ParentId);
        set.AddTag("t");
        set.Comment = "note";
        Assert.Contains("t", c.Tags);
        Assert.Equal("note", b.Comment);
        set.AddLogMessage("hello");
        // Each log line carries a prefix before " - " and the message, so only the end is checked.
        Assert.EndsWith(" - hello", Assert.Single(set.Log));
        set.Replace(b, d);
        set.Remove(a);
        Assert.Equal([c, d], set.Waveforms);

        var past = DateTime.Now.AddMinutes(-1);
        // With every save time after every modification time, and tracking not yet enabled, even a
        // new tag leaves the set without unsaved changes.
        set.DateModified = d.DateModified = c.DateModified = past;
        set.DateSaved = d.DateSaved = c.DateSaved = past.AddSeconds(1);
        set.AddTag("before tracking");
        Assert.False(set.UnsavedChangesExist);
        set.EnableChangeTracking();
        var e = Wave("e");
        e.DateModified = past;
        e.DateSaved = past.AddSeconds(1);
        // Once tracking is on, replacing an item counts as a change, even though the new item was
        // saved after its last modification.
        set.Replace(c, e);
        Assert.True(set.UnsavedChangesExist);
        set.DateModified = past;
        set.AddTag("after");
        Assert.True(set.UnsavedChangesExist);
        // A save time later than every change clears the flag.
        set.DateSaved = DateTime.Now.AddMinutes(1);
        Assert.False(set.UnsavedChangesExist);
        var raised = new List<string>();
        set.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        // Changing an item's modification time is seen by the set, which reports unsaved changes
        // and raises the property event.
        d.DateModified = DateTime.Now;
        Assert.True(set.UnsavedChangesExist);
        Assert.Contains(nameof(DataSet.UnsavedChangesExist), raised);

        using var folder = new TempFolder();
        File.WriteAllText(folder.File("set.json"), JsonSerializer.Serialize(set));
        // FromJson also records the path the set was read from.
        var loaded = DataSet.FromJson(folder.File("set.json"));
        Assert.Equal((set.Id, set.Name, set.Comment, folder.File("set.json")), (loaded.Id, loaded.Name, loaded.Comment, loaded.FilePath));
        Assert.Equal(set.Tags, loaded.Tags);
        Assert.Equal(set.Log, loaded.Log);
    }

    /// <summary>
    /// A dataset folder: S.TIF with its .roi, g.gsd, r.raw and w.dat with its .json sidecar.
    /// </summary>
    private static string WriteDataSetFolder(TempFolder folder, params string[] extraFiles)
    {
        // The same test sequence is written three times under different names, so each format can
        // later be compared against it.
        var sequence = TestData.Sequence();
        sequence.RegionsOfInterest.Add(new Point2D(1, 1));
        var fs = new FileSystem();
        new TiffWriter(fs).Write(folder.File("S.TIF"), sequence, [], null);
        new TiffWriter(fs).WriteROI(folder.File("S.TIF"), sequence);
        sequence.Name = "g";
        new GsdWriter(fs).Write(folder.File("g.gsd"), sequence, [], null);
        sequence.Name = "r";
        new RawWriter(fs).Write(folder.File("r.raw"), sequence, [], null);
        WriteWaveform(folder.File("w.dat"), Wave("w"));
        // The sidecar's name, id and creation date differ from the waveform file's own, and the
        // reader must take them from the sidecar.
        var sidecar = new FileMetadata { Id = Guid.NewGuid(), Name = "pressure", Tags = ["p"], Comment = "c", History = [], DateCreated = new DateTime(2020, 1, 1) };
        File.WriteAllText(folder.File("w.json"), JsonSerializer.Serialize(sidecar));

        var set = DataSet.Create("exp");
        // extraFiles are appended to the listed names without being written to disk.
        set.FileNames = ["S.TIF", "g.gsd", "r.raw", "w.dat", .. extraFiles];
        set.AddTag("shared");
        File.WriteAllText(folder.File("exp.json"), JsonSerializer.Serialize(set));
        return folder.File("exp.json");
    }

    [Fact]
    public void DataSetFolderOpensWithEveryItem()
    {
        using var folder = new TempFolder();
        var set = new DataSetReader().Open(WriteDataSetFolder(folder), null, default);

        // Four items: three image sequences and one waveform. Sequence [1] is the GSD file, whose
        // frames must equal the source sequence.
        Assert.Equal(4, set.Items.Count);
        Assert.Equal(3, set.ImageSequences.Count);
        Assert.Single(set.ImageSequences[0].RegionsOfInterest);
        TestData.AssertSameFrames(TestData.Sequence().ToList(), set.ImageSequences[1].ToList());
        var wave = Assert.Single(set.Waveforms);
        var sidecar = JsonSerializer.Deserialize<FileMetadata>(File.ReadAllText(folder.File("w.json")));
        Assert.Equal((sidecar.Name, sidecar.Id, sidecar.DateCreated), (wave.Name, wave.Id, wave.DateCreated));
        Assert.Contains("shared", wave.Tags);
        // Opening a folder, whether with full or virtual sequences, does not leave unsaved changes
        // behind.
        Assert.False(set.UnsavedChangesExist);

        var virtualSet = new DataSetReader { OpenImagesAsVirtual = true }.Open(folder.File("exp.json"), null, default);
        Assert.All(virtualSet.ImageSequences, s => Assert.IsType<VirtualImageSequence>(s));
        Assert.False(virtualSet.UnsavedChangesExist);
    }

    [Fact]
    public void DataSetWithMissingItemIsRefused()
    {
        using var folder = new TempFolder();
        var path = WriteDataSetFolder(folder, "missing.tif");
        // A listed file that is absent from the folder makes the whole open fail.
        Assert.Throws<FileNotFoundException>(() => new DataSetReader().Open(path, null, default));
    }

    private static string WriteLegacyDataSet(TempFolder folder, params string[] csvFiles)
    {
        var sequence = TestData.Sequence();
        sequence.Name = "exp_trial1";
        new TiffWriter(new FileSystem()).Write(folder.File("exp_trial1.TIF"), sequence, [], null);
        // The first CSV is named "exp.csv" and the later ones "exp2.csv", "exp3.csv", and so on.
        var csvNames = csvFiles.Select((_, i) => i == 0 ? "exp.csv" : $"exp{i + 1}.csv").ToList();
        for (var i = 0; i < csvFiles.Length; i++)
            File.WriteAllText(folder.File(csvNames[i]), csvFiles[i]);
        var legacy = new Legacy.DataSet
        {
            Name = "exp", Id = Guid.NewGuid(), DateCreated = new DateTime(2019, 3, 4), Comment = "old",
            Log = ["started"], FileList = ["exp_trial1.TIF", .. csvNames], Tags = [new Legacy.Tag { Name = "mouse" }, new Legacy.Tag { Name = "V1" }]
        };
        // Only w1 gets a creation date, which the import must keep on the converted waveform.
        legacy.Waveforms.Add(new Legacy.Waveform { Name = "w1", SamplingTime = 0.5, SaturationRange = new Range<double>(-1, 1), DateCreated = new DateTime(2018, 11, 20, 9, 15, 31) });
        legacy.Waveforms.Add(new Legacy.Waveform { Name = "w2", SamplingTime = 0.5, SaturationRange = new Range<double>(-1, 1) });
        using var stream = File.Create(folder.File("exp.xml"));
        new XmlSerializer(typeof(Legacy.DataSet)).Serialize(stream, legacy);
        return folder.File("exp.xml");
    }

    [Fact]
    public void LegacyDataSetImportsImagesWaveformsAndLog()
    {
        using var folder = new TempFolder();
        // The header "t,w1,,w2," has five fields. Empty cells are skipped, so w1 gets 1.5 and 2.5,
        // while w2 gets only -1 because its second row is empty.
        var path = WriteLegacyDataSet(folder, "t,w1,,w2,\n0,1.5,,-1,\n0.5,2.5,,,\n");
        var set = new Legacy.DataSetReader().Open(path);

        // The image name loses the "exp_" prefix of the dataset name.
        Assert.Equal("trial1", Assert.Single(set.ImageSequences).Name);
        Assert.Equal([[1.5, 2.5], [-1.0]], set.Waveforms.Select(w => w.Points));
        Assert.Equal(["w1", "w2"], set.Waveforms.Select(w => w.Name));
        Assert.Equal(("exp", "old", new DateTime(2019, 3, 4)), (set.Name, set.Comment, set.DateCreated));
        Assert.Equal(["started"], set.Log);
        // The set's comment is copied onto each imported waveform.
        Assert.Equal("old", set.Waveforms[0].Comment);
        Assert.Equal(new DateTime(2018, 11, 20, 9, 15, 31), set.Waveforms[0].DateCreated);
        Assert.All(set.Items, i => Assert.Equal(set.Id, i.ParentId));

        // Metadata-only conversion loads no items but keeps the file list, the id and the tags.
        var metadataOnly = Legacy.DataSetReader.ConvertMetadata(path);
        Assert.Empty(metadataOnly.Items);
        Assert.Equal(["exp_trial1.TIF", "exp.csv"], metadataOnly.FileNames);
        Assert.Equal(set.Id, metadataOnly.Id);
        Assert.Equal((true, true), (set.Tags.SetEquals(["V1", "mouse"]), metadataOnly.Tags.SetEquals(["V1", "mouse"])));
    }

    [Fact]
    public void LegacyCsvWithWrongColumnCountIsRefused()
    {
        using var folder = new TempFolder();
        // The data row has four fields against a five-field header, so the import fails.
        var path = WriteLegacyDataSet(folder, "t,w1,,w2,\n0,1.5,,-1\n");
        Assert.Throws<FormatException>(() => new Legacy.DataSetReader().Open(path));
    }

    [Fact]
    public void LegacyCsvFilesGiveTheirOwnWaveformsWhateverTheCulture()
    {
        using var folder = new TempFolder();
        // Each CSV yields its own pair of waveforms, in file order and then column order. Under
        // de-DE, where the comma is the decimal separator, the numbers must still parse as 1.5 and
        // -1.
        var path = WriteLegacyDataSet(folder, "t,w1,,w2,\n0,1.5,,-1,\n", "t,w1,,w2,\n0,2.5,,-2,\n");
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var set = new Legacy.DataSetReader().Open(path);
            Assert.Equal([[1.5], [-1.0], [2.5], [-2.0]], set.Waveforms.Select(w => w.Points));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void LegacyImageMetadataConverts()
    {
        // The conversion maps FrameRate 500 to a sampling time of 1 / 500 = 0.002, StartTime to
        // StartDelay, the "Gain mode" string tag to Image.Mode, and PixelSize and PixelSizeY to
        // the calibration scale.
        var legacy = new Legacy.ImageSequenceMetadata { Name = "old", CameraModel = "cam" };
        legacy.Acquisition.FrameRate = 500;
        legacy.Acquisition.NumberOfFrames = 7;
        legacy.Acquisition.StartTime = 2;
        legacy.Image.Width = 8;
        legacy.Image.Height = 6;
        legacy.Image.PixelSize = 0.1;
        legacy.Image.PixelSizeY = 0.2;
        legacy.Image.Regions.Add(new ImageROI(0, 2, 8, 4));
        legacy.Signals.NumberOfChannels = 2;
        legacy.StringTags.Add(new SerializableKeyValuePair<string, string>("Gain mode", "High"));
        legacy.OperationHistory.Add("crop");
        using var xml = new MemoryStream();
        new XmlSerializer(typeof(Legacy.ImageSequenceMetadata)).Serialize(xml, legacy);

        // A UTF-8 preamble is put in front of the XML, so FromByteArray is checked with a byte
        // order mark present.
        var converted = Legacy.ImageSequenceMetadata.FromByteArray([.. Encoding.UTF8.Preamble, .. xml.ToArray()]).Convert();
        Assert.Equal((legacy.Id, "old", 7, 2.0, 0.002, "High", "cam", 2), (converted.Id, converted.Name, converted.Acquisition.FrameCount,
            converted.Acquisition.StartDelay, converted.Image.SamplingTime, converted.Image.Mode, converted.Image.CameraModel, converted.Signals.NumberOfChannels));
        Assert.Equal([new Zensalor.Core.Drawing.Rectangle(0, 2, 8, 4)], converted.Image.Regions);
        Assert.Equal(new ImageScale(0.1, 0.2), converted.Calibration.Scale);
        Assert.Equal(["crop"], converted.History);
        Assert.True(converted.IsValid());
    }
}
