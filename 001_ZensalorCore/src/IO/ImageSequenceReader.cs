/*
 * Abstract base for readers that load an image sequence and its metadata from one file. Create
 * picks the concrete reader by file extension. The constructor requires the file to exist and sets
 * Metadata once: from a same-named .json file beside it when that file parses, otherwise from the
 * derived reader's ReadEmbeddedMetadata. Derived readers then use Metadata for sizes and frame
 * counts when serving frames, the background, pixel signals and embedded analog signals.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;

using Zensalor.Core.Drawing;


namespace Zensalor.Core.IO
{
   public abstract class ImageSequenceReader
   {
      protected readonly string _filePath;


   #region Constructors
      protected ImageSequenceReader(string filePath)
      {
         if (!File.Exists(filePath))
            throw new FileNotFoundException();

         _filePath = filePath;
         // ReadEmbeddedMetadata runs from here, before the derived constructor body.
         Metadata = ReadJsonMetadata(filePath) ?? ReadEmbeddedMetadata();
      }

   #region Static methods
      /// <summary>
      /// 指定したファイル形式に対応した画像再生クラスのインスタンスを生成する。
      /// </summary>
      /// <param name="filePath">開く画像ファイルのパス。</param>
      /// <returns>生成された画像再生クラスのインスタンス。</returns>
      public static ImageSequenceReader Create(string filePath)
      {
         ImageSequenceReader reader;

         // The match ignores case, so "A.GSD" selects GSDReader; any unlisted extension throws
         // ArgumentException.
         switch (Path.GetExtension(filePath).ToLowerInvariant())
         {
            case ".raw":
               reader = new RawReader(filePath); break;
            case ".tif":
            case ".tiff":
               reader = new TiffReader(filePath); break;
            case ".gsd":
               reader = new GSDReader(filePath); break;
            default:
               throw new ArgumentException("Unknown image file extension.");
         }

         return reader;
      }

      public static string[] KnownExtensions
      {
         // Returns a new array on each get, listing the same extensions that Create accepts.
         get { return new string[] { ".raw", ".tif", ".tiff", ".gsd" }; }
      }
   
   #endregion
   #endregion


   #region Properties
      public ImageSequenceMetadata Metadata { get; private set; }


      public string FilePath
      {
         get { return _filePath; }
      }
   
   #endregion


   #region Public methods
      public CameraInfo GetCameraInfo()
      {
         return Metadata.Image;
      }


      public AcquisitionInfo GetAcquisitionCount()
      {
         return Metadata.Acquisition;
      }


      public abstract Frame GetReference();


      public abstract Frame GetBackground();


      public abstract ImageSequence Open(IProgress<double> progress, CancellationToken cancelToken);


      public abstract Frame GetFrame(int index);


      /// <summary>
      /// GSDReader reads the fourth argument as the number of frames to read, starting at
      /// startFrame.
      /// </summary>
      public abstract void GetPixelSignal(int x, int y, int startFrame, int endFrame, Span<double> buffer, IProgress<double> progress, CancellationToken cancelToken);


      /// <summary>
      /// When implemented in a derived class, obtain a list of analog signals embedded in the image sequence file.
      /// </summary>
      public abstract List<Signal> GetEmbeddedSignals();

      
      /// <summary>
      /// Called from the base constructor only when no usable .json sidecar exists, so it must not
      /// rely on state set in a derived constructor body.
      /// </summary>
      protected abstract ImageSequenceMetadata ReadEmbeddedMetadata();
      
      
      private static ImageSequenceMetadata ReadJsonMetadata(string path)
      {
         // For "data/run1.gsd" this yields "data/run1.json"; a path with no directory part yields
         // just "run1.json".
         string jsonPath = Path.Combine(
            Path.GetDirectoryName(path) ?? "",
            Path.GetFileNameWithoutExtension(path) + ".json"
         );

         if (!File.Exists(jsonPath)) return null;

         using (var file = File.Open(jsonPath, FileMode.Open, FileAccess.Read, FileShare.Read))
         {
            try
            {
               return JsonSerializer.Deserialize<ImageSequenceMetadata>(file);
            }
            catch (Exception)
            {
               // Malformed JSON returns null, so the constructor falls back to the embedded
               // metadata instead of failing.
               return null;
            }
         }
      }
#endregion
   }
}
