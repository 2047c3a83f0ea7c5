namespace Zensalor.Core
{
    /// <summary>
    /// Provides a way to render an object as selected and enable/disable certain functionality.
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// Gets or sets a value indicating whether to indicate "selected" to the user.
        /// </summary>
        bool IsSelected { get; set; }
    }
}
