using Zensalor.Core;
using System;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// Base class for all view models.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject, IDisposable
    {
        private string _statusMsg;
        private string _displayName;
        private bool _isBusy;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
        /// </summary>
        protected ViewModelBase()
        {
        }

        /// <summary>
        /// Gets the name to display for this view model.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            protected set
            {
                _displayName = value;
                // The change is raised on every set, even when the value is unchanged, so bound
                // views always refresh.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the view model is busy.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            protected set
            {
                _isBusy = value;
                // Bindings that show a busy indicator rely on this notification; setting the field
                // directly would leave the view stale.
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Gets the status message.
        /// </summary>
        public string StatusMsg
        {
            get => _statusMsg;
            protected set
            {
                _statusMsg = value;
                // As with the other properties, only derived classes can set this, so the status
                // text stays under the view model's control.
                OnPropertyChanged(nameof(StatusMsg));
            }
        }

        /// <summary>
        /// Gets the shared visibility helper.
        /// </summary>
        public static VisibilityHelper VisibilityHelper => VisibilityHelper.Instance;

        /// <summary>
        /// Disposes the resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            // Dispose only forwards to OnDispose; there is no guard, so calling it twice runs the
            // cleanup twice.
            OnDispose();
        }

        /// <summary>
        /// Occurs when dispose is about to be called on this instance.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
    }
}
