using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Shell;

/// <summary>Makes sure the app exits when its main window closes, even if other app windows are still open. Popouts can outlive the main
/// window they belong to, and a host deciding to stop (SIGTERM, Ctrl+C) must take the app down too, or the process lingers until it's
/// killed hard.</summary>
/// <remarks>The check runs a dispatcher tick after the close completes: windows unregister from the lifetime's window list when the close
/// completes, not while the close event is still in flight.</remarks>
public sealed class AppExitGuard
{
    private readonly Func<Window?> _getMainWindow;
    private readonly Func<IReadOnlyList<Window>> _getWindows;
    private readonly Action _shutdown;
    private readonly ILogger<AppExitGuard> _logger;
    private bool _exiting;

    public AppExitGuard(Func<Window?> getMainWindow, Func<IReadOnlyList<Window>> getWindows, Action shutdown, ILogger<AppExitGuard> logger)
    {
        _getMainWindow = getMainWindow;
        _getWindows = getWindows;
        _shutdown = shutdown;
        _logger = logger;
    }

    /// <summary>
    /// The guard only flags exit through the Exit subscription made here; one built with the
    /// constructor never sees the lifetime's Exit unless OnExit is called.
    /// </summary>
    public static AppExitGuard For(IClassicDesktopStyleApplicationLifetime desktop, ILogger<AppExitGuard> logger)
    {
        var guard = new AppExitGuard(
            () => desktop.MainWindow,
            () => desktop.Windows,
            () => desktop.Shutdown(),
            logger);

        // Once the lifetime is exiting, window closes are part of that shutdown and need no action of their own.
        desktop.Exit += (_, _) => guard.OnExit();
        return guard;
    }

    /// <remarks>Once the app is exiting there's nothing left to guard: a window closing on the way out can't bring a second shutdown.</remarks>
    public void OnExit() => _exiting = true;

    /// <summary>Watches a window: its close only counts if it is still the main window when the posted check runs, so a window that is
    /// no longer the main window can close without taking the app down.</summary>
    public void Watch(Window window) => window.Closed += (_, _) => Dispatcher.UIThread.Post(() => OnMainWindowClosed(window));

    private void OnMainWindowClosed(Window window)
    {
        // The posted check compares against the main window at that moment, so a window that
        // stopped being the main window before its close was processed never triggers a shutdown.
        if (_exiting || _getMainWindow() != window) return;

        // Read after the close completed, so the list holds only the windows that kept the app
        // alive, which is what the warning is meant to show.
        var remaining = _getWindows();
        _logger.LogWarning("The main window closed but the app didn't exit; {Count} window(s) still open: {Windows}. Shutting down",
            remaining.Count, DescribeWindows(remaining));
        Shutdown();
    }

    /// <summary>The host is stopping (SIGTERM, Ctrl+C): close the app instead of leaving it hanging until it's killed.</summary>
    public void OnHostStopping() => Dispatcher.UIThread.Post(() =>
    {
        // A stop signal arriving after the app began exiting, from any path, is ignored here.
        if (_exiting) return;

        _logger.LogInformation("The host is stopping (SIGTERM, Ctrl+C): closing the app");
        Shutdown();
    });

    private void Shutdown()
    {
        // Set before calling the lifetime, so the Exit event, a later host stop, or a main window
        // close posted meanwhile all see the app as already exiting and don't shut down twice.
        _exiting = true;
        _shutdown();
    }

    /// <summary>
    /// Public and static so it can describe any window list; an unowned window reads as owner
    /// "none".
    /// </summary>
    public static string DescribeWindows(IEnumerable<Window> windows) =>
        string.Join("; ", windows.Select(x => $"{x.GetType().Name} \"{x.Title}\" owner {x.Owner?.GetType().Name ?? "none"}, {(x.IsVisible ? "visible" : "hidden")}"));
}
