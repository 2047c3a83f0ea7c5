namespace Zensalor.Core.Analysis;

/// <summary>
/// Base for area-type shapes: area, inside test, pixel mask and area change notice.
/// </summary>
public abstract class Surface2D : Shape, ISurface2D
{
    /// <summary>
    /// Indicates that area size has been changed. Rendering systems should redraw shape on this event when area visualization is enabled.
    /// </summary>
    [field: NonSerialized]
    public event EventHandler? AreaChanged;

    public abstract double GetArea();

    /// <summary>
    /// Draws surface on binary mask of specified size.
    /// </summary>
    /// <param name="imageWidth"></param>
    /// <param name="imageHeight"></param>
    /// <returns>Binary mask with width=<paramref name="imageWidth"/> and height=<paramref name="imageHeight"/> byte array</returns>
    public abstract byte[] GetByteArray(int imageWidth, int imageHeight);

    /// <summary>
    /// Draws filled binary surface on specified byte array. All pixels set to 0 will be replaced with 1 where surface was drawn
    /// </summary>
    /// <param name="imageWidth">Width of image = array length</param>
    /// <param name="imageHeight">Height of image = total_size / width</param>
    /// <param name="mask">Byte array buffer. All pixels set to 0 will be replaced with 1 where surface was drawn</param>
    public abstract void FillByteArray(int imageWidth, int imageHeight, byte[] mask);

    /// <summary>
    /// Verifies whether 2d coordinate lies inside surface
    /// </summary>
    /// <param name="x">X-axis value</param>
    /// <param name="y">Y-axis value</param>
    /// <returns>True if coordinate lies inside surface, false otherwise</returns>
    public abstract bool IsInside(double x, double y);

    /// <summary>
    /// Implementation for AreaChanged event's invocation - on this call the AreaChanged event is fired after OnAreaChange()
    /// </summary>
    public void NotifyAreaChanged()
    {
        // Called from here, so subclasses must call NotifyAreaChanged for the hook to run; nothing
        // else in this class calls it.
        OnAreaChange();

        // Perform notification
        AreaChanged?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Default does nothing; override to refresh values that depend on the area before AreaChanged
    /// is raised.
    /// </summary>
    protected virtual void OnAreaChange()
    {
    }
}
