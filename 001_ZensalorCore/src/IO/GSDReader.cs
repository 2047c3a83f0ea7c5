using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using Zensalor.Core.Drawing;

namespace Zensalor.Core.IO
{
   /// <summary>
   /// Image sequence reader for reading (*.gsd) format image data.
   /// </summary>
   public class GSDReader : ImageSequenceReader
   {
      /// <summary>
      /// Form info of the open file. An nDataXsize of zero means it has not been read yet. It is
      /// only filled by ReadEmbeddedMetadata, which the base constructor calls only when no .json
      /// sidecar exists.
      /// </summary>
      private GsdFormInfo _formInfo;
      /// <summary>
      /// Byte offset of the reference frame: a 256-byte lead-in, 72 bytes of form info, 20 of aux
      /// info and 624 of control info, 972 in all. It must equal the offset GsdWriter writes the
      /// reference frame to.
      /// </summary>
      private const int _refImageOffset = 256 + 20 + 624 + 72;

#region Constructors
      /// <summary>
      /// Constructor that initializes an instance with a GSD file path.
      /// </summary>
      /// <param name="filePath">File path to the GSD file.</param>
      public GSDReader(string filePath) : base(filePath) { }
#endregion


      /// <summary>
      /// Return all frames in the GSD file as an image sequence.
      /// </summary>
      /// <returns>An image sequence containing all frames of this file.</returns>
      public override ImageSequence Open(IProgress<double> progress, CancellationToken cancelToken)
      {
         // Returns null rather than throwing if the file has gone since construction.
         if (!File.Exists(_filePath))
            return null;

         var images = ImageSequence.FromMetadata(Metadata);
         // GetBackground loads the form info when it is missing. ReadFrames below depends on that
         // form info, so this call must stay before ReadFrames. Background and ReferenceFrame are
         // two separate reads of the same stored frame.
         images.Background = GetBackground();
         images.ReferenceFrame = GetBackground();

         using (FileStream file = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
         {
            int bitDepth = Metadata.Image.BitDepth;
            int width = Metadata.Image.Width;
            int height = Metadata.Image.Height;

            var frameArray = ReadFrames(file, _refImageOffset, Metadata.Acquisition.FrameCount, progress, cancelToken);
            // On cancellation the frames not yet read are still zero, so nothing partial is
            // returned.
            if (cancelToken.IsCancellationRequested)
               return null;

            for (int f = 0; f < frameArray.Length; ++f)
            {
               images.Add(new Frame(frameArray[f], bitDepth, width, height, Metadata.Image.Regions));
            }
         }

         images.FilePath = _filePath;
         images.DateSaved = DateTime.Now;

         return images;
      }

      
      /// <summary>
      /// Read a raw image frame at a specified frame index.
      /// </summary>
      /// <param name="frameIndex">The index of a frame to read.</param>
      /// <returns>The requested frame at frameIndex, or null if this image sequence contains no frames.</returns>
      public override Frame GetFrame(int frameIndex)
      {
         if (!File.Exists(_filePath) || frameIndex >= Metadata.Acquisition.FrameCount)
            return null;

         // The form info is read with the embedded metadata, which a .json sidecar skips.
         if (_formInfo.nDataXsize == 0)
            ReadEmbeddedMetadata();

         using (FileStream file = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
         {
            int bitDepth = Metadata.Image.BitDepth;
            int width = Metadata.Image.Width;
            int height = Metadata.Image.Height;
            
            // Difference frame n follows the reference frame and n earlier difference frames.
            // Example: a 256 x 256 data frame is 131072 bytes, so frame 2 starts at 972 + 131072 *
            // 3 = 394188.
            long offset = _refImageOffset;
            ushort[] refFrame = ReadFrame(file, offset);
            long frameSize = _formInfo.nDataXsize * _formInfo.nDataYsize * 2;
            short[] diff = ReadDiff(file, offset + frameSize * (frameIndex + 1));

            // The sum is cast back to 16 bits, so a negative difference lowers the reference
            // value.
            for (int i = 0; i < refFrame.Length; i++)
               refFrame[i] = (ushort) (refFrame[i] + diff[i]);

            return new Frame(refFrame, bitDepth, width, height, Metadata.Image.Regions);
         }
      }


      /// <summary>
      /// Read and return the background image.
      /// </summary>
      /// <returns>An 8- or 16-bit background frame.</returns>
      public override Frame GetBackground()
      {
         if (Metadata == null)
            return null;

         // ReadFrame needs the form info, which is absent when the metadata came from the sidecar.
         if (_formInfo.nDataXsize == 0)
            ReadEmbeddedMetadata();
            
         int width = Metadata.Image.Width;
         int height = Metadata.Image.Height;
         
         using (FileStream file = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
         {
            ushort[] backgroundPixels = ReadFrame(file, _refImageOffset);
            
            // The background carries no regions, unlike frames from GetFrame and Open.
            return new Frame(backgroundPixels, Metadata.Image.BitDepth, width, height, null);
         }
      }


      /// <summary>
      /// Read and return the reference image.
      /// </summary>
      /// <returns></returns>
      public override Frame GetReference()
      {
         // GSD stores a single reference frame, and it is returned both as background and as
         // reference.
         return GetBackground();
      }


      /// <summary>
      /// Read the signal of a single pixel over a range of frames.
      /// </summary>
      /// <param name="x">Horizontal position of the pixel.</param>
      /// <param name="y">Vertical position of the pixel.</param>
      /// <param name="startFrame">Index of the first frame to read.</param>
      /// <param name="frameCount">Number of frames to read.</param>
      /// <param name="buffer">Buffer that receives the pixel values.</param>
      /// <param name="progress"></param>
      /// <param name="cancelToken"></param>
      public override void GetPixelSignal(int x, int y, int startFrame, int frameCount, Span<double> buffer, IProgress<double> progress, CancellationToken cancelToken)
      {
         // This call is made only to fill _formInfo. The metadata it returns is discarded.
         if (_formInfo.nDataXsize == 0)
            ReadEmbeddedMetadata();

         // Any exception, including reading past the end of the file, ends silently. The buffer is
         // then filled only up to the frame reached.
         try
         {
            // Pixel offset inside the stored data frame, counting the skipped border. Example:
            // nDataXsize 256, nLeftSkip 8, nTopSkip 4, x 3, y 2 gives (2 + 4) * 256 + 3 + 8 = 1547
            // pixels, or 3094 bytes.
            int offset = (y + _formInfo.nTopSkip) * _formInfo.nDataXsize + x + _formInfo.nLeftSkip;
            using (var file = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new BinaryReader(file))
            {
               long frameSize = _formInfo.nDataXsize * _formInfo.nDataYsize * 2;
               
               file.Seek(_refImageOffset + offset * 2, SeekOrigin.Begin);
               // The reference value is read once, and each frame adds its signed difference to
               // it.
               ushort baseSig = reader.ReadUInt16();

               int bufIndex = 0;
               // buffer must hold at least frameCount values, written from index 0.
               for (int f = startFrame; f < startFrame + frameCount; f++)
               {
                  file.Seek(_refImageOffset + frameSize * (f + 1) + offset * 2, SeekOrigin.Begin);
                  short shortData = reader.ReadInt16();
                  buffer[bufIndex++] = baseSig + shortData;

                  progress?.Report(100d * (f - startFrame + 1) / frameCount);
                  // Breaking on cancellation leaves the rest of the buffer untouched.
                  if (cancelToken.IsCancellationRequested) break;
               }
            }
         }
         catch (Exception) { }
      }


      /// <summary>
      /// Read signals stored in the GSD file.
      /// </summary>
      /// <returns></returns>
      /// <remarks>
      /// Only implemented supports MC05.
      /// </remarks>
      public override List<Signal> GetEmbeddedSignals()
      {
         var signals = new List<Signal>();

         // Returns an empty list when there are no channels or on any exception.
         try
         {
            int channels = Metadata.Signals.NumberOfChannels;
            if (channels == 0)
               return signals;

            if (_formInfo.nDataXsize == 0)
               ReadEmbeddedMetadata();
                  
            long frameSize = _formInfo.nDataXsize * _formInfo.nDataYsize * 2;
            int frameCount = Metadata.Acquisition.FrameCount;
            int samples = Metadata.Signals.NumberOfSamples;
            double samplingTime = Metadata.Signals.SamplingTime;
            double startTime = Metadata.Signals.StartTime;
            
            using (FileStream file = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
               // Signals follow the last difference frame. Example: 100 frames of 131072 bytes put
               // them at 972 + 101 * 131072 = 13239244.
               long pos = _refImageOffset + (frameCount + 1) * frameSize;
               file.Seek(pos, SeekOrigin.Begin);
               
               var buffer = new byte[samples * 2];
               // Channels are stored one after another, each as NumberOfSamples 16-bit values. The
               // byte buffer is reused, since every channel is copied into its own array.
               for (int ch = 0; ch < channels; ++ch)
               {
                  file.Read(buffer, 0, samples * 2);
                  var points = new ushort[samples];
                  Buffer.BlockCopy(buffer, 0, points, 0, buffer.Length);
                  signals.Add(
                     new Signal(points, samplingTime, startTime, SignalFormats.MC05)
                  );
               }
            }
         }
         catch (Exception) { }

         return signals;
      }


      /// <summary>
      /// Create an image sequence metadata.
      /// </summary>
      /// <returns></returns>
      protected override ImageSequenceMetadata ReadEmbeddedMetadata()
      {
         // Besides building the metadata, this fills _formInfo. An InvalidOperationException
         // raised while reading is reported as a FileFormatException. The FileFormatException
         // thrown below passes through unchanged.
         var metadata = new ImageSequenceMetadata { Name = Path.GetFileNameWithoutExtension(_filePath) };

         using (FileStream file = File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
         {
            // Read about in the format in the GSD specification.
            try
            {
               // Form info starts at byte 256 and the aux info follows it directly, so the two
               // reads must stay in this order.
               file.Seek(256, SeekOrigin.Begin);

               byte[] data = new byte[72];
               file.Read(data, 0, 72);
               _formInfo = NativeMethods.StructFromBytes<GsdFormInfo>(data);

               // Rejects non-positive sizes, negative skips and a displayed area that overruns the
               // data frame. The row copies in ReadFrame and ReadDiff rely on these limits.
               if (_formInfo.nDataXsize <= 0 || _formInfo.nDataYsize <= 0 ||
                   _formInfo.nImgXsize <= 0 || _formInfo.nImgYsize <= 0 ||
                   _formInfo.nLeftSkip < 0 || _formInfo.nTopSkip < 0 ||
                   _formInfo.nLeftSkip + _formInfo.nImgXsize > _formInfo.nDataXsize ||
                   _formInfo.nTopSkip + _formInfo.nImgYsize > _formInfo.nDataYsize)
                  throw new FileFormatException("Invalid image size in metadata.");

               byte[] auxData = new byte[20];
               file.Read(auxData, 0, 20);
               GsdAuxInfo auxInfo = NativeMethods.StructFromBytes<GsdAuxInfo>(auxData);

               // If parsing fails, DateCreated stays unset. The format matches the one GsdWriter
               // writes.
               if (DateTime.TryParseExact(_formInfo.chDate, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                  metadata.DateCreated = time;
                  
               // dSampleTime is in ms, so dividing by 1000 gives seconds: 0.5 ms becomes 0.0005 s.
               // Bit depth is always taken as 14.
               metadata.Image = new CameraInfo
               {
                  Width = _formInfo.nImgXsize,
                  Height = _formInfo.nImgYsize,
                  BitDepth = 14,
                  Regions = new Drawing.Rectangle[]
                  {
                     new Drawing.Rectangle(0, 0, _formInfo.nImgXsize, _formInfo.nImgYsize)
                  },
                  SamplingTime = _formInfo.dSampleTime / 1000.0,
                  ExposureTime = _formInfo.dSampleTime / 1000.0
               };
               
               metadata.Acquisition = new AcquisitionInfo
               {
                  FrameCount = _formInfo.nFrameSize
               };
               
               // Example: 1000 frames at an nRate of 20 give 20000 samples per channel, spaced
               // 0.0005 / 20 = 0.000025 s apart.
               metadata.Signals = new SignalInfo
               {
                  NumberOfChannels = auxInfo.nChanNum,
                  // nRate samples a frame for each channel.
                  NumberOfSamples = _formInfo.nFrameSize * auxInfo.nRate,
                  SamplingTime = metadata.Image.SamplingTime / auxInfo.nRate,
                  BitDepth = 14
               };

            }
            catch (InvalidOperationException) { throw new FileFormatException("Invalid metadata format."); }
         }

         return metadata;
      }

//--------------------------------------------------
// GSD file format imaging information table
//--------------------------------------------------
// Here's a list of some important fields:
// [Type]   [Field Name]                  [Description] [Remark]
// short    nDataXsize                    Number of horizontal pixels for the image data.
// short    nDataYsize                    Number of vertical pixels for the image data.
// short    nImgXsize                     Number of horizontal pixels for the displayed image.
// short    nImgYsize                     Number of vertical pixels for the displayed image.
// short    nOrgImgXsize(since ver 1.3)   Original image horizontal size when recording.
// short    nOrgImgYsize(since ver 1.3)   Original image vertical size when recording.
// short    nLeftSkip                     Image data horizontal skip size from beginning of line.
// short    nTopSkip                      Image data vertical skip size from header.
// ushort   nFrameSize                    Count of recorded frames.
// float    dAverage                      Number of images averaging when recording.
// float    dSampleTime                   One frame sampling time. Unit is ms.
// short    nShift                        Indicates how many bits is right shifted for recording.
// ushort   nOrgFrmSize (since ver 1.3)   Original count of recorded frames when expanded.
// float    dOrgSampleTime (since ver 1.3)Original one frame sampling time when expanded.

// The data structure for the imaging information table is the following:
// struct GsFormInfo
// {
//   short nDataXsize;   
//   short nDataYsize;   
//   short nImgXsize;    
//   short nImgYsize;    
//   short nOrgImgXsize;  
//   short nOrgImgYsize; 
//   short nLeftSkip;    
//   short nTopSkip;     
//   ushort nFrameSize;   
//   float dAverage;     
//   float  dSampleTime; 
//   short nShift; 
//   ushort nOrgFrmSize;  
//   float dOrgSampleTime;
//   char chDate[20];    
// }; 
// 
// Here's a list of the most important fields:
// [Type]   [Field Name]                  [Description] [Remark]
// short    nChanNum                      Number of channels for analog data
// ushort   nFrameSize                    Count of recorded frames
// short    nRate                         Sampling ratio of analog data for this frame.
// short    nShift                        Analog data is left shifted for recording.  
//
// The data structure for the auxiliary information is the following:
// struct GsAuxInfo
// {
//   short nChanNum;    
//   ushort nFrameSize;     
//   short nRate;       
//   short nShift;      
//   ushort nChNext;    
//   ushort nTimeNext;  
//   short nAmp;        
// }; 


//-------------------------------------------------
// Image data layout
//-------------------------------------------------
// Image data frames are recorded using 972 byte offset from beginning of file. 
// The first frame is the reference frame, followed by difference frames.
// Frame size is determined by following equation:
// 	This frame size = DataXsize * DataYsize * 2 (byte)
// When the displayed size (ImgXsize, ImgYsize) differs from the data size,
// each displayed line starts at ((y + TopSkip) * DataXsize + LeftSkip) in the frame data.
//
      private ushort[] ReadFrame(FileStream file, long offset)
      {
         // Leaves the stream just past this frame. ReadFrames relies on that to read the
         // difference frames in sequence.
         file.Seek(offset, SeekOrigin.Begin);

         int hSize = _formInfo.nDataXsize;
         int vSize = _formInfo.nDataYsize;
         int size = hSize * vSize * 2;
         int xSkip = _formInfo.nLeftSkip;
         int ySkip = _formInfo.nTopSkip;
         int hDisp = _formInfo.nImgXsize;
         int vDisp = _formInfo.nImgYsize;

         // The whole data frame is read first, and only the displayed area is kept.
         byte[] buffer = new byte[size];
         file.Read(buffer, 0, size);

         var array = new ushort[hDisp * vDisp];
         if (hSize == hDisp && vSize == vDisp)
         {
            Buffer.BlockCopy(buffer, 0, array, 0, size);
         }
         else
         {
            int readIndex, writeIndex;
            for (int dy = 0; dy < vDisp; ++dy)
            {
               // Example: with nDataXsize 256, nLeftSkip 8 and nTopSkip 4, row 0 starts at (4 *
               // 256 + 8) * 2 = 2064 bytes.
               readIndex = (((dy + ySkip) * hSize) + xSkip) * 2;
               writeIndex = dy * hDisp * 2;
               Buffer.BlockCopy(buffer, readIndex, array, writeIndex, hDisp * 2);
            }
         }

         return array;
      }

      private ushort[][] ReadFrames(FileStream file, long offset, int frameCount, IProgress<double> progress = null, CancellationToken cancelToken = default(CancellationToken))
      {
         // Reading the reference frame leaves the stream at the first difference frame.
         ushort[] baseFrame = ReadFrame(file, offset);

         int hSize = _formInfo.nDataXsize;
         int vSize = _formInfo.nDataYsize;
         int size = hSize * vSize * 2;
         int xSkip = _formInfo.nLeftSkip;
         int ySkip = _formInfo.nTopSkip;
         int hDisp = _formInfo.nImgXsize;
         int vDisp = _formInfo.nImgYsize;
            
         byte[] buffer = new byte[size];
         var frames = new ushort[frameCount][];
         for (int f = 0; f < frames.Length; f++)
            frames[f] = new ushort[hDisp * vDisp];

         int count = 0;
         for (int f = 0; f < frames.Length; f++)
         {
            // Each read continues where the previous frame ended. The buffer is reused across
            // frames.
            file.Read(buffer, 0, size);

            if (hSize == hDisp && vSize == vDisp)
            {
               Buffer.BlockCopy(buffer, 0, frames[f], 0, size);
            }
            else
            {
               int readIndex, writeIndex;
               for (int dy = 0; dy < vDisp; ++dy)
               {
                  readIndex = (((dy + ySkip) * hSize) + xSkip) * 2;
                  writeIndex = dy * hDisp * 2;
                  Buffer.BlockCopy(buffer, readIndex, frames[f], writeIndex, hDisp * 2);
               }
            }

            // Differences are stored as signed 16-bit values but copied here as unsigned. The
            // wrapping ushort addition gives the same 16-bit result as a signed sum.
            for (int p = 0; p < baseFrame.Length; p++)
               frames[f][p] += baseFrame[p];

            progress?.Report((++count) * 100.0 / frameCount);
            if (cancelToken.IsCancellationRequested)
               break;
         }

         return frames;
      }


      /// <summary>
      /// Same layout and cropping as ReadFrame, but the values are signed differences.
      /// </summary>
      private short[] ReadDiff(FileStream file, long offset)
      {
         file.Seek(offset, SeekOrigin.Begin);

         int hSize = _formInfo.nDataXsize;
         int vSize = _formInfo.nDataYsize;
         int size = hSize * vSize * 2;
         int xSkip = _formInfo.nLeftSkip;
         int ySkip = _formInfo.nTopSkip;
         int hDisp = _formInfo.nImgXsize;
         int vDisp = _formInfo.nImgYsize;

         var byteBuffer = new byte[size];
         file.Read(byteBuffer, 0, size);

         var array = new short[hDisp * vDisp];
         if (hSize == hDisp && vSize == vDisp)
         {
            Buffer.BlockCopy(byteBuffer, 0, array, 0, size);
         }
         else
         {
            int readIndex, writeIndex;
            for (int dy = 0; dy < vDisp; ++dy)
            {
               readIndex = (((dy + ySkip) * hSize) + xSkip) * 2;
               writeIndex = dy * hDisp * 2;
               Buffer.BlockCopy(byteBuffer, readIndex, array, writeIndex, hDisp * 2);
            }
         }

         return array;
      }
   }
}
