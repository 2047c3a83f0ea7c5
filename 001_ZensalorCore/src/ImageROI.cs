using System;
using System.Xml.Serialization;

namespace Zensalor.Core;

/// <summary>
/// Defines a region of interest on an image. As coordiantes is 
/// used a image coordinate system, where the origo it the top-left
/// corner.
/// </summary>
[Serializable]
public class ImageROI : ObservableObject
{
    /// <summary>
    /// Create an image ROI
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="w"></param>
    /// <param name="h"></param>
    public ImageROI(int x, int y, int w, int h)
    {
        // No bounds are checked here, so zero or negative sizes are accepted.
        Width = w;
        Height = h;
        X = x;
        Y = y;
    }

    /// <summary>
    /// Create a new image ROI
    /// </summary>
    public ImageROI()
    {

    }

    /// <summary>
    /// Sets or gets the width of this ROI
    /// </summary>
    public int Width {get; set; }

    /// <summary>
    /// Sets or gets the height of this ROI
    /// </summary>
    public int Height { get; set; }

    /// <summary>
    /// Sets or gets the top-left x coordinate
    /// </summary>
    public int X { get; set; }

    /// <summary>
    /// Sets of gets the top-left y coordinate
    /// </summary>
    public int Y { get; set; }

    /// <summary>
    /// Gets or sets the position of the upper left corner of this ROI
    /// </summary>
    [XmlIgnore]
    public System.Drawing.Point Position
    {
        get => new(X, Y);
        // Setting Position raises one notification for Position. X and Y changes are not announced
        // separately.
        set { X = value.X; Y = value.Y; OnPropertyChanged(nameof(Position));}
    }

    /// <summary>
    /// Converts this object to a rectangle
    /// </summary>
    /// <returns></returns>
    public Drawing.Rectangle ToRect() => new Drawing.Rectangle(X, Y, Width, Height);
}
