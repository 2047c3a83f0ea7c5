/*
 * Loads a .gsd recording laid out as a 72-byte format block at byte 256, a 20-byte auxiliary block
 * right after it, a full reference image at byte 972, one signed difference image per frame, and
 * then the analog channels. The constructor parses the header once into _formInfo and Metadata,
 * and the frame, difference and signal reads use those two values to compute offsets and crop
 * sizes. ReadFrame, ReadFrames and ReadDiff each read a whole data-sized block and copy out only
 * the image region given by the skip values. Stored frames are rebuilt by adding each difference
 * to the reference. Open loads the whole sequence with progress and cancellation. GetFrame,
 * GetBackground and GetEmbeddedSignals reopen the file and read single parts on demand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Zensalor.Core;

namespace Zensalor.Framework.IO
{
	/// <summary>
	///     A Reader to read a .gsd raw image sequence.
	/// </summary>
	public class GSDReader : ObservableObject, IImageSequenceReader
	{
		private string _filePath;
		/// <summary>
		/// ReadMetadata fills this during construction, and every later read takes its data and
		/// image sizes and skip offsets from it.
		/// </summary>
		private GsdFormInfo _formInfo;
		/// <summary>
		/// Byte position of the reference image; difference frame k (zero-based) begins at this
		/// offset plus (k + 1) times the data-sized frame length.
		/// </summary>
		private const int _refImageOffset = 972;

		public GSDReader(string filePath)
		{
			if (!File.Exists(filePath)) throw new FileNotFoundException();
			_filePath = filePath;

			// Header parsing happens here, so a file with bad dimensions or too few bytes for its
			// frame count throws FileFormatException before the reader can be used.
			Metadata = ReadMetadata(_filePath);
		}

		public string FileName => Path.GetFileName(_filePath);

		public string FilePath => _filePath;

		public ImageSequenceMetadata Metadata { get; private set; }

		public ImageSequence Open(IProgress<double> progress, CancellationToken cancelToken)
		{
			// If the file has disappeared since construction, null is returned rather than an
			// exception being thrown.
			if (!File.Exists(_filePath)) return null;

			var sequence = ImageSequence.FromMetadata(Metadata);
			// Background reference image
			sequence.Background = GetBackground();
			// GetBackground is called twice, so Background and ReferenceFrame are separate Frame
			// objects built from the same bytes.
			sequence.ReferenceFrame = GetBackground();

			using (var file = File.Open(_filePath, FileMode.Open, FileAccess.Read))
			{
				var bitDepth = Metadata.Image.BitDepth;
				var width = Metadata.Image.Width;
				var height = Metadata.Image.Height;

				// ReadFrames reads the reference image at this offset first, which leaves the
				// stream at the first difference frame.
				var frames = ReadFrames(file, _refImageOffset, Metadata.Acquisition.NumberOfFrames, progress, cancelToken);
				// A cancelled load discards the partly filled frames and yields null.
				if (cancelToken.IsCancellationRequested) return null;

				foreach (var frame in frames) sequence.Add(new Frame(frame, bitDepth, width, height, null));
			}

			sequence.UnsavedChangesExist = false;
			sequence.AcquisitionDone = true;

			return sequence;
		}

		public Frame GetFrame(int frameIndex)
		{
			// Only the upper bound is checked here. The header validation has already ensured the
			// file is long enough for NumberOfFrames difference images.
			if (!File.Exists(_filePath) || frameIndex >= Metadata.Acquisition.NumberOfFrames) return null;

			using (var file = File.Open(_filePath, FileMode.Open, FileAccess.Read))
			{
				var bitDepth = Metadata.Image.BitDepth;
				var width = Metadata.Image.Width;
				var height = Metadata.Image.Height;

				// The reference image is read first, and then the block for frameIndex is sought
				// directly. With 128x128 data, frame 0 starts at 972 + 32768 and frame 2 at 972 +
				// 3 * 32768.
				var frame = ReadFrame(file, _refImageOffset);
				var imgSize = _formInfo.nDataXsize * _formInfo.nDataYsize * 2;
				var diff = ReadDiff(file, _refImageOffset + imgSize * (frameIndex + 1));

				// Casting the signed difference to ushort and adding with wraparound yields
				// reference plus difference. For example, a reference of 100 and a stored -20
				// (65516 as ushort) give 65616 mod 65536 = 80.
				for (var i = 0; i < frame.Length; i++)
					frame[i] += (ushort) diff[i];

				return new Frame(frame, bitDepth, width, height, null);
			}
		}

		public Frame GetBackground()
		{
			if (Metadata == null) return null;

			var width = Metadata.Image.Width;
			var height = Metadata.Image.Height;

			using (var file = File.Open(_filePath, FileMode.Open, FileAccess.Read))
			{
				return new Frame(ReadFrame(file, _refImageOffset), Metadata.Image.BitDepth, width, height, null);
			}
		}

		public Frame GetReference()
		{
			return GetBackground();
		}

		public byte[] GetMask()
		{
			return null;
		}

		public List<Signal> GetEmbeddedSignals()
		{
			var signals = new List<Signal>();
			try
			{
				using (var file = File.Open(_filePath, FileMode.Open, FileAccess.Read))
				{
					// Long arithmetic keeps the analog offset correct when the image data exceeds
					// the int range.
					var frameSize = (long) _formInfo.nDataXsize * _formInfo.nDataYsize * 2L;
					var frameCount = Metadata.Acquisition.NumberOfFrames;
					// The analog block follows the reference image and all difference frames,
					// hence frameCount + 1 data-sized frames.
					var analogOffset = _refImageOffset + (frameCount + 1L) * frameSize;

					file.Seek(analogOffset, SeekOrigin.Begin);

					var numberOfChannel = Metadata.Signals.NumberOfChannels;
					var numberOfSamples = Metadata.Signals.NumberOfSamples;
					var samplingTime = Metadata.Signals.SamplingTime;
					var startTime = Metadata.Signals.StartTime;

					// Channels are stored back to back, each as NumberOfSamples 16-bit values. One
					// byte buffer is reused, and each channel is copied into its own new ushort
					// array.
					var bytes = new byte[numberOfSamples * 2];
					for (var i = 0; i < numberOfChannel; i++)
					{
						file.Read(bytes, 0, numberOfSamples * 2);
						var analogData = new ushort[numberOfSamples];
						Buffer.BlockCopy(bytes, 0, analogData, 0, bytes.Length);
						signals.Add(new Signal(analogData, samplingTime, startTime, SignalFormats.Int32));
					}
				}
			}
			catch (Exception)
			{
				// ignore
			}

			// Any exception is swallowed, so callers get the channels read before the failure,
			// which may be an empty list.
			return signals;
		}

		public long EstimateDataSize()
		{
			var numberOfFrames = Metadata.Acquisition.NumberOfFrames;
			var width = Metadata.Image.Width;
			var height = Metadata.Image.Height;
			// The result is bytes of image data at 2 per pixel, computed in long. For example,
			// 10000 frames of 256x256 give 1,310,720,000.
			return (long) numberOfFrames * width * height * 2L;
		}

		private ImageSequenceMetadata ReadMetadata(string filePath)
		{
			ImageSequenceMetadata metadata = null;

			using (var file = File.Open(filePath, FileMode.Open, FileAccess.Read))
			{
				try
				{
					// The second Read below continues at byte 328 without another seek, directly
					// after these 72 bytes.
					file.Seek(256, SeekOrigin.Begin);

					var binSize = 72;
					var binary = new byte[binSize];
					file.Read(binary, 0, binSize);

					// FormatInfo
					_formInfo = NativeMethods.StructFromBytes<GsdFormInfo>(binary);

					// The image region must be positive and lie inside the stored data area,
					// because the row copies in ReadFrame rely on it. A 128-wide data area with
					// nLeftSkip 14 allows nImgXsize up to 114.
					if (_formInfo.nImgXsize <= 0 || _formInfo.nImgYsize <= 0 ||
						_formInfo.nLeftSkip < 0 || _formInfo.nTopSkip < 0 ||
						_formInfo.nLeftSkip + _formInfo.nImgXsize > _formInfo.nDataXsize ||
						_formInfo.nTopSkip + _formInfo.nImgYsize > _formInfo.nDataYsize)
						throw new FileFormatException("Invalid image dimensions.");

					var dataSize = (long) _formInfo.nDataXsize * _formInfo.nDataYsize * 2L;
					// The file must hold the reference plus nFrameSize difference frames; a count
					// that is negative as int is rejected as well.
					if ((int) _formInfo.nFrameSize < 0 ||
						_refImageOffset + ((long) _formInfo.nFrameSize + 1L) * dataSize > file.Length)
						throw new FileFormatException("Invalid number of frames.");

					metadata = new ImageSequenceMetadata();
					metadata.Image.Width = _formInfo.nImgXsize;
					metadata.Image.Height = _formInfo.nImgYsize;
					// Pixel values are treated as 14-bit whatever the file holds.
					metadata.Image.BitDepth = 14;
					metadata.Image.Regions.Add(new ImageROI(0, 0, _formInfo.nImgXsize, _formInfo.nImgYsize));
					// A dSampleTime of 0.5 gives a frame rate of 1000 / 0.5 = 2000 and an exposure
					// time of 0.0005.
					metadata.Acquisition.FrameRate = 1000.0 / _formInfo.dSampleTime;
					metadata.Acquisition.ExposureTime = _formInfo.dSampleTime / 1000.0;
					metadata.Acquisition.NumberOfFrames = _formInfo.nFrameSize;
					metadata.Name = Path.GetFileNameWithoutExtension(filePath);

					// An unparsable date string falls back to the current time instead of failing
					// the load.
					metadata.DateCreated = DateTime.TryParseExact(_formInfo.chDate, "yyyy/MM/dd HH:mm:ss",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None, out var date)
						? date
						: DateTime.Now;

					// AuxInfoEx
					var auxBinSize = 20;
					var auxBinary = new byte[auxBinSize];
					file.Read(auxBinary, 0, auxBinSize);

					var auxInfo = NativeMethods.StructFromBytes<GsdAuxInfo>(auxBinary);

					metadata.Signals.NumberOfChannels = auxInfo.nChanNum;
					// nRate is analog samples per frame, so 20 samples per frame at 1000 frames
					// per second give a sampling time of 1 / 20000 = 0.00005.
					metadata.Signals.SamplingTime = 1.0 / (auxInfo.nRate * metadata.Acquisition.FrameRate);
					metadata.Signals.BitDepth = 14;
				}
				catch (InvalidOperationException)
				{
					// An InvalidOperationException raised while parsing is reported as a format
					// error; other exception types propagate unchanged.
					throw new FileFormatException("Invalid metadata format.");
				}
			}

			return metadata;
		}

		private ushort[] ReadFrame(FileStream file, long offset)
		{
			// Reads one full data-sized block at offset and returns only nImgXsize * nImgYsize
			// pixels. The stream ends just past the block, which ReadFrames relies on.
			file.Seek(offset, SeekOrigin.Begin);

			var xDataSize = _formInfo.nDataXsize;
			var yDataSize = _formInfo.nDataYsize;
			var imgSize = xDataSize * yDataSize * 2;
			var leftSkip = _formInfo.nLeftSkip;
			var topSkip = _formInfo.nTopSkip;
			var imgWidth = _formInfo.nImgXsize;
			var imgHeight = _formInfo.nImgYsize;
			var bin = new byte[imgSize];

			file.Read(bin, 0, imgSize);

			var frame = new ushort[imgWidth * imgHeight];

			// When data and image sizes match there is nothing to crop, and the whole block is
			// copied at once.
			if (xDataSize == imgWidth && yDataSize == imgHeight)
			{
				Buffer.BlockCopy(bin, 0, frame, 0, imgSize);
			}
			else
			{
				// Rows are copied one at a time. For a 128-wide data area with nTopSkip 2 and
				// nLeftSkip 14, image row 0 starts at byte ((0 + 2) * 128 + 14) * 2 = 540 of the
				// block.
				for (var y = 0; y < imgHeight; y++)
				{
					// set buffer to skip first pixels/lines based on ROI offset
					var src = ((y + topSkip) * xDataSize + leftSkip) * 2;
					// print each line
					var dst = y * imgWidth * 2;
					Buffer.BlockCopy(bin, src, frame, dst, imgWidth * 2);
				}
			}

			return frame;
		}

		private ushort[][] ReadFrames(FileStream file, long offset, int frameCount, IProgress<double> progress = null, CancellationToken cancelToken = default(CancellationToken))
		{
			// Reading the reference advances the stream, so the loop reads difference frames in
			// file order without seeking.
			var refImg = ReadFrame(file, offset);
			var xDataSize = _formInfo.nDataXsize;
			var yDataSize = _formInfo.nDataYsize;
			var imgSize = xDataSize * yDataSize * 2;
			var leftSkip = _formInfo.nLeftSkip;
			var topSkip = _formInfo.nTopSkip;
			var imgWidth = _formInfo.nImgXsize;
			var imgHeight = _formInfo.nImgYsize;
			var bin = new byte[imgSize];
			// All frame arrays are allocated up front, so a cancelled read still returns
			// frameCount arrays, and the unread ones stay zero.
			var frames = new ushort[frameCount][];

			for (var i = 0; i < frames.Length; i++)
			{
				frames[i] = new ushort[imgWidth * imgHeight];
			}

			var count = 0;
			for (var j = 0; j < frames.Length; j++)
			{
				file.Read(bin, 0, imgSize);

				if (xDataSize == imgWidth && yDataSize == imgHeight)
				{
					Buffer.BlockCopy(bin, 0, frames[j], 0, imgSize);
				}
				else
				{
					for (var y = 0; y < imgHeight; y++)
					{
						// set buffer to skip first pixels/lines based on ROI offset
						var src = ((y + topSkip) * xDataSize + leftSkip) * 2;
						// print each line
						var dst = y * imgWidth * 2;
						Buffer.BlockCopy(bin, src, frames[j], dst, imgWidth * 2);
					}
				}

				// This uses the same wraparound as GetFrame: reference plus the stored signed
				// difference gives the original pixel.
				for (var i = 0; i < refImg.Length; i++)
				{
					frames[j][i] += refImg[i];
				}

				// Progress is reported as a percentage from 0 to 100.
				if (progress != null) progress.Report(((++count) * 100.0) / frameCount);
				if (cancelToken.IsCancellationRequested) break;
			}

			return frames;
		}

		/// <summary>
		/// Same layout and cropping as ReadFrame, but the values stay signed because each block
		/// holds a difference from the reference.
		/// </summary>
		private short[] ReadDiff(FileStream file, long offset)
		{
			file.Seek(offset, SeekOrigin.Begin);

			var xDataSize = _formInfo.nDataXsize;
			var yDataSize = _formInfo.nDataYsize;
			var imgSize = xDataSize * yDataSize * 2;
			var leftSkip = _formInfo.nLeftSkip;
			var topSkip = _formInfo.nTopSkip;
			var imgWidth = _formInfo.nImgXsize;
			var imgHeight = _formInfo.nImgYsize;
			var bin = new byte[imgSize];

			file.Read(bin, 0, imgSize);

			var frame = new short[imgWidth * imgHeight];
			if (xDataSize == imgWidth && yDataSize == imgHeight)
			{
				Buffer.BlockCopy(bin, 0, frame, 0, imgSize);
			}
			else
			{
				for (var y = 0; y < imgHeight; y++)
				{
					// set buffer to skip first pixels/lines based on ROI offset
					var src = ((y + topSkip) * xDataSize + leftSkip) * 2;
					// print each line
					var dst = y * imgWidth * 2;
					Buffer.BlockCopy(bin, src, frame, dst, imgWidth * 2);
				}
			}

			return frame;
		}
	}
}
