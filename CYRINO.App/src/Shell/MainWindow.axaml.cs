using CYRINO.App.Controls;
using CYRINO.App.Pages.TradingPage;
using CYRINO.App.Stores;
using CYRINO.App.Widgets.ConnectionBar;
using CYRINO.App.Widgets.CtraderLogin;
using CYRINO.App.Widgets.Gateway;
using CYRINO.App.Widgets.Onboarding;
using CYRINO.App.Widgets.OrderTicket;
using CYRINO.App.Widgets.PriceAlerts;
using CYRINO.App.Widgets.Ticket;
using CYRINO.App.Widgets.LogExport;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Onboarding;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Threading.Tasks;
using CYRINO.App.Helpers;
using CYRINO.App.Widgets.Settings;
using CYRINO.App.Widgets.PatchNotes;

namespace CYRINO.App.Shell;

public partial class MainWindow : AppWindow, IFullscreenHost
{
    /// <summary>
    /// Both services are optional: with no service provider, logging and startup timing are skipped
    /// rather than failing.
    /// </summary>
    private readonly Microsoft.Extensions.Logging.ILogger<MainWindow>? _logger = Program.Services?.GetService<Microsoft.Extensions.Logging.ILogger<MainWindow>>();
    private readonly IStartupTimingManager? _startup = Program.Services?.GetService<IStartupTimingManager>();
    /// <summary>Opens the Settings window when a view asks for a page.</summary>
    private readonly SettingsNavigator? _settingsNavigator;
    /// <summary>Opens the order ticket when a view asks for one.</summary>
    private readonly OrderTicketNavigator? _orderTicketNavigator;
    /// <summary>Raises the price alert popup when an alert crosses its level.</summary>
    private readonly IPriceAlertAlarmManager? _priceAlertAlarmManager;
    /// <summary>The popup for raised alerts, if it is open.</summary>
    private PriceAlertPopupWindow? _priceAlertPopup;
    /// <summary>True while the Settings window is open, so a request never stacks a second one.</summary>
    private bool _settingsOpen;
    /// <summary>The patch notes window, if it is open.</summary>
    private PatchNotesWindow? _patchNotesWindow;
    /// <summary>The order ticket window, if it is open.</summary>
    private TicketWindow? _ticketWindow;
    /// <summary>The log export window, if it is open.</summary>
    private LogExportWindow? _logExportWindow;
    /// <summary>
    /// Set only by CloseApplication; once true, OnClosing no longer asks about the other windows.
    /// </summary>
    private bool _closeConfirmed;
    /// <summary>
    /// One window per workspace view model; an entry is removed when its window closes or its view
    /// leaves the collection, so a view never gets two windows.
    /// </summary>
    private readonly Dictionary<WorkspaceWindowViewModel, WorkspaceWindow> _workspaceWindows = new();
    /// <summary>
    /// Created in the constructor before any layout is applied, since OnDataContextChanged restores
    /// placement through it.
    /// </summary>
    private readonly WindowPlacementTracker _placement;
    private MainWindowViewModel? ViewModel => DataContext as MainWindowViewModel;

    /// <summary>Shows a widget on top of the layout (null puts the layout back).</summary>
    public void ShowFullscreen(Control frame)
    {
        // A null frame clears the layer and hides it, so the layout underneath shows again.
        FullscreenLayer.Child = frame;
        FullscreenLayer.IsVisible = frame != null;
    }

