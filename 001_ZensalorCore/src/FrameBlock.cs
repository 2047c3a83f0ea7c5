using System;
using System.Collections.Generic;
using System.Linq;

namespace Zensalor.Core;

/// <summary>
/// A blocking an image frames, represents a movie/sequence of frames. Can also be used
/// for multiframe display etc.
/// </summary>
public class FrameBlock : IImageSequence, IReadOnlyList<Frame>, ITimeSeries
{
    readonly List<Frame> _frames;

    /// <summary>
    /// Create a framgeblock from a collection of frames with passed parameters.
    /// </summary>
    /// <param name="frames"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="bitDepth"></param>
    /// <param name="dt"></param>
    /// <param name="t0"></param>
    /// <param name="name"></param>
    public FrameBlock(IEnumerable<Frame> frames, int width, int height, int bitDepth, double dt, double t0, string name)
    {
        // The frames are copied into a new list, and width, height and bit depth are taken as
        // given. They are not checked against the frames.
        _frames = frames.ToList();
        Width = width;
        Height = height;
        BitDepth = bitDepth;
        SamplingTime = dt;
        StartTime = t0;
        Name = name;
        Scale = new ImageScale();
    }

    public int Count => _frames.Count;

    public Frame this[int index] => _frames[index];

    public IEnumerator<Frame> GetEnumerator() => _frames.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public string Name { get; }

    public int Width { get; }

    public int Height { get; }

    public int BitDepth { get; }

    public double SamplingTime { get; }

    public double StartTime { get; }

    public ImageScale Scale { get; }

    /// <summary>
    /// Copies the pixel at coordinate (x,y) of each contained frame into buffer
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="buffer"></param>
    public void GetSignal(int x, int y, Span<double> buffer)
    {
        // The buffer must hold at least Count values. Coordinates are clamped by Frame.GetPixel.
        for (var i = 0; i < _frames.Count; i++)
            buffer[i] = _frames[i].GetPixel(x, y);
    }

    /// <summary>
    /// Copies the pixel at coordinate (x,y) of each contained frame into buffer
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="buffer"></param>
    public void GetSignal(int x, int y, Span<ushort> buffer)
    {
        GetSignal(x, y, 0, _frames.Count, buffer);
    }

    /// <summary>
    /// Copies a range of frames pixel at coordinate (x,y) into buffer
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="buffer"></param>
    public void GetSignal(int x, int y, int startIndex, int endIndex, Span<ushort> buffer)
    {
        // endIndex is exclusive, and values are written at their frame index, not from the start
        // of the buffer.
        for (var i = startIndex; i <= endIndex - 1; i++)
            buffer[i] = _frames[i].GetPixel(x, y);
    }

    /// <summary>
    /// Creates a Signal from a the values of a single pixel coordinate (x,y) in all frames
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public Signal GetSignal(int x, int y)
    {
        // x and y are given based un bitmaps coordinates,
        // i.e. the first (left-to-right), second (top-to-bottom) value
        var buff = new ushort[_frames.Count];
        GetSignal(x, y, buff);
        // SamplingTime and StartTime become the time axis of the signal. It holds one raw sample
        // per frame.
        return new Signal(buff, SamplingTime, StartTime, SignalFormats.Raw)
        {
            Name = $"{Name} ({x},{y})"
        };
    }
}
