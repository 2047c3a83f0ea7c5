/*
 * Writes a whole sequence with progress and cancellation, returning a read-only list of strings,
 * or saves one frame.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zensalor.Core
{
    public interface IImageSequenceWriter
    {
        IReadOnlyList<string> Save(ImageSequence sequence, IProgress<ProgressInfo> progress, CancellationToken cancelToken);

        void Save(Frame frame);
    }
}