    public MainWindow()
    {
        InitializeComponent();
        // Tunnel routing lets the window see keys before the focused control, so shortcuts such as
        // Ctrl+Tab or F5 are not swallowed by a text box or grid.
        AddHandler(KeyDownEvent, OnPreviewKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        Closing += OnClosing;
        Opened += OnOpened;
        _placement = new WindowPlacementTracker(this);
        _settingsNavigator = Program.Services?.GetService<SettingsNavigator>();
        if (_settingsNavigator != null)
        {
            _settingsNavigator.OpenRequested += OnSettingsRequested;
        }
        _orderTicketNavigator = Program.Services?.GetService<OrderTicketNavigator>();
        if (_orderTicketNavigator != null)
        {
            _orderTicketNavigator.OpenRequested += OnOrderTicketRequested;
            _orderTicketNavigator.ModifyRequested += OnOrderModifyRequested;
        }
        _priceAlertAlarmManager = Program.Services?.GetService<IPriceAlertAlarmManager>();
        if (_priceAlertAlarmManager != null)
        {
            _priceAlertAlarmManager.Changed += OnPriceAlertAlarmChanged;
        }
        // Every subscription to the shared services is undone here; without this, the navigators
        // and the alarm manager would keep calling into a closed window.
        Closed += (_, _) =>
        {
            if (_priceAlertAlarmManager != null)
            {
                _priceAlertAlarmManager.Changed -= OnPriceAlertAlarmChanged;
            }
            if (_settingsNavigator != null)
            {
                _settingsNavigator.OpenRequested -= OnSettingsRequested;
            }
            if (_orderTicketNavigator != null)
            {
                _orderTicketNavigator.OpenRequested -= OnOrderTicketRequested;
                _orderTicketNavigator.ModifyRequested -= OnOrderModifyRequested;
            }
            // The collection handler is attached only in OnOpened, so a window closed before
            // opening removes a handler that was never added, which is harmless.
            if (ViewModel?.Windows is { } windows)
            {
                windows.Windows.CollectionChanged -= OnWorkspaceWindowsChanged;
            }
        };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // This subscribes on each data context change; a view model set twice would get the
        // handler twice.
        if (ViewModel != null) ViewModel.Update.RestartRequested += CloseApplication;
        // A missing layout leaves the window at its default placement.
        var layout = ViewModel?.GetLayout();
        if (layout == null)
        {
            return;
        }
        // This window takes the main placement stored in the layout.
        _placement.Restore(WindowPlacementHelpers.GetMain(layout));
    }

    private void OnOpened(object? sender, EventArgs e)
    {
        // Each screen is logged as width x height @scaling, for example "2560x1440 @1.5 primary".
        _logger?.LogInformation(
            "Main window opened; screens: {Screens}, render scaling {Scaling}",
            string.Join("; ", Screens.All.Select(x => $"{x.Bounds.Width}x{x.Bounds.Height} @{x.Scaling:0.##}{(x.IsPrimary ? " primary" : "")}")),
            RenderScaling);

        _startup?.Mark("main window opened");

        // A window left open when the app closed returns now.
        var windows = ViewModel?.Windows;
        if (windows != null)
        {
            // Views already in the collection are opened before the handler is attached, so one
            // added afterwards is not missed and none is opened twice.
            foreach (var viewModel in windows.Windows) OpenWorkspaceWindow(viewModel);
            windows.Windows.CollectionChanged += OnWorkspaceWindowsChanged;
            // Only marked when at least one extra window was restored.
            if (windows.Windows.Count > 0) _startup?.Mark("extra windows opened");
        }

        // The login flow runs without being waited for.
        StartUpAsync();
        // Timing starts after the login flow is launched but is not held up by it, since
        // StartUpAsync is not awaited.
        TimeTheRestOfTheStart();
    }

    /// <summary>
    /// Marks the first frame, then finishes the startup timing once the UI thread is idle,
    /// or after a timeout if it does not come to rest.
    /// </summary>
    private void TimeTheRestOfTheStart()
    {
        // Held in a local so both callbacks below use the same instance even if the field were to
        // change.
        var startup = _startup;
        if (startup == null || startup.IsFinished)
        {
            return;
        }
        RequestAnimationFrame(_ =>
        {
            startup.Mark("first frame drawn");
            // ApplicationIdle runs only after all higher-priority work, so this marks the point
            // where layout and binding have settled.
            Dispatcher.UIThread.Post(() =>
            {
                startup.Mark("UI idle, every view built");
                startup.Finish();
            }, DispatcherPriority.ApplicationIdle);
        });
        // Whichever of the idle post and this timeout comes first finishes the timing; the
        // IsFinished check keeps the second from finishing it again.
        DispatcherTimer.RunOnce(() =>
        {
            if (startup.IsFinished)
            {
                return;
            }
            startup.Mark("UI not idle yet");
            startup.Finish();
        }, StartupConstants.IdleTimeout, DispatcherPriority.Background);
    }

    /// <summary>Opens a window when Move to New Window adds one; closes it when the view goes.</summary>
    private void OnWorkspaceWindowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // A Reset action has no NewItems or OldItems, so the empty fallbacks make it a no-op here.
        foreach (var viewModel in e.NewItems?.OfType<WorkspaceWindowViewModel>() ?? [])
        {
            OpenWorkspaceWindow(viewModel);
        }
        foreach (var viewModel in e.OldItems?.OfType<WorkspaceWindowViewModel>() ?? [])
        {
            // Removing from the map first means the window's own Closed handler finds nothing left
            // to remove.
            if (_workspaceWindows.Remove(viewModel, out var window))
            {
                // After the change that removed the view has been reported.
                Dispatcher.UIThread.Post(() =>
                {
                    // The window may already have closed itself by the time this runs, so it is
                    // closed only while still visible.
                    if (window.IsVisible)
                    {
                        window.Close();
                    }
                }, DispatcherPriority.Background);
            }
        }
    }

