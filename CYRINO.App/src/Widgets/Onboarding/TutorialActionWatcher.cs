/*
 * Watches the workspaces and raises ActionDone when a tracked workspace collection gains an item,
 * the window list gains a window, or a center layout becomes split. Sync keeps one set of handlers
 * for each workspace in the list. It runs at construction and again whenever the main workspace or
 * the window list changes. Each Watch call returns a closure that undoes its own subscriptions,
 * and Sync and Dispose call it to detach. Holds answers the same questions from current state
 * rather than from events.
 */
using System.Collections.Specialized;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Onboarding;

/// <summary>
/// Spots the user doing the things the tutorial asks for — opening a widget,
/// docking one, splitting, tabbing, floating, opening a window — wherever it
/// happens, and says which it saw.
/// </summary>
public sealed class TutorialActionWatcher : IDisposable
{
    private readonly WorkspaceWindows _windows;
    /// <summary>
    /// Keys are the workspaces seen at the last Sync, and each value detaches that workspace's
    /// handlers.
    /// </summary>
    private readonly Dictionary<WorkspaceViewModel, Action> _watched = [];

    /// <summary>
    /// Raised with the action the user has just done.
    /// </summary>
    public event Action<TutorialAction>? ActionDone;

    /// <param name="windows">The workspaces to watch.</param>
    public TutorialActionWatcher(WorkspaceWindows windows)
    {
        _windows = windows;
        _windows.MainChanged += Sync;
        _windows.Windows.CollectionChanged += OnWindowsChanged;
        // The first Sync attaches handlers to the workspaces that already exist.
        Sync();
    }

    /// <summary>
    /// Whether an action has already been done — for a replayed tutorial.
    /// </summary>
    public bool Holds(TutorialAction action) => action switch
    {
        TutorialAction.WidgetAdded => _windows.Workspaces.Any(x => x.Widgets.Count > 0),
        TutorialAction.WidgetDocked => _windows.Workspaces.Any(x => x.Left.Count + x.Right.Count + x.Bottom.Count > 0),
        TutorialAction.CenterSplit => _windows.Workspaces.Any(IsSplit),
        TutorialAction.ViewAdded => _windows.Workspaces.Any(x => x.Views.Count > 1),
        TutorialAction.WidgetFloated => _windows.Workspaces.Any(x => x.Floating.Count > 0),
        TutorialAction.WindowOpened => _windows.Windows.Count > 0,
        _ => false
    };

    public void Dispose()
    {
        // Detaches from the window list and then from each workspace, and empties the map so a
        // second Dispose has nothing left to undo.
        _windows.MainChanged -= Sync;
        _windows.Windows.CollectionChanged -= OnWindowsChanged;
        foreach (var unwatch in _watched.Values)
            unwatch();
        _watched.Clear();
    }

    /// <summary>
    /// A view counts as split when its center layout holds more than one widget id, so two widgets
    /// side by side give a count of 2.
    /// </summary>
    private static bool IsSplit(WorkspaceViewModel workspace) =>
        workspace.Views.Any(x => CenterLayoutHelpers.GetWidgetIds(x.Root).Count() > 1);

    private void OnWindowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Only additions report WindowOpened, but any change still reruns Sync.
        if (e.Action == NotifyCollectionChangedAction.Add)
            ActionDone?.Invoke(TutorialAction.WindowOpened);

        Sync();
    }

    private void Sync()
    {
        var workspaces = _windows.Workspaces.ToHashSet();

        // ToList takes a snapshot of the keys so entries can be removed from _watched during the
        // loop.
        foreach (var gone in _watched.Keys.Where(x => !workspaces.Contains(x)).ToList())
        {
            _watched[gone]();
            _watched.Remove(gone);
        }

        foreach (var added in workspaces.Where(x => !_watched.ContainsKey(x)))
            _watched[added] = Watch(added);
    }

    private Action Watch(WorkspaceViewModel workspace)
    {
        // Local functions give fixed delegate instances, so the closure below can remove exactly
        // the handlers added here.
        void OnWidgets(object? _, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;

            ActionDone?.Invoke(TutorialAction.WidgetAdded);
            // A newly added widget can split the center, so this also checks for CenterSplit.
            OnCenter();
        }

        // The Left, Right and Bottom docks share this one handler.
        void OnDocked(object? _, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                ActionDone?.Invoke(TutorialAction.WidgetDocked);
        }

        void OnFloating(object? _, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                ActionDone?.Invoke(TutorialAction.WidgetFloated);
        }

        void OnViews(object? _, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                ActionDone?.Invoke(TutorialAction.ViewAdded);
        }

        void OnCenter()
        {
            if (IsSplit(workspace))
                ActionDone?.Invoke(TutorialAction.CenterSplit);
        }

        workspace.Widgets.CollectionChanged += OnWidgets;
        workspace.Left.CollectionChanged += OnDocked;
        workspace.Right.CollectionChanged += OnDocked;
        workspace.Bottom.CollectionChanged += OnDocked;
        workspace.Floating.CollectionChanged += OnFloating;
        workspace.Views.CollectionChanged += OnViews;
        workspace.CenterChanged += OnCenter;

        return () =>
        {
            workspace.Widgets.CollectionChanged -= OnWidgets;
            workspace.Left.CollectionChanged -= OnDocked;
            workspace.Right.CollectionChanged -= OnDocked;
            workspace.Bottom.CollectionChanged -= OnDocked;
            workspace.Floating.CollectionChanged -= OnFloating;
            workspace.Views.CollectionChanged -= OnViews;
            workspace.CenterChanged -= OnCenter;
        };
    }
}
