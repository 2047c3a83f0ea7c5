using Zensalor.Core;
using Zensalor.Core.Pipes;
using Zensalor.Framework.IO;
using Zensalor.Framework.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;

namespace Zensalor.Framework.ViewModel
{
    /// <summary>
    /// Contains the view model for a file picker dialog.
    /// </summary>
    public class FilePickerViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilePickerViewModel"/> class.
        /// </summary>
        /// <param name="model">The file picker data model.</param>
        /// <param name="dialogService">The dialog window service.</param>
        public FilePickerViewModel(FilePicker model, IDialogService dialogService)
        {
            // The model is required, because every property here reads through it.
            _model = model ?? throw new ArgumentNullException(nameof(model));

            // Errors are reported through this service instead of being thrown to the UI, so it
            // must be present.
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            DisplayName = "File browser";

           MoveUpCommand = new RelayCommand(p => MoveUp());
            UpdateCommand = new RelayCommand(p => Update());

            // The model's property names are translated into this view model's names so bindings
            // on CurrentPath and SelectedFile update.
            _model.PropertyChanged += Model_PropertyChanged;
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other model properties are not forwarded.
            if (e.PropertyName == nameof(FilePicker.SelectedDirectory))
            {
                OnPropertyChanged(nameof(CurrentPath));
            }
            else if (e.PropertyName == nameof(FilePicker.SelectedFile))
            {
                OnPropertyChanged(nameof(SelectedFile));
            }
        }

        /// <summary>
        /// Gets an array of file extensions to include in the view. If the array is empty all files
        /// are returned.
        /// </summary>
        public IReadOnlyList<string> FileExtensions => _model.FileExtensions;

        /// <summary>
        /// Gets the file picker model.
        /// </summary>
        public FilePicker Model => _model;

        /// <summary>
        /// Gets the command to move the current directory up one level.
        /// </summary>
        public ICommand MoveUpCommand { get; }

        /// <summary>
        /// Gets the command to update the directory contents.
        /// </summary>
        public ICommand UpdateCommand { get; }

        /// <summary>
        /// Gets or sets the command to invoke when a file is selected.
        /// </summary>
        public ICommand OpenCommand { get; set; }

        /// <summary>
        /// Gets or sets the selected directory path.
        /// </summary>
        public string CurrentPath
        {
            // This assumes the model always has a selected directory; a null one would throw here.
            get => _model.SelectedDirectory.FullName;
            set
            {
                try
                {
                    var dir = new DirectoryInfo(value);

                    // A path that does not exist is ignored silently, and the old directory stays
                    // selected.
                    if (dir.Exists)
                    {
                        _model.SelectedDirectory = dir;
                    }
                }
                catch (Exception e)
                {
                    // Invalid paths, such as ones with illegal characters, end up here and are
                    // shown to the user instead of crashing the binding.
                    _dialogService.ShowDialog(e.Message, "Cannot open directory", DialogTypes.OK, DialogIcons.Error);
                }
                finally
                {
                    // This is raised even when the path was rejected, so a text box bound to it
                    // snaps back to the real current directory.
                    OnPropertyChanged(nameof(CurrentPath));
                }
            }
        }

        /// <summary>
        /// Gets the selected file path.
        /// </summary>
        public string SelectedFile => _model.SelectedFile?.FullName;

        private void MoveUp()
        {
            try
            {
                // Parent is null at a root, for example "C:\", so moving up stops there.
                var parent = _model.SelectedDirectory.Parent;

                if (parent != null)
                {
                    _model.SelectedDirectory = parent;
                }
            }
            catch (Exception e)
            {
                _dialogService.ShowDialog(e.Message, "Error", DialogTypes.OK, DialogIcons.Error);
            }
        }

        private void Update()
        {
            try
            {
                // Errors such as denied access during a refresh are shown in a dialog rather than
                // propagated.
                _model.UpdateDirectoryContents();
            }
            catch (Exception e)
            {
                _dialogService.ShowDialog(e.Message, "Error", DialogTypes.OK, DialogIcons.Error);
            }
        }

        private IDialogService _dialogService;
        private FilePicker _model;
    }
}