    private void OpenWorkspaceWindow(WorkspaceWindowViewModel viewModel)
    {
        // The ContainsKey check guards against a view reported both at open and by a collection
        // change.
        if (ViewModel?.Windows == null || _workspaceWindows.ContainsKey(viewModel))
        {
            return;
        }
        var window = WorkspaceWindow.Open(ViewModel.Windows, viewModel, this);
        _workspaceWindows[viewModel] = window;
        // A window closed by the user drops out of the map, so a later reopen of the same view
        // creates a new window.
        window.Closed += (_, _) => _workspaceWindows.Remove(viewModel);
    }

    /// <summary>True when the cTrader broker is in use now or chosen for the next start.</summary>
    private bool UsesCtrader
        => (ViewModel?.ConnectionBar.IsCtrader ?? false)
           || (ViewModel?.Onboarding.Status is { Stage: OnboardingStage.Completed, Broker: BrokerKind.CTrader });

    /// <summary>
    /// Attaches to a Gateway that is already running, or opens the log in window if there is none.
    /// </summary>
    private async Task AttachOrLogInAsync()
    {
        var connectionBar = ViewModel?.ConnectionBar;
        // Nothing happens while a login cannot start, for example when one is already connected or
        // in progress.
        if (connectionBar == null || !connectionBar.CanLogIn)
        {
            return;
        }
        if (UsesCtrader)
        {
            await CtraderLoginWindow.ShowAsync(this);
            return;
        }
        // A Gateway already running is reused, and the login window opens only when there is none
        // to attach to.
        if (await connectionBar.AttachRunningGatewayAsync())
        {
            return;
        }
        await GatewayWindow.ShowAsync(this);
    }

    /// <summary>
    /// Runs the first pass when the window opens: asks for a broker when setup has not
    /// chosen one, otherwise attaches or logs in.
    /// </summary>
    private async Task StartUpAsync()
    {
        var status = ViewModel?.Onboarding.Status;
        // The broker choice is shown on first run, or when setup asks for it on each start and a
        // login can start now.
        if (status != null && (status.Stage == OnboardingStage.Welcome
                || (status.AsksForBrokerOnStart && (ViewModel?.ConnectionBar.CanLogIn ?? false))))
        {
            await ChooseBrokerAsync();
        }
        else
        {
            await AttachOrLogInAsync();
        }
        // After a launch where the app has been updated; remembered as seen, so it shows once.
        if (ViewModel?.Update.TakeIsNewVersion() ?? false)
        {
            OpenPatchNotes();
        }
    }

