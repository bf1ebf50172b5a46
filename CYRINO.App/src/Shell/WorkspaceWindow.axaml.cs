using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CYRINO.App.Controls;
using CYRINO.App.Workspace;
using CYRINO.App.Widgets.Watchlist;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Shell;

/// <summary>
/// A top-level trading window with its own tab workspace. It belongs to a <see cref="WorkspaceWindows"/>
/// registry; closing it asks whether to close the window or the whole application.
/// </summary>
public partial class WorkspaceWindow : AppWindow, IFullscreenHost
{
    /// <summary>The registry this window belongs to; null only for the designer.</summary>
    private readonly WorkspaceWindows? _windows;

    private readonly WindowPlacementTracker _placement;
    private bool _closeConfirmed;

    /// <summary>Parameterless constructor required by Avalonia.</summary>
    public WorkspaceWindow() : this(null) { }

    public WorkspaceWindow(WorkspaceWindows? windows)
    {
        _windows = windows;
        InitializeComponent();
        MinWidth = 720;
        MinHeight = 420;

        AddHandler(InputElement.KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel);
        Closing += OnClosing;
        // Created after InitializeComponent so the tracker is attached to a fully built window.
        _placement = new WindowPlacementTracker(this);
    }

    private WorkspaceWindowViewModel? ViewModel => DataContext as WorkspaceWindowViewModel;

    /// <summary>Shows the window for a view model, giving it the cascade offset from its parent.</summary>
    public static WorkspaceWindow Open(WorkspaceWindows windows, WorkspaceWindowViewModel viewModel, Window near)
    {
        var window = new WorkspaceWindow(windows) { DataContext = viewModel, WindowStartupLocation = WindowStartupLocation.Manual, };
        // Cascade offset in physical pixels: 40 device-independent pixels at scaling 1.5 gives 60,
        // placing the new window 60 pixels right and down of its parent.
        int offset = (int)(40 * near.RenderScaling);
        // The cascade position is passed alongside any saved placement; the tracker decides which
        // one applies.
        window._placement.Restore(viewModel.Placement, near.Position + new PixelPoint(offset, offset));
        window.Show();
        return window;
    }

    /// <summary>
    /// <see cref="IFullscreenHost"/>: surfaces a widget's control as a layer of this window.
    /// </summary>
    public void ShowFullscreen(Control frame)
    {
        FullscreenLayer.Child = frame;
        // A null frame hides the layer and the workspace beneath shows again.
        FullscreenLayer.IsVisible = frame is not null;
    }

    /// <summary>Captures this window's layout into its view model, for closing or session save.</summary>
    public void StoreLayout()
    {
        Workspace.StoreLayout();
        var viewModel = ViewModel;
        if (viewModel is null) return;
        viewModel.Placement = _placement.Capture();
    }

    /// <summary>The window menu's close item: ask, so a stray click does not lose the work in it.</summary>
    public static Task<ConfirmChoice> AskCloseAsync(Window owner, string? detail)
    {
        return ConfirmDialog.ShowChoiceAsync(owner, "Close window", "Close this window or the whole application?", detail, "Close this window", "Close application");
    }

    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // A close from the OS button goes through the same question, and cancels it, so the window is still
        // open to answer.
        if (!_closeConfirmed && _windows is { IsExiting: false } && e.CloseReason == WindowCloseReason.WindowClosing && ViewModel is { } ableToClose && _windows.Windows.Contains(ableToClose))
        {
            e.Cancel = true;
            // Not awaited: the handler must return with Cancel set before the dialog shows, and
            // the window stays open to answer.
            AskAndCloseAsync();
            return;
        }

        StoreLayout();
        // Discarded only on a user close outside exit, so an application exit keeps the stored
        // layout in the registry for the session.
        if (_windows is { IsExiting: false } && e.CloseReason == WindowCloseReason.WindowClosing && ViewModel is { } viewModel)
            _windows.Discard(viewModel);
    }

    /// <summary>
    /// The window's shortcuts. Tunnelling so they work whatever has focus.
    /// </summary>
    private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
    {
        var modifiers = e.KeyModifiers;
        // Meta counts as Control so the same shortcuts work with the Command key.
        bool control = modifiers.HasFlag(KeyModifiers.Control) || modifiers.HasFlag(KeyModifiers.Meta);
        bool shift = modifiers.HasFlag(KeyModifiers.Shift);
        bool alt = modifiers.HasFlag(KeyModifiers.Alt);

        // Checked before the switch so Ctrl+Alt+letter reaches the catalog first; a letter with no
        // widget falls through to the shortcuts below.
        if (control && alt)
        {
            // Ctrl+Alt+a widget's letter focuses it.
            if (WidgetCatalog.FromFocusKey(e.Key) is { } focused)
            {
                ViewModel?.FocusTool(focused);
                e.Handled = true;
                return;
            }
        }

        switch (e.Key)
        {
            case >= Key.D1 and <= Key.D9 when control:
                // D1 to D9 map to tool values 0 to 8 in enum order; a digit with no matching
                // WorkspaceTool member is still cast and passed.
                ViewModel?.ToggleTool((WorkspaceTool)(e.Key - Key.D1));
                e.Handled = true;
                break;

            case Key.F:
                if (control && shift)
                {
                    ViewModel?.ToggleFullscreen();
                    e.Handled = true;
                }
                else if (control)
                {
                    FocusSearch();
                    e.Handled = true;
                }
                break;

            case Key.N when control && shift:
                ViewModel?.NewWindow();
                e.Handled = true;
                break;

            case Key.Tab when control:
                ViewModel?.CycleView(shift ? -1 : 1);
                e.Handled = true;
                break;

            case Key.F5:
                ViewModel?.RefreshAll();
                e.Handled = true;
                break;
        }
    }

    /// <summary>Ctrl+F: opens the watchlist and puts the caret in its search box.</summary>
    private void FocusSearch()
    {
        ViewModel?.ShowTool(WorkspaceTool.Watchlist);
        // After the watchlist has opened and laid out, so the search box is actually focusable.
        Dispatcher.UIThread.Post(() =>
        {
            if (Workspace.GetWidgetView(WorkspaceTool.Watchlist) is WatchlistView watchlist)
                watchlist.FocusSearch();
        }, DispatcherPriority.Loaded);
    }

    private void OnToolClicked(WorkspaceTool tool)
    {
        ViewModel?.SpawnTool(tool);
    }

    private void OnFullscreenClicked()
    {
        ViewModel?.ToggleFullscreen();
    }

    /// <summary>Asks what to close, then does it if the answer is.</summary>
    private async Task AskAndCloseAsync()
    {
        // The count passed is one more than the registry holds; the shown code does not say which
        // windows it counts.
        var choice = await AskCloseAsync(this, WorkspaceWindowHelpers.GetCloseDetail(false, string.Empty, _windows!.Windows.Count + 1));

        if (choice == ConfirmChoice.Confirm)
        {
            // Set before Close, so the re-entered OnClosing skips the question and stores and
            // discards the window.
            _closeConfirmed = true;
            Close();
        }
        else if (choice == ConfirmChoice.Alternative && Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
            && desktop.MainWindow is MainWindow main)
        {
            main.CloseApplication();
        }
    }

    /// <summary>
    /// Stores the layout and detaches the view model, so a later close of this window goes through
    /// without asking.
    /// </summary>
    public void HandOver()
    {
        StoreLayout();
        _closeConfirmed = true;
        // Cleared after storing, so later closes find no view model and neither ask nor discard it
        // from the registry.
        DataContext = null;
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        // The menu's own close does not ask again here.
        _closeConfirmed = true;
        Close();
    }
}
