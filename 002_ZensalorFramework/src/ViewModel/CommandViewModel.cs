using System;
using System.Windows.Input;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// Defines a command that can be displayed as a button in the UI.
    /// </summary>
    public class CommandViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandViewModel"/> class.
        /// </summary>
        /// <param name="displayName">The text displayed in the button.</param>
        /// <param name="command">The command to execute after clicking the button.</param>
        public CommandViewModel(string displayName, ICommand command)
        {
            // A null display name is accepted and shown as empty; only the command is required.
            DisplayName = displayName;
            // Every button must have a command to run, so a missing one fails at construction
            // rather than at the first click.
            Command = command ?? throw new ArgumentNullException(nameof(command));
        }

        /// <summary>
        /// Gets the command to execute after clicking the button.
        /// </summary>
        public ICommand Command { get; private set; }

        /// <summary>
        /// Gets or sets the image associated with this command.
        /// </summary>
        public string Icon { get; set; }
    }
}