    /// <summary>Shows the broker choice and runs the chosen broker's login.</summary>
    private async Task ChooseBrokerAsync()
    {
        var broker = await BrokerPickerWindow.ShowAsync(this);
        if (broker == null)
        {
            return;
        }
        // Let the choosing window close before the login one opens.
        await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Background);
        await LogInAsync(broker.Value);
    }

    private async Task LogInAsync(BrokerKind broker)
    {
        switch (broker)
        {
            case BrokerKind.InteractiveBrokers:
                var connectionBar = ViewModel?.ConnectionBar;
                // For IBKR this is the same attach-first order as AttachOrLogInAsync, falling back
                // to the Gateway window.
                if (connectionBar != null && connectionBar.CanLogIn && await connectionBar.AttachRunningGatewayAsync())
                {
                    break;
                }
                await GatewayWindow.ShowAsync(this);
                break;
            case BrokerKind.CTrader:
                await CtraderLoginWindow.ShowAsync(this);
                break;
        }
    }

    /// <summary>Opens the broker choice when the banner says to.</summary>
    private void OnBrokerBannerClick(object? sender, RoutedEventArgs e) => AskForBrokerAsync();

    /// <summary>Opens the broker choice again, whether or not one is chosen at the moment.</summary>
    private void OnChangeBrokerClick(object? sender, RoutedEventArgs e) => ChooseBrokerAsync();

    /// <summary>Opens the chosen broker's login, or the broker choice when none is chosen.</summary>
    private Task AskForBrokerAsync()
    {
        if (ViewModel?.Onboarding.Status is { Stage: OnboardingStage.Completed, Broker: { } broker })
        {
            return LogInAsync(broker);
        }
        return ChooseBrokerAsync();
    }

    /// <summary>Takes the chosen broker's walkthrough from the menu, or asks for a broker when none is chosen.</summary>
    private void OnTutorialClick(object? sender, RoutedEventArgs e)
    {
        // RestartTutorial returns false when there is no broker's walkthrough to take, and then
        // the broker is asked for instead.
        if (ViewModel?.Onboarding is { } onboarding && !onboarding.RestartTutorial())
        {
            AskForBrokerAsync();
        }
    }

    /// <summary>Opens the patch notes window; a second open just raises it.</summary>
    private void OpenPatchNotes()
    {
        if (_patchNotesWindow != null)
        {
            _patchNotesWindow.Activate();
            return;
        }
        _patchNotesWindow = PatchNotesWindow.Open(this);
        _patchNotesWindow.Closed += (_, _) => _patchNotesWindow = null;
    }

    /// <summary>Closes the app, skipping the multi-window confirmation.</summary>
    public void CloseApplication()
    {
        _closeConfirmed = true;
        Close();
    }

    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // With other windows open, a close by the user asks first.
        if (!_closeConfirmed && e.CloseReason == WindowCloseReason.WindowClosing
            && ViewModel?.Windows is { Windows.Count: > 0 })
        {
            // Keep this window open until the question is answered.
            e.Cancel = true;
            // Not awaited; the dialog decides later whether to close for real through
            // CloseApplication.
            AskAndCloseAsync();
            return;
        }
        // The other windows are told that the app is exiting.
        if (ViewModel?.Windows is { } windows)
        {
            // Set before the other windows close with the app, so they can tell this from a user
            // closing one window.
            windows.IsExiting = true;
        }
        // Every window stores its layout before the layout is saved.
        StoreLayout();
        // The placement is captured last, so the saved layout holds this window's final position
        // together with every window's stored state.
        ViewModel?.SaveLayout(_placement.Capture());
    }

    /// <summary>Asks the main view and the multi-window content to store their visible state.</summary>
    private void StoreLayout()
    {
        foreach (var window in _workspaceWindows.Values)
        {
            window.StoreLayout();
        }
        Page.StoreLayout();
    }

    /// <summary>Picks a file and writes the current layout to it as JSON.</summary>
    private async Task ExportLayoutAsync()
    {
        var viewModel = ViewModel;
        if (viewModel == null)
        {
            return;
        }
        var provider = StorageProvider;
        // The dialog's overwrite prompt is the only guard against replacing an existing file.
        var picked = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export layout",
            SuggestedFileName = "layout.json",
            DefaultExtension = ".json".TrimStart('.'),
            FileTypeChoices = new[] { LayoutFileType },
            ShowOverwritePrompt = true
        });
        if (picked == null)
        {
            return;
        }
        try
        {
            // Every open window stores itself, so the export holds them all.
            StoreLayout();
            var json = viewModel.ExportLayout(_placement.Capture());
            var stream = await picked.OpenWriteAsync();
            try
            {
                // The length is cut to zero when possible, so a shorter export over a longer file
                // leaves no old bytes at its end.
                if (stream.CanSeek)
                {
                    stream.SetLength(0);
                }
                var writer = new StreamWriter(stream);
                try
                {
                    await writer.WriteAsync(json);
                }
                finally
                {
                    if (writer != null)
                    {
                        await writer.DisposeAsync();
                    }
                }
            }
            finally
            {
                if (stream != null)
                {
                    await stream.DisposeAsync();
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Layout export failed");
            await ConfirmDialog.ShowMessageAsync(this, "Export layout",
                "The layout could not be exported.", ErrorMessageHelpers.ToUserMessage(ex));
        }
        finally
        {
            // Runs on success and failure alike, releasing the picked file handle.
            picked.Dispose();
        }
    }

    /// <summary>Opens the runtime logs folder in the system file manager.</summary>
    private async Task OpenLogsFolderAsync()
    {
        var viewModel = ViewModel;
        if (viewModel == null)
        {
            return;
        }
        try
        {
            var folder = new DirectoryInfo(viewModel.GetLogsDirectory());
            if (!await Launcher.LaunchDirectoryInfoAsync(folder))
            {
                _logger?.LogWarning("The logs folder could not be opened");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "The logs folder could not be opened");
        }
    }

    /// <summary>Opens the telemetry viewer, or the telemetry folder when the viewer does not start.</summary>
    private async Task OpenTelemetryViewerAsync()
    {
        var viewModel = ViewModel;
        // Returns at once when the viewer started; the folder is opened only when it did not.
        if (viewModel == null || viewModel.OpenTelemetryViewer())
        {
            return;
        }
        // The folder is the fallback.
        try
        {
            var folder = new DirectoryInfo(viewModel.GetTelemetryDirectory());
            if (!await Launcher.LaunchDirectoryInfoAsync(folder))
            {
                _logger?.LogWarning("The telemetry folder could not be opened");
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "The telemetry folder could not be opened");
        }
    }

    /// <summary>Picks a previously exported layout file and applies it after confirmation.</summary>
    private async Task ImportLayoutAsync()
    {
        var viewModel = ViewModel;
        if (viewModel == null)
        {
            return;
        }
        var provider = StorageProvider;
        var picked = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Import layout",
            AllowMultiple = false,
            FileTypeFilter = new[] { LayoutFileType, FilePickerFileTypes.All }
        });
        // A cancelled or empty pick changes nothing.
        if (picked == null || picked.Count != 1)
        {
            return;
        }
        var file = picked[0];
        var fileName = file.Name;
        string json;
        try
        {
            // Read all at once, with a cap well above any real layout file.
            const int maxLength = 4 * 1024 * 1024;
            // One spare character past the cap, so a file of exactly the cap still reads fully.
            var content = new char[maxLength + 1];
            int read;
            var stream = await file.OpenReadAsync();
            try
            {
                using (var reader = new StreamReader(stream))
                {
                    // ReadBlockAsync fills the buffer until it is full or the file ends; anything
                    // past maxLength + 1 characters is never read.
                    read = await reader.ReadBlockAsync(content);
                }
            }
            finally
            {
                if (stream != null) await stream.DisposeAsync();
            }
            json = new string(content, 0, read);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            await ShowImportErrorAsync(ex);
            return;
        }
        finally
        {
            file.Dispose();
        }
        // The file is read before asking, so a read error is shown without a pointless question.
        if (!await ConfirmDialog.ShowAsync(this, "Import layout",
                "Replace the current layout?",
                "Every window, view and widget is replaced by the ones in " + fileName + ", and its chart templates are added (one already here is updated). Watchlists, notes and settings stay as they are.",
                "Replace layout"))
        {
            return;
        }
        try
        {
            // A parse or apply failure is shown as an import error; the placement is only restored
            // once the import succeeded.
            var imported = viewModel.ImportLayout(json);
            // This window takes the main placement of the imported layout.
            _placement.Restore(WindowPlacementHelpers.GetMain(imported));
        }
        catch (Exception ex)
        {
            await ShowImportErrorAsync(ex);
        }
    }

    /// <summary>Shows the import error dialog with its specific reason.</summary>
    private Task ShowImportErrorAsync(Exception error)
    {
        _logger?.LogWarning(error, "Layout import failed");
        return ConfirmDialog.ShowMessageAsync(this, "Import layout",
            "The layout could not be imported. The current layout is unchanged.", ErrorMessageHelpers.ToUserMessage(error));
    }

    /// <summary>Asks what to do about each open window, then closes the app or the one that is left.</summary>
    private async Task AskAndCloseAsync()
    {
        var windows = ViewModel?.Windows;
        if (windows == null)
        {
            return;
        }
        switch (await WorkspaceWindow.AskCloseAsync(this,
                    WorkspaceWindowHelpers.GetCloseDetail(true, windows.Windows.FirstOrDefault()?.Name, windows.Windows.Count + 1)))
        {
            case ConfirmChoice.Confirm:
                // The extra windows may have closed while the dialog was open, and then the app
                // simply closes.
                if (windows.Windows.Count > 0)
                {
                    // Keep the next on this window's screen and slot.
                    TakeOverNextWindow(windows);
                }
                else
                {
                    CloseApplication();
                }
                break;
            case ConfirmChoice.Alternative:
                CloseApplication();
                break;
        }
    }

    /// <summary>Shows the next window's view here and closes the window it left.</summary>
    private void TakeOverNextWindow(WorkspaceWindows windows)
    {
        // The first extra window is the one that takes over.
        var next = windows.Windows[0];
        if (_workspaceWindows.Remove(next, out var window))
        {
            // Its contents move to this window and are not saved a second time when it goes.
            window.HandOver();
            // After this change reports, so it does not close again unhandled.
            Dispatcher.UIThread.Post(window.Close, DispatcherPriority.Background);
        }
        // The view model swap happens after the old window is taken out of the map, so the
        // collection change it raises finds no window to close twice.
        windows.ReplaceMain();
        // The view takes this window over, where it was.
        _placement.Restore(next.Placement);
    }

    // Handles the app's keyboard shortcuts before the focused control sees the key.
    private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
    {
        // Ctrl or the Meta key both count, so the same shortcuts work on macOS.
        var appShortcut = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        var shift = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
        var alt = e.KeyModifiers.HasFlag(KeyModifiers.Alt);

        switch (e.Key)
        {
            // Checked first, so a focus key with Ctrl and Alt reaches its widget before the plain
            // key cases below.
            case var key when appShortcut && alt && WidgetCatalog.FromFocusKey(key) is { } tool:
                ViewModel?.FocusTool(tool);
                break;
            case Key.F:
                if (appShortcut && shift)
                {
                    ViewModel?.ToggleFullscreen();
                }
                else if (appShortcut)
                {
                    Page.FocusSearch();
                }
                else
                {
                    // A plain F is not handled, so typing the letter still reaches the focused
                    // control.
                    return;
                }
                break;
            case Key.N when appShortcut && shift:
                ViewModel?.NewWindow();
                break;
            case Key.Tab when appShortcut:
                ViewModel?.CycleView(shift ? -1 : 1);
                break;
            case Key.F5:
                ViewModel?.RefreshAll();
                break;
            case Key.OemComma when appShortcut:
                OpenSettingsAsync();
                break;
            case >= Key.D1 and <= Key.D9 when appShortcut:
                // D1 to D9 map to tool indexes 0 to 8; for example Ctrl+3 toggles tool 2.
                ViewModel?.ToggleTool((WorkspaceTool)(e.Key - Key.D1));
                break;
            default:
                return;
        }

        // Reached only by a handled shortcut; each unhandled path returns earlier.
        e.Handled = true;
    }

    /// <summary>Opens the Settings window and returns to the view that was there.</summary>
    private async Task OpenSettingsAsync(string? pageTitle = null)
    {
        // A second request while Settings is open is dropped rather than queued.
        if (_settingsOpen)
        {
            return;
        }
        _settingsOpen = true;
        try
        {
            var viewModel = Program.Services!.GetRequiredService<SettingsViewModel>();
            if (pageTitle != null)
            {
                viewModel.ShowPage(pageTitle);
            }
            await new SettingsWindow { DataContext = viewModel }.ShowDialog<bool>(this);
            // Cleared before the login below, so Settings can be asked for again meanwhile.
            _settingsOpen = false;
            if (viewModel.SwitchedBroker is { } broker)
            {
                // Let the settings window close before the login one opens.
                await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Background);
                await LogInAsync(broker);
            }
        }
        finally
        {
            _settingsOpen = false;
        }
    }

    /// <summary>Opens Settings on the asked-for page, from any view.</summary>
    private void OnSettingsRequested(string pageTitle) =>
        Dispatcher.UIThread.Post(() => OpenSettingsAsync(pageTitle));

    /// <summary>Opens the order ticket for the requested draft.</summary>
    private void OnOrderTicketRequested(CYRINO.Contracts.Dtos.Orders.OrderDraftDto draft) =>
        Dispatcher.UIThread.Post(() => OrderTicketWindow.ShowAsync(this, draft));
}
