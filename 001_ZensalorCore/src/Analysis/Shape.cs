using Zensalor.Core.Drawing;

namespace Zensalor.Core.Analysis;

/// <summary>
/// Base of the shapes a <see cref="ShapeCollection"/> saves and loads.
/// </summary>
public abstract class Shape : ObservableObject, IShape
{
    private string _name = Guid.NewGuid().ToString();
    private Color _color = Color.Magenta;
    private bool _isVisible = true;
    private bool _isRemovable = true;

    public string Name
    {
        get => _name;
        set => SetField(ref _name, value);
    }

    public Color Color
    {
        get => _color;
        set => SetField(ref _color, value);
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => SetField(ref _isVisible, value);
    }

    /// <summary>
    /// False for shapes the user must not delete, such as a sequence's "All pixels" mask.
    /// </summary>
    public bool IsRemovable
    {
        get => _isRemovable;
        set => SetField(ref _isRemovable, value);
    }
}
