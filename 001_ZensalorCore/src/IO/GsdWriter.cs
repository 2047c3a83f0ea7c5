using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Zensalor.Core.IO
{
   /// <summary>
   /// Image sequence saver for saving a internal image sequence and signal to GSD file.
   /// </summary>
   public class GsdWriter: ImageSequenceWriter
   {
      /// <summary>
      /// Equals 256 + 72 + 20 + 624, where the headers written by Write end, and must match
      /// GSDReader's offset.
      /// </summary>
      private const int _refImageOffset = 972;

   #region Constructors
      /// <summary>
      /// Initializing constructor for specifying a custom file system to write to.
      /// </summary>
      /// <param name="fs">A file system to write to.</param>
      public GsdWriter(IFileSystem fs) : base(fs) { }


      /// <summary>
      /// Constructor that sets the default file system to write to.
      /// </summary>
      public GsdWriter() { }
   #endregion


      public override void Write(string filePath, ImageSequence images, IEnumerable<Waveform> waveforms, 
         IProgress<double> progress, CancellationToken cancelToken = default(CancellationToken))
      {
         var signals = new List<Signal>();
         foreach (var w in waveforms)
         {
            // GSD requires the signal sampling time to be 1/20 of the image sampling time.
            const double mul = 20.0;
            // Waveforms at any other sampling time are dropped, not resampled.
            if (!NumberExtensions.Equals6DigitPrecision(w.SamplingTime, images.SamplingTime / mul))
               continue;
            
            var points = w.Points;
               
            // Maps [-1, 1] inverted onto 14 bits: 1 gives 0, 0 gives 8191 and -1 gives 16383.
            var analogArray = new ushort[points.Length];
            for (int p = 0; p < points.Length; ++p)
               analogArray[p] = (ushort)(((-points[p] + 1.0) * 16383.0) / 2.0);

            signals.Add(new Signal(analogArray, w.SamplingTime, w.StartTime, SignalFormats.Raw));
         }

         Write(filePath, images, signals, progress, cancelToken);
         // A cancelled write leaves no .json metadata file.
         if (cancelToken.IsCancellationRequested)
            return;
         
         // Write meta data file, describing the 14-bit values and analog channels the file holds.
         var metadata = images.Metadata.DeepCopy();
         metadata.Image = metadata.Image with { BitDepth = Math.Min(images.BitDepth, 14) };
         // Example: 500 frames give 10000 samples per channel. The channel count is that of the
         // waveforms kept above.
         metadata.Signals = new SignalInfo
         {
            NumberOfChannels = signals.Count,
            NumberOfSamples = images.Count * 20,
            SamplingTime = images.SamplingTime / 20.0,
            BitDepth = 14
         };
         WriteMetadataFile(filePath, metadata);
      }


      private void Write(string filePath, ImageSequence sequence, IList<Signal> signals,
         IProgress<double> progress = null, CancellationToken cancelToken = default(CancellationToken))
      {
         // The comparison is exact and case-sensitive, so ".GSD" is rejected.
         if (Path.GetExtension(filePath) != ".gsd")
            throw new ArgumentException("File extension must be .gsd");

         // nFrameSize is a 16-bit unsigned field, so at most 65535 frames fit.
         if (sequence.GetFlatSize() > Int32.MaxValue || sequence.Count > UInt16.MaxValue)
            throw new InvalidOperationException("The image sequence is too large for GSD format.");

         // Write meta data file.
         var metadata = sequence.Metadata;
         // The .gsh text file is written before the data file is created.
         var metaFilePath = Path.ChangeExtension(filePath, ".gsh");
         _fs.WriteAllText(metaFilePath, metadata.ToString());

         // Prepare buffers for difference frames.
         int size = sequence.Width * sequence.Height * 2;
         // These buffers are reused for every frame. size is the number of bytes in one frame.
         var diff = new short[size / 2];
         var diffBytes = new byte[size];

         using (Stream file = _fs.FileCreate(filePath))
         {
            // Write form info.
            file.Seek(256, SeekOrigin.Begin);
            // The 256 bytes before the form info are not written here.
            file.Write(CreateFormInfo(sequence, (ushort)sequence.Count), 0, 72);

            // Write aux info.
            var auxInfoBytes = CreateAuxInfo((ushort)sequence.Count, signals);
            file.Write(auxInfoBytes, 0, 20);

            // Write control info.
            var ctrlInfoBytes = CreateControlInfo(sequence);
            // After the control info the stream is at byte 972.
            file.Write(ctrlInfoBytes, 0, 624);

            // Write reference frame.
            var refFrame = GetFrameBytes(sequence.Background);
            sequence.ReferenceFrame.ShiftBits(Math.Min(sequence.BitDepth, 14)).CopyRegions(refFrame);
            file.Seek(_refImageOffset, SeekOrigin.Begin);
            file.Write(refFrame, 0, size);

            // Write diff frames.
            for (int i = 0; i < sequence.Count; ++i)
            {
               CreateDiffImg(diff, diffBytes, sequence, i);
               file.Write(diffBytes, 0, diffBytes.Length);

               progress?.Report((i + 1) * 100.0 / sequence.Count);
               // Returning here leaves the file ending after the last frame written, with no
               // signals.
               if (cancelToken.IsCancellationRequested)
                  return;
            }

            // Write signals.
            if (signals.Count > 0)
            {
               // Signals go after the last difference frame, which is where GSDReader looks for
               // them.
               var data = GetAnalogDataByteArray(0, sequence.Count, signals);
               if (data != null)
                  file.Write(data, 0, data.Length);
            }
         }
      }


      private static byte[] GetFrameBytes(Frame frame)
      {
         // Pixels deeper than 14 bits are shifted down. For example, 16-bit pixels shift by 2, so
         // 65535 becomes 16383.
         int shiftCount = frame.BitDepth > 14 ? frame.BitDepth - 14 : 0;
         var pixels = frame.Pixels;
         var byteArray = new byte[pixels.Length * 2];

         // Get 14-bit frame buffer to write to file.
         if (shiftCount > 0)
         {
            var refFrame = new ushort[pixels.Length];
            for (int i = 0; i < pixels.Length; ++i)
               refFrame[i] = (ushort)(pixels[i] >> shiftCount);
               
            Buffer.BlockCopy(refFrame, 0, byteArray, 0, refFrame.Length * 2);
         }
         else
         {
            Buffer.BlockCopy(pixels, 0, byteArray, 0, pixels.Length * 2);
         }

         return byteArray;
      }


      private static void CreateDiffImg(short[] diff, byte[] diffBytes, ImageSequence sequence, int frameIndex)
      {
         var reference = sequence.ReferenceFrame.Pixels;
         var current = sequence[frameIndex].Pixels;

         // Frame data must be 14-bit or less.
         // Right shft for all pixels if a bit depth is more than 14.
         int shiftCount = sequence.BitDepth > 14 ? sequence.BitDepth - 14 : 0;
            
         // Both values are shifted before subtracting, which keeps each 14-bit difference within
         // ±16383, so it fits a short.
         for (int i = 0; i < reference.Length; ++i)
            diff[i] = (short)((current[i] >> shiftCount) - (reference[i] >> shiftCount));

         Buffer.BlockCopy(diff, 0, diffBytes, 0, diffBytes.Length);
      }


#region GSD format helper methods
      //--------------------------------------------------
      // GSD file format (890) FormInfo structure.
      //--------------------------------------------------
      // The data structure for the imaging information table is the following:
      // struct GSDFormInfo
      // {
      //   short nDataXsize;
      //   short nDataYsize;
      //   short nImgXsize;
      //   short nImgYsize;
      //   short nOrgImgXsize;
      //   short nOrgImgYsize;
      //   short nLeftSkip;
      //   short nTopSkip;
      //   short nFrameSize;
      //   float dAverage;
      //   float dSampleTime;
      //   short nShift;
      //   short nOrgFrmSize;
      //   float dOrgSampleTime;
      //   char chDate[20];
      // };
      //
      // Here's a specification of each fields:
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

      private static byte[] CreateFormInfo(ImageSequence imgSeq, ushort numberOfFrames) 
      {
         // Data and displayed sizes are equal and both skips are zero, so readers take the
         // full-copy path. Sampling time goes from seconds to ms, so 0.0005 becomes 0.5. The date
         // uses the format GSDReader parses.
         var gsdHeader = new GsdFormInfo
         {
            nDataXsize = (short) imgSeq.Width,
            nDataYsize = (short)imgSeq.Height,
            nImgXsize = (short)imgSeq.Width,
            nImgYsize = (short)imgSeq.Height,
            nOrgImgXsize = (short)imgSeq.Width,
            nOrgImgYsize = (short)imgSeq.Height,
            nLeftSkip = 0,
            nTopSkip = 0,
            nFrameSize = numberOfFrames,
            dAverage = 1.0f,
            dSampleTime = (float)(imgSeq.SamplingTime * 1000.0),
            nShift = 1,
            nOrgFrmSize = numberOfFrames,
            dOrgSampleTime = (float)(imgSeq.SamplingTime * 1000.0),
            chDate = imgSeq.DateCreated.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
         };

         return NativeMethods.GetStructBytes(gsdHeader);
      }


      //--------------------------------------------------
      // GSD file format (890) AUX structure
      //--------------------------------------------------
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

      private static byte[] CreateAuxInfo(ushort numberOfFrames, IList<Signal> signals)
      {
         var auxInfo = new GsdAuxInfo();
         // Without signals the aux info stays zero, so readers find no channels.
         if (signals.Count > 0)
         {
            auxInfo.nChanNum = (short) signals.Count;
            // The rate of 20 must match the 20 samples per frame used in Write and
            // GetAnalogDataByteArray.
            auxInfo.nRate = 20;
            auxInfo.nFrameSize = numberOfFrames;
            auxInfo.nShift = 10;
            auxInfo.nChNext = 0;
            auxInfo.nTimeNext = 0;
            auxInfo.nAmp = 1;
         }

         return NativeMethods.GetStructBytes(auxInfo);
      }


      //--------------------------------------------------
      // GSD file format (890) control info structure
      //--------------------------------------------------
      // Here's a list of the most important fields for wirting a valid GSD file 
      // based on observation of reading a GSD file by Lam X recorder:
      //
      // [Type]   [Name]                  [Description] [Hex]
      // byte     [352~353]               Last frame index [B7 09]
      // byte     [364~399]               Unknown [01 FF FF 00 00 01 00 00 01]
      // byte     [396]                   Image source [02 WideField]

      private static byte[] CreateControlInfo(ImageSequence imgSeq)
      {
         var byteArray = new byte[624];

         // The last frame index is stored little-endian in bytes 352 and 353. Example: 1000 frames
         // give 999 = 0x03E7, so byte 352 is 0xE7 and byte 353 is 0x03.
         int lastFrame = imgSeq.Count - 1;
         byteArray[340] = 0x1;
         byteArray[352] = (byte)(lastFrame);
         byteArray[353] = (byte)(lastFrame >> 8);
         byteArray[364] = 0x1;
         byteArray[372] = 0x1;
         byteArray[376] = 0x1;
         byteArray[392] = 0x1;
         byteArray[396] = 0x2;
         byteArray[398] = 0x1;
         byteArray[404] = 0x1;
         byteArray[420] = 0x1;
         byteArray[423] = 0x1;
         byteArray[424] = 0x1;
         byteArray[426] = 0x1;

         byteArray[504] = 0x0;
         byteArray[512] = 0x0;
         byteArray[514] = 0x1;

         return byteArray;
      }


      private static byte[] GetAnalogDataByteArray(int startFrame, int numberOfFrames, IList<Signal> signals)
      {
         if (signals.Count > 0)
         {
            int sampleRate = 20;
            int numberOfSamples = numberOfFrames * sampleRate;

            // Layout is channel by channel, each channel's samples stored together. Example: 100
            // frames and 2 channels give 2 * 2000 * 2 = 8000 bytes.
            byte[] signalBytes = new byte[signals.Count * numberOfSamples * 2];

            for (int i = 0; i < signals.Count; ++i)
            {
               var points = signals[i].Points.ToArray();
               // Offsets and lengths are in bytes, as BlockCopy counts them. Samples beyond the
               // frame count are dropped.
               int readIndex = startFrame * sampleRate * 2;
               int writeIndex = i * numberOfSamples * 2;
               // A waveform shorter than the frames leaves the rest of its channel zero.
               int length = Math.Min(numberOfSamples, points.Length - startFrame * sampleRate) * 2;
               Buffer.BlockCopy(points, readIndex, signalBytes, writeIndex, length);
            }

            return signalBytes;
         }
         return null;
      }
#endregion
   }
}
