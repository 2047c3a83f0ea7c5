/*
 * Defines a data source for acquisition: a named device with timing settings (acquisition time,
 * start time, frame rate and frame count). It creates empty image sequences and waveforms sized
 * for a frame count, prepares an acquisition with a buffer size and mode, and captures either into
 * those buffers or to disk through a DataSet, with separate progress reports.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Zensalor.Core;
using Zensalor.Framework.Data;

namespace Zensalor.Framework
{
	public interface IDataSource : INotifyPropertyChanged
	{
		string Name { get; }
		double AcquisitionTime { get; set; }
		int StartTime { get; set; }
		int FrameSize { get; }
		double FrameRate { get; set; }
		int NumberOfFrames { get; set; }

		ImageSequence[] CreateEmptyImageSequences(int numberOfFrames);
		Waveform[] CreateEmptyWaveforms(int numberOfFrames);
		bool InitAcquisition(int bufferSize, AcquisitionModes mode);
		bool CaptureSequence(int numberOfFrames, ImageSequence[] images, Waveform[] waves, CancellationToken cancelToken, IProgress<ProgressInfo> progress);
		bool CaptureSequenceToDisk(ImageSequence[] images, Waveform[] waves, DataSet dataSet, CancellationToken cancelToken, IProgress<ProgressInfo> acqProgress, IProgress<ProgressInfo> diskProgress);
		string GetCurrentConfigDescription();
	}
}
