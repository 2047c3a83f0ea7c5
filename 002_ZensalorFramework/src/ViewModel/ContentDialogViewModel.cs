using Zensalor.Framework.Services;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// Contains the data for a dialog window that contains custom content.
    /// </summary>
    public class ContentDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentDialogViewModel"/> class.
        /// </summary>
        /// <param name="content">The content for the dialog.</param>
        /// <param name="dialogType">The buttons displayed in the dialog.</param>
        public ContentDialogViewModel(object content, DialogTypes dialogType) : base(dialogType)
        {
            // The content is stored as given, and null is allowed; the view decides how to present
            // it.
            Content = content;
        }

        /// <summary>
        /// Gets the content for the dialog.
        /// </summary>
        public object Content { get; }
    }
}
