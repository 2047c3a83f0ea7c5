/*
 * Loads a data set from its JSON description, then opens each listed data file from the same
 * directory and adds the results to the set. Image files go through an image sequence reader: they
 * are either read in full or wrapped as virtual, and may have a .roi sidecar holding regions. The
 * first four bytes of a .dat file give its type, and only waveforms are read, with an optional
 * .json sidecar for metadata. A missing or failing data file aborts the whole open, while a bad
 * sidecar is skipped.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Zensalor.Core.Analysis;

namespace Zensalor.Core.IO;

public class DataSetReader
{
    /// <summary>
    /// Compared against a lowercased extension, so entries must stay lowercase; a file named
    /// scan.TIF still matches .tif.
    /// </summary>
    private readonly string[] _supportedImageExtensions = { ".tiff", ".tif", ".gsd", ".raw" };

    public bool OpenImagesAsVirtual { get; set; }

    public DataSet Open(string filePath, IProgress<double> progress, CancellationToken cancelToken)
    {
        if (!File.Exists(filePath))
            throw new FileNotFoundException();

        var dataSet = DataSet.FromJson(filePath);
        dataSet.FilePath = filePath;

        var dir = Path.GetDirectoryName(filePath);
        var fileInfo = new FileInfo(filePath);
        dataSet.IsReadOnly = fileInfo.IsReadOnly;
        dataSet.IsVirtual = OpenImagesAsVirtual;

        foreach (var fileName in dataSet.FileNames)
        {
            var imgFilePath = Path.Combine(dir, fileName);

            if (!File.Exists(imgFilePath))
                throw new FileNotFoundException("Cannot find " + fileName + ".");

            try
            {
                var ext = Path.GetExtension(imgFilePath).ToLowerInvariant();
                // Extensions outside the image list and .dat leave item null, so such entries are
                // skipped silently rather than rejected.
                IData item = null;
                if (_supportedImageExtensions.Contains(ext))
                {
                    item = OpenImgFile(imgFilePath, progress, cancelToken);
                }
                else if (ext == ".dat")
                {
                    item = OpenDatFile(imgFilePath, progress);
                }

                // Null also comes back from a cancelled image read or a .dat file that is not a
                // waveform; neither is added.
                if (item is not null)
                {
                    item.FilePath = imgFilePath;
                    dataSet.Add(item);
                }
            }
            catch (Exception e)
            {
                // The failure is traced and rethrown, so one bad file ends the open and no partly
                // built set is returned.
                System.Diagnostics.Trace.WriteLine("Failed to read " + fileName + " :\n" + e.Message);
                throw;
            }
        }

        // Enabled only after every Add call; DateSaved then records the load time.
        dataSet.EnableChangeTracking();
        dataSet.DateSaved = DateTime.Now;
        return dataSet;
    }

    private ImageSequence OpenImgFile(string filePath, IProgress<double> progress, CancellationToken cancelToken)
    {
        var seqReader = ImageSequenceReader.Create(filePath);
        // In virtual mode neither pixels nor regions are read here.
        if (OpenImagesAsVirtual)
            return new VirtualImageSequence(seqReader);

        var img = seqReader.Open(progress, cancelToken);

        // A cancelled read yields null, which Open treats as nothing to add; the loop still goes
        // on to later files.
        if (cancelToken.IsCancellationRequested)
            return null;

        try
        {
            // Regions sit beside the image under the same base name, a.tif with a.roi; any failure
            // reading them leaves the image without regions instead of failing the load.
            var metaFilePath = Path.ChangeExtension(filePath, ".roi");
            if (File.Exists(metaFilePath))
            {
                using var stream = File.OpenRead(metaFilePath);
                img.RegionsOfInterest = ShapeCollection.FromStream(stream);
            }
        }
        catch (Exception)
        {
            // Ignore
        }

        return img;
    }

    private static IData OpenDatFile(string filePath, IProgress<double> progress)
    {
        // Any other type, including UNKNOWN from an unreadable header, returns null.
        if (ReadDatFileType(filePath) == DataTypes.WAVEFORM)
        {
            using var stream = File.OpenRead(filePath);
            var data = new WaveformSerializer().Read(stream, progress);

            // The sidecar shares the base name, so run1.dat pairs with run1.json.
            var jsonPath = Path.Combine(
                Path.GetDirectoryName(filePath) ?? "",
                Path.GetFileNameWithoutExtension(filePath) + ".json");

            if (File.Exists(jsonPath))
            {
                try
                {
                    using var jsonStream = File.OpenRead(jsonPath);
                    var metaData = JsonSerializer.Deserialize<FileMetadata>(jsonStream);
                    if (metaData is not null)
                    {
                        data.Id = metaData.Id;
                        data.Name = metaData.Name;
                        data.Tags = metaData.Tags;
                        data.Comment = metaData.Comment;
                        data.History = metaData.History;
                        data.DateCreated = metaData.DateCreated;
                    }

                    // Reached only if the sidecar was read without an exception, so DateSaved
                    // stays unset when reading fails.
                    if (data is IMutableData mutableData)
                        mutableData.DateSaved = DateTime.Now;
                }
                catch (Exception)
                {
                   // Ignore.
                }
            }
            else
            {
                // Without a sidecar the name falls back to the file name minus extension, run1 for
                // run1.dat.
                data.Name = Path.GetFileNameWithoutExtension(filePath);
            }

            return data;
        }

        return null;
    }

    /// <summary>
    /// Reads the first four bytes as a little-endian Int32; a file shorter than four bytes or one
    /// that cannot be opened maps to UNKNOWN instead of throwing.
    /// </summary>
    private static DataTypes ReadDatFileType(string filePath)
    {
        try
        {
            using var stream = File.OpenRead(filePath);
            using var reader = new BinaryReader(stream);
            return (DataTypes)reader.ReadInt32();
        }
        catch (Exception)
        {
            return DataTypes.UNKNOWN;
        }
    }
}
