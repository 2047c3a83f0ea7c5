using System;
using System.Windows.Input;

namespace Zensalor.Framework
{
    /// <summary>
    /// Command that runs a delegate, enabled while its predicate holds.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">The method to call when the command runs.</param>
        /// <param name="canExecute">Decides whether the command can run; without it the command always can.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raised by WPF whenever bound controls should query <see cref="CanExecute(object)"/> again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        /// <inheritdoc />
        public void Execute(object parameter) => _execute(parameter);
    }
}
