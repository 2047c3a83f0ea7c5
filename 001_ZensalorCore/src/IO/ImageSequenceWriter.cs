using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

using Zensalor.Core.Analysis;

namespace Zensalor.Core.IO
{
   public abstract class ImageSequenceWriter
   {
      protected readonly IFileSystem _fs;


   #region Constructors
      /// <summary>
      /// Static factory constructor that create an instance of a writer base on image format.
      /// </summary>
      /// <param name="imageFormat">Image seqeunce file format to write to.</param>
      /// <returns></returns>
      public static ImageSequenceWriter Create(ImageFormats imageFormat, IFileSystem fs)
      {
         // Unknown formats throw NotSupportedException.
         if (fs == null) throw new ArgumentNullException(nameof(fs));

         switch (imageFormat)
         {
            case ImageFormats.RAW:
               return new RawWriter(fs);
            case ImageFormats.GSD:
               return new GsdWriter(fs);
            case ImageFormats.TIFF:
               return new TiffWriter(fs);
            default:
               throw new NotSupportedException();
         }
      }

      /// <summary>
      /// Initializing constructor for specifying a custom file system to write to.
      /// </summary>
      /// <param name="fs">A file system to write to.</param>
      protected ImageSequenceWriter(IFileSystem fs)
      {
         // Every writer needs a file system. The parameterless constructor supplies a default
         // FileSystem.
         _fs = fs ?? throw new ArgumentNullException(nameof(fs));
      }

      /// <summary>
      /// Constructor that sets the default file system to write to.
      /// </summary>
      protected ImageSequenceWriter() : this(new FileSystem()) { }
   #endregion


   #region Public methods
      /// <summary>
      /// Write the specified image sequence to the specified file path.
      /// </summary>
      /// <param name="filePath">File path to the output file.</param>
      /// <param name="images">Image sequence to write.</param>
      /// <param name="signals">Analog signals to write.</param>
      /// <param name="progress"></param>
      /// <param name="cancelToken"></param>
      public abstract void Write(string filePath, ImageSequence images, IEnumerable<Waveform> signals,
         IProgress<double> progress, CancellationToken cancelToken = default);


      /// <summary>
      /// Write image sequence metadata to a separate text file.
      /// </summary>
      /// <param name="dataFilePath">Image sequence file to get an image sequence metadata from.</param>
      /// <param name="metadata">Metadata instance to write.</param>
      public void WriteMetadataFile(string dataFilePath, ImageSequenceMetadata metadata)
      {
         // The .json goes beside the data file under the same base name. ImageSequenceReader
         // prefers this file over the embedded metadata when opening.
         string imageInfoPath= Path.ChangeExtension(dataFilePath, ".json");

         using (Stream file = _fs.FileCreate(imageInfoPath))
         {
            var options = new JsonSerializerOptions { WriteIndented = true };
            JsonSerializer.Serialize(file, metadata, options);
         }
      }


      public void WriteROI(string dataFilePath, ImageSequence images)
      {
         // The .roi file beside the data file holds the sequence's regions of interest as a
         // serialized shape collection.
         string roipath = Path.ChangeExtension(dataFilePath, ".roi");

         using (Stream file = _fs.FileCreate(roipath))
         {
            var shapes = new ShapeCollection(images.RegionsOfInterest);
            file.Write(shapes.ToByteArray());
         }
      }
   #endregion
   }
}
