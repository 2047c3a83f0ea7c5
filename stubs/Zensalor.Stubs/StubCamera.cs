// Stand-in for a camera device driver: the real camera is hardware these machines lack. It only
// does what a driver does for Hardware.ImageSource: it sets the sensor and the number of regions
// the device supports, and pushes the frames it captures into the source's Stream.
using Zensalor.Core;

namespace Zensalor.Stubs;

public class StubCamera : Zensalor.Core.Hardware.ImageSource
{
    public StubCamera(string name, ImageSensor sensor, int maxNumberOfRegions)
    {
        Name = name;
        Sensor = sensor;
        _maxNumberOfRegions = maxNumberOfRegions;
    }

    /// <summary>
    /// Hands a frame read off the device to the stream, as the driver's acquisition loop does.
    /// </summary>
    public void Capture(Frame frame) => Stream.SetFrame(frame);
}
