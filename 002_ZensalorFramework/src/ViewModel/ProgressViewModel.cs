using System;
using System.Threading;
using System.Windows.Input;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// Contains the data for a progress window.
    /// </summary>
    public class ProgressViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressViewModel"/> class.
        /// </summary>
        /// <param name="title">The title of the progress window.</param>
        /// <param name="isIndeterminate">Value that specifies whether the progress is indeterminate or determinate.</param>
        /// <param name="progress">The progress object to monitor for changes.</param>
        /// <param name="cts">The cancellation token source object.</param>
        public ProgressViewModel(string title, bool isIndeterminate, Progress<double> progress, CancellationTokenSource cts = null)
        {
            DisplayName = title;

            // The event is raised on the context where the Progress object was created, usually
            // the UI thread, so bindings can update.
            progress.ProgressChanged += (s, e) =>
            {
                ProgressValue = e;

                // A report of 100 or more closes the window by itself; a task that never reports
                // 100 must close it another way.
                if (ProgressValue >= 100)
                {
                    // IsComplete is set before the close request so close handlers can tell
                    // completion from cancellation.
                    IsComplete = true;
                    OnRequestClose();
                }
            };

            CancelCommand = new RelayCommand(p =>
            {
                // Without a token source this only closes the window; the running work is not
                // stopped.
                cts?.Cancel();
                OnRequestClose();
            });

            IsIndeterminate = isIndeterminate;
            // The view shows a cancel button only when the work can actually be cancelled.
            IsCancelable = cts != null;
        }

        /// <summary>
        /// Gets a value that indicates whether the indicator is complete.
        /// </summary>
        public bool IsComplete { get; private set; }

        /// <summary>
        /// Gets a value that indicates whether the indicator is indeterminate.
        /// </summary>
        public bool IsIndeterminate { get; }

        /// <summary>
        /// Gets a value that indicates whether cancelation is allowed.
        /// </summary>
        public bool IsCancelable { get; }

        /// <summary>
        /// Gets the command to invoke when the cancel button is clicked.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets or sets the progress value from 0 to 100 for this task.
        /// </summary>
        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        private double _progressValue;
    }
}
