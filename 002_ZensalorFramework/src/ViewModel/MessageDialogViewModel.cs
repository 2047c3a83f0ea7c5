using Zensalor.Framework.Services;
using System;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// Contains the data for a message window that contains text that can describe a hint or 
    /// give context to the window.
    /// </summary>
    public class MessageDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// These are pack URIs into this assembly's resources, so the icons resolve no matter which
        /// application hosts the dialog.
        /// </summary>
        private static readonly string infoImage = "pack://application:,,,/Zensalor.Framework;component/Resources/Icons/Info.png";
        private static readonly string warningImage = "pack://application:,,,/Zensalor.Framework;component/Resources/Icons/Warning.png";
        private static readonly string errorImage = "pack://application:,,,/Zensalor.Framework;component/Resources/Icons/Error.png";
        private static readonly string questionImage = "pack://application:,,,/Zensalor.Framework;component/Resources/Icons/Question.png";

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageDialogViewModel"/> class.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="type">The buttons to display in the dialog.</param>
        /// <param name="icon">The icon to display.</param>
        public MessageDialogViewModel(string message, string title, DialogTypes type, DialogIcons icon) : base(type)
        {
            // Any icon value not listed here leaves Image null, so the dialog shows no icon.
            switch (icon)
            {
                case DialogIcons.Info:
                    Image = new Uri(infoImage);
                    break;
                case DialogIcons.Error:
                    Image = new Uri(errorImage);
                    break;
                case DialogIcons.Warning:
                    Image = new Uri(warningImage);
                    break;
                case DialogIcons.Question:
                    Image = new Uri(questionImage);
                    break;
            }

            // The buttons are already added by the base constructor before the title and message
            // are set.
            DisplayName = title;
            Message = message;
        }

        /// <summary>
        /// Gets the image to display in the dialog.
        /// </summary>
        public Uri Image { get; protected set; }

        /// <summary>
        /// Gets the text to display in the dialog.
        /// </summary>
        public string Message { get; protected set; }
    }
}
