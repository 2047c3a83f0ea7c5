using Zensalor.Core;
using System;
using System.Windows.Input;

namespace Zensalor.Framework
{
    /// <summary>
    /// Command implementing <see cref="ICommand"/> that is undoable.
    /// </summary>
    /// <seealso cref="ICommand" />
    public class UndoableCommand : CommandBase, ICommand
    {
        private Action<object> _execute;
        private Predicate<object> _canExecute;
        private Action _undo;
        private Action _dispose;

        /// <summary>
        /// Initializes a new instance of the <see cref="UndoableCommand"/> class.
        /// </summary>
        /// <param name="execute">The execute method to call when invoking <see cref="Execute(object)"/>.</param>
        /// <param name="undo">The undo method to call when invoking <see cref="Undo()"/>.</param>
        /// <param name="dispose">The dispose method to call when invoking <see cref="Dispose()"/>.</param>
        /// <param name="canExecute">The function to invoke when invoking <see cref="CanExecute(object)"/>.</param>
        public UndoableCommand(Action<object> execute, Action undo, Action dispose, Predicate<object> canExecute = null)
        {
            // Execute, undo and dispose are all required so that any command in the history can be
            // reversed and released.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _undo = undo ?? throw new ArgumentNullException(nameof(undo));
            _dispose = dispose ?? throw new ArgumentNullException(nameof(dispose));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raised when the CanExecute is changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Occurs when dispose is about to be called on this instance.
        /// </summary>
        protected override void OnDispose()
        {
            // The dispose action runs before the references are cleared; after this, Execute and
            // Undo throw NullReferenceException.
            _dispose?.Invoke();

            // Prepare for garbage collection.
            _execute = null;
            // Clearing the delegates lets the objects they captured be collected while this
            // command stays referenced, for example in an undo list.
            _undo = null;
            _canExecute = null;
            _dispose = null;
        }

        /// <summary>
        /// Invokes the execute function.
        /// </summary>
        public override void Execute(object parameter = null)
        {
            _execute.Invoke(parameter);
        }

        /// <summary>
        /// Invokes the undo function.
        /// </summary>
        public override void Undo()
        {
            _undo.Invoke();
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to nulll.</param>
        public bool CanExecute(object parameter)
        {
            // Without a predicate the command can always run.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        /// <summary>
        /// Raises the command can execute changed event.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Nothing raises this automatically; callers must invoke it when conditions change, so
            // bound buttons re-query CanExecute.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
