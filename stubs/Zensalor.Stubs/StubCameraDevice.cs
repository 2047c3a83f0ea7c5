// Stand-in for a camera device driver of the older CameraDevice base (Core.ImageSource): the real
// camera is hardware these machines lack. It only sets what a driver reads off the device: the
// sensor, the number of regions it supports and its exposure and frame-rate limits.
using Zensalor.Core;

namespace Zensalor.Stubs;

public class StubCameraDevice : CameraDevice
{
    public StubCameraDevice(ImageSensor sensor, int maxNumberOfRegions)
    {
        Sensor = sensor;
        ModelName = sensor.Model;
        _maxNumberOfRegions = maxNumberOfRegions;
    }

    /// <summary>
    /// Reports the limits the device gives for its current mode, as the driver does on connecting.
    /// </summary>
    public void ReadLimits(double minExposureTime, double maxExposureTime, double maxFrameRate)
    {
        MinExposureTime = minExposureTime;
        MaxExposureTime = maxExposureTime;
        MaxFrameRate = maxFrameRate;
    }
}
