namespace Zensalor.Core.Drawing
{
    /// <summary>
    /// Lets drawing code set a color without depending on the shape interfaces.
    /// </summary>
    public interface IColored
    {
        /// <summary>
        /// Gets or sets the <see cref="Color"/> used to when drawing the object.
        /// </summary>
        Color Color { get; set; }
    }
}
