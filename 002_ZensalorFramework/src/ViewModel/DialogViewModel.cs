using Zensalor.Framework.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// Contains the data for a dialog window that returns a dialog result.
    /// </summary>
    public class DialogViewModel : DialogViewModel<DialogResult>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModel"/> class.
        /// </summary>
        public DialogViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModel"/> class.
        /// </summary>
        /// <param name="type">The buttons to display in the dialog.</param>
        public DialogViewModel(DialogTypes type)
        {
            // Buttons are added in the order they should appear, so the affirmative choice comes
            // first and Cancel last.
            switch (type)
            {
                case DialogTypes.OK:
                    AddResultCommand("OK", DialogResult.OK);
                    return;
                case DialogTypes.OKCancel:
                    AddResultCommand("OK", DialogResult.OK);
                    AddResultCommand("CANCEL", DialogResult.Cancel);
                    return;
                case DialogTypes.YesNo:
                    AddResultCommand("YES", DialogResult.Yes);
                    AddResultCommand("NO", DialogResult.No);
                    return;
                case DialogTypes.YesNoCancel:
                    AddResultCommand("YES", DialogResult.Yes);
                    AddResultCommand("NO", DialogResult.No);
                    AddResultCommand("CANCEL", DialogResult.Cancel);
                    return;
                case DialogTypes.YesNoNoToAllCancel:
                    AddResultCommand("YES", DialogResult.Yes);
                    AddResultCommand("NO", DialogResult.No);
                    AddResultCommand("NO TO ALL", DialogResult.NoToAll);
                    AddResultCommand("CANCEL", DialogResult.Cancel);
                    return;
                default:
                    // An undefined enum value, such as a cast integer, fails here instead of
                    // producing a dialog with no way to close it.
                    throw new ArgumentException("Unknown dialog type");
            }
        }

        private void AddResultCommand(string displayName, DialogResult result)
        {
            // TrySetResult lets only the first click set the result; later clicks on any button
            // are ignored rather than throwing.
            Commands.Add(new CommandViewModel(displayName, new RelayCommand(p => _tcs.TrySetResult(result))));
        }
    }

    /// <summary>
    /// Contains the data for a dialog window that returns a value.
    /// </summary>
    /// <typeparam name="T">The type of the dialog result.</typeparam>
    public class DialogViewModel<T> : ViewModelBase
    {
        /// <summary>
        /// The completion source for the dialog result.
        /// </summary>
        protected TaskCompletionSource<T> _tcs;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModel{T}"/> class.
        /// </summary>
        public DialogViewModel()
        {
            // The list is filled by derived constructors, which run after this one, so it must
            // exist before them.
            Commands = new List<CommandViewModel>();
            // Each dialog instance completes exactly once through this source; a new view model is
            // needed for every showing.
            _tcs = new TaskCompletionSource<T>();
        }

        /// <summary>
        /// Gets the commands displayed as buttons in the dialog.
        /// </summary>
        public List<CommandViewModel> Commands { get; private set; }

        internal Task<T> GetTask()
        {
            // The caller awaits this task until a button sets its result; a dialog closed without
            // a button leaves it pending.
            return _tcs.Task;
        }
    }
}
