/*
 * Reads a stored image sequence. It exposes metadata and an estimated data size, and can open the
 * whole sequence with progress reporting and cancellation. It can also fetch single frames, the
 * background, the reference, the mask and embedded signals.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zensalor.Core
{
    public interface IImageSequenceReader
    {
        ImageSequenceMetadata Metadata { get; }

        string FileName { get; }

        long EstimateDataSize();

        ImageSequence Open(IProgress<double> progress, CancellationToken cancelToken);

        Frame GetFrame(int index);

        Frame GetBackground();

        Frame GetReference();

        byte[] GetMask();

        // non image sequence.
        List<Signal> GetEmbeddedSignals();
    }
}
