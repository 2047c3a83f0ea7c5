using Zensalor.Core;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// ViewModel for workspaces. This is like a tabbed document view.
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase, ISelectable
    {
        private bool _isSelected;
        private bool _isVisible;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceViewModel"/> class.
        /// </summary>
        protected WorkspaceViewModel()
        {
            // CanClose is checked before the close command is enabled; derived classes can
            // override it to block the button.
            CloseCommand = new RelayCommand(p => OnRequestClose(), q => CanClose());
            // Workspaces start visible; the setter's equality check means OnVisibilityChanged runs
            // here, since the field starts as false.
            IsVisible = true;
        }

        /// <summary>
        /// Gets the URL of the workspace.
        /// </summary>
        public virtual string Description => DisplayName;

        /// <summary>
        /// Gets or sets a value indicating whether the workspace documnent tab is visible or not.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;

            set
            {
                // Setting the same value again does not raise events or call OnVisibilityChanged.
                if (value == _isVisible)
                {
                    return;
                }

                _isVisible = value;
                // The override sees the new value before listeners are notified.
                OnVisibilityChanged();
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the workspace documnent tab is selected or not.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Gets the command to close this workspace.
        /// </summary>
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Raised when this workspace should be removed.
        /// </summary>
        public event EventHandler RequestClose;

        /// <summary>
        /// Raises the request close event.
        /// </summary>
        protected async void OnRequestClose()
        {
            var args = new CancelEventArgs();
            // Derived classes can await work here, for example asking the user, and set Cancel to
            // keep the workspace open.
            await OnClose(args);
            if (!args.Cancel)
            {
                // Because the method is async void, any exception from OnClose goes to the
                // dispatcher instead of the caller.
                RequestClose?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Occurs when the workspace is about to close.
        /// </summary>
        protected virtual Task OnClose(CancelEventArgs e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Determine whether the workspace can close or not.
        /// </summary>
        protected virtual bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Occurs when the workspace visibility changes.
        /// </summary>
        protected virtual void OnVisibilityChanged()
        {
        }
    }
}
