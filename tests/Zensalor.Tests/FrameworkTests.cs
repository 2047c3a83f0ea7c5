/*
 * Tests the framework's view models and commands without a user interface. A DispatchProxy stands
 * in for the dialog service and records each call, so tests can check which dialogs a view model
 * asks for. The tests cover folder browsing in the file picker, the results of dialog buttons,
 * input validation, icon resources, closing of workspaces and progress windows, and the relay and
 * undoable commands. They also check the shared visibility helper.
 */
using System.ComponentModel;
using System.Reflection;
using Zensalor.Core.Pipes;
using Zensalor.Framework;
using Zensalor.Framework.Services;
using Zensalor.Framework.ViewModel;

namespace Zensalor.Tests;

/// <summary>
/// The host application's dialog service, as a proxy that records each call and answers OK.
/// </summary>
public class DialogRecorder : DispatchProxy
{
    /// <summary>
    /// Calls are kept in the order they arrive, each with the method name and its argument array.
    /// </summary>
    public List<(string Method, object[] Args)> Calls { get; } = new();

    protected override object Invoke(MethodInfo method, object[] args)
    {
        Calls.Add((method.Name, args));
        // Every call is answered with an already-completed OK result. This only fits service
        // methods that return Task<DialogResult>.
        return Task.FromResult(DialogResult.OK);
    }
}

public class FrameworkTests
{
    /// <summary>
    /// Polls for up to five seconds, because Progress&lt;T&gt; delivers reports asynchronously
    /// rather than inside Report.
    /// </summary>
    private static bool WaitFor(Func<bool> condition) => SpinWait.SpinUntil(condition, 5000);

    [Fact]
    public void FilePickerBrowsesFoldersThroughItsViewModel()
    {
        using var folder = new TempFolder();
        var sub = Directory.CreateDirectory(folder.File("sub")).FullName;
        foreach (var name in new[] { "a.tif", "b.GSD", "c.txt" })
            File.WriteAllText(folder.File(name), "");
        var dialogs = DispatchProxy.Create<IDialogService, DialogRecorder>();
        // The extension filter ignores case, so "b.GSD" is listed and "c.txt" is not. Folders come
        // first, and without a filter all four entries appear.
        var picker = new FilePicker(folder.Path, ".tif", ".gsd");
        var vm = new FilePickerViewModel(picker, dialogs);

        Assert.Equal("sub", picker.DirectoryContents[0].Name);
        Assert.Equal(["a.tif", "b.GSD"], picker.DirectoryContents.Skip(1).Select(f => f.Name).Order());
        Assert.Equal(4, new FilePicker(folder.Path).DirectoryContents.Count);

        var raised = new List<string>();
        vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        vm.CurrentPath = sub;
        Assert.Equal(sub, vm.CurrentPath);
        Assert.Contains(nameof(vm.CurrentPath), raised);
        Assert.Empty(picker.DirectoryContents);
        File.WriteAllText(Path.Combine(sub, "d.tif"), "");
        // The listing is not refreshed on its own; UpdateCommand reads the folder again.
        vm.UpdateCommand.Execute(null);
        Assert.Equal("d.tif", Assert.Single(picker.DirectoryContents).Name);
        // A trailing separator must not stop MoveUp from reaching the parent folder.
        vm.CurrentPath = sub + Path.DirectorySeparatorChar;
        vm.MoveUpCommand.Execute(null);
        Assert.Equal(folder.Path, vm.CurrentPath);

        // An empty path is refused: the current path stays, and a single dialog is shown with the
        // Error icon as its fourth argument.
        vm.CurrentPath = "";
        Assert.Equal(folder.Path, vm.CurrentPath);
        var call = Assert.Single(((DialogRecorder)(object)dialogs).Calls);
        Assert.Equal(("ShowDialog", DialogIcons.Error), (call.Method, call.Args[3]));
    }

    [Theory]
    [InlineData(DialogTypes.OK, new[] { "OK" }, 0, DialogResult.OK)]
    [InlineData(DialogTypes.OKCancel, new[] { "OK", "CANCEL" }, 1, DialogResult.Cancel)]
    [InlineData(DialogTypes.YesNo, new[] { "YES", "NO" }, 1, DialogResult.No)]
    [InlineData(DialogTypes.YesNoCancel, new[] { "YES", "NO", "CANCEL" }, 2, DialogResult.Cancel)]
    [InlineData(DialogTypes.YesNoNoToAllCancel, new[] { "YES", "NO", "NO TO ALL", "CANCEL" }, 2, DialogResult.NoToAll)]
    public void DialogButtonsSetTheResultOfTheFirstClick(DialogTypes type, string[] buttons, int clicked, DialogResult result)
    {
        var dialog = new DialogViewModel(type);
        Assert.Equal(buttons, dialog.Commands.Select(c => c.DisplayName));
        // Only the first click sets the result, so the later click on Commands[0] is ignored.
        dialog.Commands[clicked].Command.Execute(null);
        dialog.Commands[0].Command.Execute(null);
        Assert.Equal(result, dialog.GetTask().Result);
    }

