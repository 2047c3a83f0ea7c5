/*
 * Camera-specific layer over ImageSource. It adds the model and serial number, exposure and
 * frame-rate settings, and the limits for those settings, which only subclasses may set.
 */
namespace Zensalor.Core
{
    public abstract class CameraDevice : ImageSource
    {
        double _minExposureTime;
        double _maxExposureTime;

        double _maxFrameRate;

        public CameraDevice()
        { }

        public string ModelName { get; protected set; }
        /// <summary>
        /// Empty unless a subclass overrides it.
        /// </summary>
        public virtual string SerialNumber => string.Empty;

        /// <summary>
        /// Virtual so a subclass can act on the value when it is set; the base implementation only
        /// stores it.
        /// </summary>
        public virtual double ExposureTime { get; set; }

        public double MinExposureTime
        {
            get { return _minExposureTime; }
            protected set
            {
                _minExposureTime = value;
                this.OnPropertyChanged(nameof(MinExposureTime));
            }
        }

        public double MaxExposureTime
        {
            get { return _maxExposureTime; }
            protected set
            {
                _maxExposureTime = value;
                this.OnPropertyChanged(nameof(MaxExposureTime));
            }
        }

        public virtual double FrameRate { get; set; }

        /// <summary>
        /// Unlike the other limits, setting this raises no change notification.
        /// </summary>
        public double MinFrameRate { get; protected set; }

        public double MaxFrameRate
        {
            get { return _maxFrameRate; }
            protected set
            {
                _maxFrameRate = value;
                this.OnPropertyChanged(nameof(MaxFrameRate));
            }
        }
    }
}
