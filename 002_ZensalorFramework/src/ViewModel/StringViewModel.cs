using Zensalor.Core.Utility;
using Zensalor.Framework.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// Contains the view model for a string input dialog.
    /// </summary>
    public class StringViewModel : DialogViewModel<string>, IDataErrorInfo
    {
        private readonly Func<string, string> _validation;
        /// <summary>
        /// Only Value is validated; any new validated property must be added to this list and to
        /// GetValidationError.
        /// </summary>
        private readonly List<string> _validatedProperties = new List<string>() { nameof(Value) };

        /// <summary>
        /// Initializes a new instance of the <see cref="StringViewModel"/> class.
        /// </summary>
        /// <param name="initialValue">The initial value to use.</param>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="validation">The validation method to call.</param>
        public StringViewModel(string initialValue, string title, Func<string, string> validation = null)
        {
            _validation = validation;
            Value = initialValue;
            DisplayName = title;

            // OK is enabled only while the validation function returns null for the current value.
            AcceptCommand = new RelayCommand(p => _tcs.TrySetResult(Value), p => IsValid);

            Commands.Add(new CommandViewModel("OK", AcceptCommand));
            // Cancel puts the awaited task into the canceled state, so the awaiting caller
            // receives a TaskCanceledException instead of a value.
            Commands.Add(new CommandViewModel("CANCEL", new RelayCommand(p => _tcs.TrySetCanceled())));
        }

        /// <summary>
        /// Gets the command to invoke when the accept button is clicked.
        /// </summary>
        public ICommand AcceptCommand { get; }

        /// <summary>
        /// Gets or sets the string to display.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// A null object-level error means only per-property errors are shown.
        /// </summary>
        string IDataErrorInfo.Error => null;

        string IDataErrorInfo.this[string propertyName] => GetValidationError(propertyName);

        /// <summary>
        /// Gets a value that indicates whether the data is valid or not.
        /// </summary>
        public bool IsValid
        {
            get
            {
                foreach (var property in _validatedProperties)
                {
                    if (GetValidationError(property) != null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        private string GetValidationError(string propertyName)
        {
            if (propertyName == nameof(Value))
            {
                // The validation function returns an error message, or null when the value is
                // acceptable; with no function every value is valid.
                return _validation?.Invoke(Value);
            }

            return null;
        }
    }
}
