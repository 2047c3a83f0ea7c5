/*
 * Writes an image sequence as .gsd: a 72-byte format block at byte 256, a 20-byte auxiliary block,
 * and a 624-byte control block ending at byte 972. After these come the reference image, one
 * signed 14-bit difference image per frame, and then the analog channels. A .gsh text file of the
 * metadata is written next to each .gsd. Save writes one file, or splits the sequence so each part
 * stays below 2^31 bytes and 65535 frames. Write produces each part for a frame range. The
 * constructor's signals are shared by all parts, and each part takes the samples for its own
 * frames at 20 per frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Concurrent;
using System.Globalization;
using Zensalor.Core;

namespace Zensalor.Framework.IO
{
	/// <summary>
	/// A Writer to write a .gsd image sequence.
	/// </summary>
	public class GsdWriter : ObservableObject, IImageSequenceWriter
	{
		private const int _refImageOffset = 972;
		private readonly string _filePath;
		/// <summary>
		/// Channels written after the frames of each file. Their points are treated as 16-bit
		/// samples, 20 per frame, starting at frame 0.
		/// </summary>
		private readonly List<Signal> _signals;

		public GsdWriter(string filePath, IReadOnlyList<Waveform> waves)
		{
			_filePath = filePath;
			_signals = new List<Signal>();
			foreach (var wave in waves)
			{
				// Only waveforms whose name contains "MiCAM" become channels; all others are
				// ignored.
				if (wave.Name.Contains("MiCAM"))
				{
					var values = wave.Values;
					var analogArray = new ushort[values.Count];
					for (int i = 0; i < values.Count; i++)
					{ analogArray[i] = (ushort)((-values[i] + 1) * 16383 / 2); }
					_signals.Add(new Signal(analogArray, wave.SamplingTime, wave.StartTime, SignalFormats.Int32));
				}
			}
		}

		public GsdWriter(string filePath, IEnumerable<Signal> signals = null)
		{
			_filePath = filePath;
			// A null argument becomes an empty list, so the file is written without analog data.
			_signals = signals?.ToList() ?? new List<Signal>();
		}

		public IReadOnlyList<string> Save(ImageSequence sequence, IProgress<ProgressInfo> progress, CancellationToken cancelToken)
		{
			var numberOfFrames = sequence.FrameCount;
			// Splitting is needed once the data reaches int.MaxValue bytes or the frame count
			// exceeds the 65535 that the ushort frame fields can hold.
			if (sequence.GetSize() >= 2147483647UL || numberOfFrames > 65535)
			{
				// save in multiple files
				var writtenFiles = new List<string>();

				var frameSize = sequence.Width * sequence.Height * 2;
				// With 256x256 frames (131072 bytes), this gives 2^31 / 131072 - 1 = 16383 frames
				// per part; small frames are capped at 65535.
				var maxFrameCountPerFile = (int)(Math.Pow(2.0, 31.0) / frameSize) - 1;
				if (maxFrameCountPerFile >= ushort.MaxValue) maxFrameCountPerFile = ushort.MaxValue;

				var basePath = Path.GetDirectoryName(_filePath);
				var baseName = Path.GetFileNameWithoutExtension(_filePath);
				var files = (int)Math.Ceiling(numberOfFrames / (double) maxFrameCountPerFile);
				var offset = 0;
				for (var i = 0; i < files; i++)
				{
					// Parts are named base_000.gsd, base_001.gsd and so on, in the directory of
					// the requested path.
					var filePath = Path.Combine(basePath, baseName + "_" + i.ToString("D3") + ".gsd");
					this.Write(filePath, sequence, offset, maxFrameCountPerFile);

					offset += maxFrameCountPerFile;
					// The next part shrinks to the remainder. For 40000 frames at 16383 per part,
					// the parts hold 16383, 16383 and 7234 frames.
					if (offset + maxFrameCountPerFile >= numberOfFrames)
						maxFrameCountPerFile = numberOfFrames - offset;

					writtenFiles.Add(Path.GetFileName(filePath));

					// In split mode, progress advances once per part rather than once per frame.
					if (progress != null) progress.Report(new ProgressInfo(100.0 * (i + 1) / files, 0.0));
				}

				return writtenFiles;
			}
			else
			{
				// save in single files
				this.Write(_filePath, sequence, 0, numberOfFrames, progress);
				return new[] {Path.GetFileName(_filePath) };
			}
		}

		public void Save(Frame frame)
		{
			throw new NotSupportedException();
		}

		#region Private

		private void Write(string filePath, ImageSequence sequence, int offset, int count, IProgress<ProgressInfo> progress = null)
		{
			// The comparison is exact and case-sensitive, so ".GSD" is rejected.
			if (Path.GetExtension(filePath) != ".gsd") throw new ArgumentException("File extension must be .gsd");

			// A copy is changed so that the sequence's own metadata keeps its full frame count and
			// start time.
			var metadata = sequence.Metadata.DeepCopy();
			metadata.Acquisition.NumberOfFrames = count;
			// Each part's start time moves by the frames before it: an offset of 16383 at 1000
			// frames per second adds 16.383.
			metadata.Acquisition.StartTime += (offset / metadata.Acquisition.FrameRate);
			File.WriteAllText(Path.ChangeExtension(filePath, ".gsh"), metadata.ToString());

			var frameSize = sequence.Width * sequence.Height * 2;

			var diffImg = new short[frameSize / 2];
			var diffBytes = new byte[frameSize];
			using (var file = File.Create(filePath))
			{
				// 256 + 72 + 20 + 624 = 972, so after the control block the stream already stands
				// at the reference offset.
				file.Seek(256, SeekOrigin.Begin);

				// 0. GsdFormInfo
				var gsdFormInfo = CreateFormInfo(sequence, (ushort)count);
				// Save keeps count at or below 65535, so the ushort cast just above does not
				// truncate.
				file.Write(gsdFormInfo, 0, 72);

				// 1. Auxiliary Info
				var gsdAuxInfo = CreateAuxInfo((ushort)count, this._signals);
				file.Write(gsdAuxInfo, 0, 20);

				// 2. Control Info
				var gsdControlInfo = CreateControlInfo(sequence, count);
				file.Write(gsdControlInfo, 0, 624);

				// The background becomes the stored reference image, scaled to 14 bits by
				// GetFrameBytes.
				var background = GetFrameBytes(sequence.Background);

				// We need to ensure the color table is preserved in the resulting image.
				sequence.ReferenceFrame.ShiftBits(14).CopyRegions(background);

				// 3. Reference Image starts
				file.Seek(_refImageOffset, SeekOrigin.Begin);
				file.Write(background, 0, frameSize);

				// Each frame in the range is stored as its difference from ReferenceFrame, and one
				// buffer pair is reused for all of them.
				for (var i = offset; i < offset + count; i++)
				{
					CreateDiffImg(diffImg, diffBytes, sequence, i);
					file.Write(diffBytes, 0, diffBytes.Length);

					// Progress is measured against the whole sequence, so in single-file mode it
					// reaches 100 at the last frame.
					if (progress != null) progress.Report(new ProgressInfo((i + 1) * 100.0 / sequence.FrameCount, 0.0));
				}

				if (this._signals.Count > 0)
				{
					// 4. Analog data
					byte[] analogDataBytes = GetAnalogDataByteArray(offset, count, this._signals);
					if (analogDataBytes != null)
					{
						file.Write(analogDataBytes, 0, analogDataBytes.Length);
					}
				}
			}
		}

		private byte[] GetFrameBytes(Frame frame)
		{
			// Data deeper than 14 bits is shifted down: for 16-bit data the shift is 2, so 65535
			// becomes 16383. Data of 14 bits or fewer is copied unchanged.
			int depth = frame.BitDepth > 14 ? frame.BitDepth - 14 : 0;
			var pixels = frame.Pixels;
			var bytes = new byte[pixels.Length * 2];
			if (depth > 0)
			{
				// e.g. 16 bit to 14 bit
				var pixels2 = new ushort[pixels.Length];
				for (var i = 0; i < pixels.Length; i++)
				{
					pixels2[i] = (ushort)(pixels[i] >> depth);
				}

				Buffer.BlockCopy(pixels2, 0, bytes, 0, pixels2.Length * 2);
				return bytes;
			}

			Buffer.BlockCopy(pixels, 0, bytes, 0, pixels.Length * 2);
			return bytes;
		}

		private void CreateDiffImg(short[] diff, byte[] diffBytes, ImageSequence sequence, int frameIndex)
		{
			// Both pixels are scaled to 14 bits before subtracting, so the difference lies within
			// -16383..16383 and fits a short. GSDReader adds it back to the stored reference
			// image.
			int depth = sequence.BitDepth > 14 ? sequence.BitDepth - 14 : 0;
			var refPixels = sequence.ReferenceFrame.Pixels;
			var framePixels = sequence[frameIndex].Pixels;
			for (var j = 0; j < refPixels.Length; j++)
			{
				diff[j] = (short)((framePixels[j] >> depth) - (refPixels[j] >> depth));
			}

			Buffer.BlockCopy(diff, 0, diffBytes, 0, diffBytes.Length);
		}

		private static byte[] CreateFormInfo(ImageSequence imgSeq, ushort numberOfFrames)
		{
			// Data and image sizes are equal and the skips are zero, so GSDReader copies frames
			// without cropping. A SamplingTime of 0.001 is stored as 1.0, which the reader turns
			// back into 1000 frames per second. The date format matches the pattern the reader
			// parses.
			var gsdFormInfo = new GsdFormInfo
			{
				nDataXsize = (short)imgSeq.Width,
				nDataYsize = (short)imgSeq.Height,
				nImgXsize = (short)imgSeq.Width,
				nImgYsize = (short)imgSeq.Height,
				nOrgImgXsize = (short)imgSeq.Width,
				nOrgImgYsize = (short)imgSeq.Height,
				nLeftSkip = 0,
				nTopSkip = 0,
				nFrameSize = numberOfFrames,
				dAverage = 1,
				dSampleTime = (float)(imgSeq.SamplingTime * 1000),
				nShift = 1,
				nOrgFrmSize = numberOfFrames,
				dOrgSampleTime = (float)(imgSeq.SamplingTime * 1000),
				chDate = imgSeq.DateCreated.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)
			};
			return NativeMethods.GetStructBytes(gsdFormInfo);
		}

		private static byte[] CreateAuxInfo(ushort numberOfFrames, IList<Signal> signals)
		{
			var gsdAuxInfo = new GsdAuxInfo();
			// Without signals the block keeps its default values.
			if (signals.Count > 0)
			{
				gsdAuxInfo.nChanNum = (short)signals.Count;
				gsdAuxInfo.nRate = 20;     // analog samples per frame
				gsdAuxInfo.nFrameSize = numberOfFrames;
				gsdAuxInfo.nShift = 10;	 // nShift = nRate / 2
				gsdAuxInfo.nChNext = 0;
				gsdAuxInfo.nTimeNext = 0;
				gsdAuxInfo.nAmp = 1;
			}
			return NativeMethods.GetStructBytes(gsdAuxInfo);
		}

		private static byte[] CreateControlInfo(ImageSequence imgSeq, int numberOfFrames)
		{
			var bytes = new byte[624];

			// The last frame index is stored little-endian over two bytes: 1000 frames give 999 =
			// 0x03E7, so byte 352 holds 0xE7 and byte 353 holds 0x03.
			var lastFrame = numberOfFrames - 1;
			bytes[340] = 1; // Peak Offset Correction
			bytes[352] = (byte)lastFrame; // FrameSize0;
			bytes[353] = (byte)(lastFrame >> 8);
			bytes[364] = 1; // BG Average #
			bytes[372] = 1; //  Diff after average
			bytes[376] |= 1; // Diff before Signal Average
			bytes[392] |= 1; // Advanced BG Subtraction
			bytes[396] |= 2; // BG Subtraction Mode
			bytes[398] = 1; // No of Channels 
			bytes[404] |= 1; // Baseline Subtraction
			bytes[420] |= 1; // Line Filter
			bytes[423] = 1; // Round Off
			bytes[424] = 1; // Exp Average/ Boxcar Average
			bytes[426] = 1; // Signal Average #
			bytes[504] = 0;
			bytes[512] = 0;
			bytes[514] = 1; // No of Channel Avg
			return bytes;
		}

		private static byte[] GetAnalogDataByteArray(int startFrame, int numberOfFrames, IList<Signal> signals)
		{
			if (signals.Count > 0)
			{
				// Twenty samples per frame matches nRate in the auxiliary block. Channels are laid
				// out one after another, each with numberOfSamples 16-bit values, which is the
				// layout GSDReader reads back.
				int numberOfSamples = numberOfFrames * 20;
				var bytes = new byte[signals.Count * numberOfSamples * 2];
				for (int i = 0; i < signals.Count; i++)
				{
					// Offsets are in bytes: a part starting at frame 2000 skips 2000 * 20 * 2 =
					// 80000 bytes of each channel.
					var sourceIndex = (startFrame * 20) * 2;
					var destinationIndex = i * numberOfSamples * 2;
					// A waveform shorter than the frames leaves the rest of its channel zero.
					var bytesToCopy = Math.Clamp(signals[i].Points.Length * 2 - sourceIndex, 0, numberOfSamples * 2);
					Buffer.BlockCopy(signals[i].Points, sourceIndex, bytes, destinationIndex, bytesToCopy);
				}

				return bytes;
			}

			// Write calls this only when signals exist, so it never receives null from here.
			return null;
		}

		#endregion Private
	}
}
