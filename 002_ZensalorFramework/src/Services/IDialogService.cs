using System;
using System.Threading.Tasks;

namespace Zensalor.Framework.Services
{
    /// <summary>
    /// Icons supported in custom dialogs
    /// </summary>
    public enum DialogIcons
    {
        None,
        Info,
        Warning,
        Error,
        Question
    }

    /// <summary>
    /// Dialog result types
    /// </summary>
    public enum DialogResult
    {
        None,

        OK,
        Yes,
        YesToAll,
        No,
        NoToAll,
        Cancel
    }

    /// <summary>
    /// Button arrangements for dialogs
    /// </summary>
    public enum DialogTypes
    {
        /// <summary>
        /// Each value selects the set of buttons shown and so which DialogResult values can come
        /// back.
        /// </summary>
        OK, OKCancel, YesNo, YesNoCancel, YesNoNoToAllCancel
    }

    /// <summary>
    /// Service class providing access to custom GUI dialogs
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Show a warning dialog 
        /// </summary>
        /// <param name="msg">Message to show</param>
        /// <param name="title">Title to show</param>
        /// <param name="type">Dialog button types to show</param>
        Task<DialogResult> ShowWarning(string msg, string title = null, DialogTypes type = DialogTypes.OK);

        /// <summary>
        /// Shows a error dialog
        /// </summary>
        /// <param name="msg">Message to show</param>
        /// <param name="title">Title to show</param>
        /// <param name="type">Dialog button types to show</param>
        Task<DialogResult> ShowError(string msg, string title = null, DialogTypes type = DialogTypes.OK);

        /// <summary>
        /// Shows an info dialog
        /// </summary>
        /// <param name="msg">Message to show</param>
        /// <param name="title">Title to show</param>
        /// <param name="type">Dialog button types to show</param>
        Task<DialogResult> ShowInfo(string msg, string title = null, DialogTypes type = DialogTypes.OK);

        /// <summary>
        /// Shows the dialog with specified icon
        /// </summary>
        Task<DialogResult> ShowDialog(string msg, string title = null, DialogTypes type = DialogTypes.OK, DialogIcons icon = DialogIcons.None);

        /// <summary>
        /// Shows generic content control inside an overlay
        /// </summary>
        /// <param name="content"></param>
        /// <param name="type"></param>
        Task<DialogResult> ShowContent(object content, DialogTypes type = DialogTypes.OK);

        /// <summary>
        /// Shows a custom view-model dialog and returns the result it produces.
        /// </summary>
        Task<T> ShowDialog<T>(ViewModel.DialogViewModel<T> vm);

        /// <summary>
        /// Shows a new workspace window/tab
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="disposeOnClose">Dispose workspace view-model when closed? Default is false.</param>
        void ShowWorkspace(ViewModel.WorkspaceViewModel vm, bool disposeOnClose = false);

        void ShowWorkspaceWindow(ViewModel.WorkspaceViewModel vm);

        /// <summary>
        /// The optional token source lets the dialog cancel the running work.
        /// </summary>
        void ShowProgress(string description, bool isIndeterminate, Progress<double> progress, System.Threading.CancellationTokenSource cts = null);
        bool IsOpen { get; }
        object DialogContent { get; }

        /// <summary>
        /// Shows an Open File Dialog
        /// </summary>
        Task<string> ShowOpenFileDialog(string title, string filter);
        /// <summary>
        /// Like ShowOpenFileDialog, but returns every file the user selects.
        /// </summary>
        Task<string[]> ShowOpenMultipleFileDialog(string title, string filter);

        /// <summary>
        /// Shows a Save File Dialog
        /// </summary>
        Task<string> ShowSaveFileDialog(string title, string filter, string defaultName = null);

        /// <summary>
        /// Shows folder browser dialog
        /// </summary>
        Task<string> GetDirectory(string startPath = null);

        /// <summary>
        /// Shows a dialog to edit a string value
        /// </summary>
        Task<string> EditString(string title, string initialValue, Func<string, string> validation = null);

        /// <summary>
        /// Shows a a dialog to edit a double value. 
        /// </summary>
        Task<double> EditDouble(string title, double initialValue, double minValue = double.MinValue, double maxValue = double.MaxValue);
    }
}