    [Fact]
    public void DialogViewModelsValidateAndPickIcons()
    {
        Assert.Throws<ArgumentException>(() => new DialogViewModel((DialogTypes)99));

        // The validator returns an error text or null. While it returns text, AcceptCommand is
        // disabled and the IDataErrorInfo indexer reports that text for Value.
        var text = new StringViewModel("", "Name", v => string.IsNullOrEmpty(v) ? "Required" : null);
        Assert.False(text.AcceptCommand.CanExecute(null));
        Assert.Equal("Required", ((IDataErrorInfo)text)[nameof(text.Value)]);
        text.Value = "probe";
        Assert.True(text.AcceptCommand.CanExecute(null));
        text.AcceptCommand.Execute(null);
        Assert.Equal(("probe", "Name"), (text.GetTask().Result, text.DisplayName));
        var cancelled = new StringViewModel("x", "Name");
        // The second command cancels, which ends the task as cancelled instead of giving it a
        // result.
        cancelled.Commands[1].Command.Execute(null);
        Assert.True(cancelled.GetTask().IsCanceled);

        // A WPF host registers the pack scheme; on this runtime the test does it the same way.
        if (!UriParser.IsKnownScheme("pack"))
            UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
        // Compiled resource keys are lower case, hence the lower-cased icon names in the check
        // below.
        using var resourceStream = typeof(DialogViewModel).Assembly.GetManifestResourceStream("Zensalor.Framework.g.resources");
        var resources = new System.Resources.ResourceReader(resourceStream).Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key).ToList();
        foreach (var icon in new[] { DialogIcons.Info, DialogIcons.Warning, DialogIcons.Error, DialogIcons.Question })
        {
            var message = new MessageDialogViewModel("msg", "title", DialogTypes.OK, icon);
            Assert.EndsWith($"/Resources/Icons/{icon}.png", message.Image.ToString());
            Assert.Contains($"resources/icons/{icon.ToString().ToLowerInvariant()}.png", resources);
        }
        Assert.Null(new MessageDialogViewModel("msg", "title", DialogTypes.OK, DialogIcons.None).Image);
    }

    /// <summary>
    /// Closing asks OnClose first, and RequestClose is raised only when Cancel stays false.
    /// </summary>
    private sealed class Workspace : WorkspaceViewModel
    {
        public bool KeepOpen { get; set; }

        protected override Task OnClose(CancelEventArgs e)
        {
            e.Cancel = KeepOpen;
            return Task.CompletedTask;
        }
    }

    [Fact]
    public void WorkspacesCloseUnlessTheyCancel()
    {
        var workspace = new Workspace { KeepOpen = true };
        var closed = 0;
        workspace.RequestClose += (_, _) => closed++;
        workspace.CloseCommand.Execute(null);
        Assert.Equal(0, closed);
        workspace.KeepOpen = false;
        workspace.CloseCommand.Execute(null);
        Assert.Equal(1, closed);
    }

    [Fact]
    public void ProgressWindowClosesAtHundredOrOnCancel()
    {
        var progress = new Progress<double>();
        // This progress view model is created as not cancellable.
        var vm = new ProgressViewModel("work", false, progress);
        var closed = false;
        vm.RequestClose += (_, _) => closed = true;
        ((IProgress<double>)progress).Report(40);
        Assert.True(WaitFor(() => vm.ProgressValue == 40));
        Assert.False(vm.IsComplete || vm.IsCancelable);
        ((IProgress<double>)progress).Report(100);
        // A report of 100 marks the view model complete and raises RequestClose.
        Assert.True(WaitFor(() => closed));
        Assert.True(vm.IsComplete);

        var cts = new CancellationTokenSource();
        var cancellable = new ProgressViewModel("work", true, new Progress<double>(), cts);
        var cancelClosed = false;
        cancellable.RequestClose += (_, _) => cancelClosed = true;
        // Cancel requests cancellation on the token source and closes the window without marking
        // it complete.
        cancellable.CancelCommand.Execute(null);
        Assert.True(cts.IsCancellationRequested && cancelClosed && cancellable.IsCancelable);
        Assert.False(cancellable.IsComplete);
    }

    [Fact]
    public void CommandsRunUndoAndRefuseMissingDelegates()
    {
        var runs = new List<object>();
        // The predicate gates CanExecute; a command built without one can always execute.
        var relay = new RelayCommand(runs.Add, p => p is int);
        relay.Execute(3);
        Assert.Equal([3], runs);
        Assert.True(relay.CanExecute(1) && !relay.CanExecute("x") && new RelayCommand(_ => { }).CanExecute(null));

        var log = new List<string>();
        // Here CanExecute is p != null, which is why the null check after Undo is false.
        var undoable = new UndoableCommand(p => log.Add($"do {p}"), () => log.Add("undo"), () => log.Add("dispose"), p => p != null);
        undoable.Execute(1);
        undoable.Undo();
        Assert.False(undoable.CanExecute(null));
        undoable.Dispose();
        Assert.Equal(["do 1", "undo", "dispose"], log);
        // After Dispose, Execute throws NullReferenceException and CanExecute(null) returns true.
        Assert.Throws<NullReferenceException>(() => undoable.Execute(2));
        Assert.True(undoable.CanExecute(null));
    }

    [Fact]
    public void VisibilityHelperIsSharedAndRaisesBothProperties()
    {
        // The view model base exposes the single shared helper, and setting ShowAdvanced raises
        // ShowAdvanced and then AdvancedVisibility.
        Assert.Same(VisibilityHelper.Instance, ViewModelBase.VisibilityHelper);
        var raised = new List<string>();
        VisibilityHelper.Instance.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        VisibilityHelper.Instance.ShowAdvanced = true;
        Assert.True(VisibilityHelper.Instance.ShowAdvanced);
        Assert.Equal(["ShowAdvanced", "AdvancedVisibility"], raised);
    }
}
