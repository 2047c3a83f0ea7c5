/*
 * Camera settings exposed for data binding with change notification, including the frame-rate
 * limit, start time, frame count and a flag marking whether the camera is bound.
 */
using System.ComponentModel;

namespace Zensalor.Core
{
    public interface IBindableCamera : INotifyPropertyChanged
    {
        CameraTriggerModes TriggerMode { get; }

        double FrameRate { get; set; }

        double MaxFrameRate { get; }

        int StartTime { get; set; }

        int NumberOfFrames { get; set; }

        bool IsBound { get; set; }
    }
}
