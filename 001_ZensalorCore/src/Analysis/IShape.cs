using Zensalor.Core.Drawing;

namespace Zensalor.Core.Analysis
{
    /// <summary>
    /// Represents an data structure that describes a simple shape that's used for analyzing and filtering data.
    /// </summary>
    public interface IShape
    {
        /// <summary>
        /// Gets or sets a friendly name to identify this shape. Default value is a new GUID.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Color"/> used to when drawing the object.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Gets a value indicating whether this object will be rendered.
        /// </summary>
        bool IsVisible { get; set; }
    }
}
