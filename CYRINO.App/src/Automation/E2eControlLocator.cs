using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CYRINO.Contracts.Dtos.E2e;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.E2e;

namespace CYRINO.App.Automation;

/// <summary>
/// Locates controls in the live visual tree. Popups are not visual children of
/// anything, so the ones a test is in the middle of using are registered by a
/// handler and found through that registry rather than by walking the tree.
/// </summary>
public sealed class E2eControlLocator : CYRINO.Contracts.Interfaces.IProcesses.IE2eControlLocator
{
    private readonly List<Avalonia.Controls.Primitives.Popup> _openPopups = new();

    public E2eControlLocator()
    {
        // A handler hangs off the type, so it sees every popup that opens or
        // closes, wherever it lives.
        Avalonia.Controls.Primitives.Popup.IsOpenProperty.Changed
            .AddClassHandler<Avalonia.Controls.Primitives.Popup>((popup, _) =>
            {
                // Removing before re-adding keeps at most one entry per popup, however many open
                // or close notifications arrive, so a popup is never listed or searched twice.
                _openPopups.Remove(popup);
                if (popup.IsOpen)
                    _openPopups.Add(popup);
            });
    }

    public bool IsReady => Avalonia.Application.Current != null;

    /// <summary>
    /// The visual tree may only be read on the UI thread, so every query is marshalled there.
    /// </summary>
    public Task<E2eControlDto> FindAsync(E2eControlRequest request) =>
        Dispatcher.UIThread.InvokeAsync(() => Find(request)).GetTask();

    public Task<List<string>> GetWindowTitlesAsync() =>
        Dispatcher.UIThread.InvokeAsync(() =>
            Windows().Select(x => x.Title ?? string.Empty).ToList()).GetTask();

    private E2eControlDto Find(E2eControlRequest request)
    {
        Avalonia.Visual? hidden = null;
        Avalonia.Visual? match = null;
        var shown = 0;

        // Roots and their descendants can overlap, for example an id nested inside a matching
        // scope or a text match under two candidates, so the same control may come up more than
        // once. Without the duplicates removed it would be counted twice.
        foreach (var visual in Candidates(request).Distinct())
        {
            if (!IsShown(visual))
            {
                // The first match that is not shown is kept so that a test can tell "exists but
                // hidden" apart from "absent". In that case Count stays at its default.
                hidden ??= visual;
                continue;
            }

            // Index is zero-based and counts only shown matches. With three shown matches, Index 2
            // picks the last one and Index 3 finds nothing.
            if (shown == request.Index) match = visual;
            shown++;
        }

        if (match is null)
            return hidden is null ? new E2eControlDto() : Describe(hidden);

        // The total lets a test say a click was unambiguous, by checking Count
        // is 1, instead of reporting whichever of several matches came first.
        var dto = Describe(match);
        dto.Count = shown;
        return dto;
    }

    private IEnumerable<Avalonia.Visual> Candidates(E2eControlRequest request)
    {
        bool filtered = request.Text != null || request.Contains != null;
        IEnumerable<Avalonia.Visual> roots = Roots();

        // A scope is the region the caller is talking about, so only the first
        // region with that id that is on screen counts.
        if (request.Scope != null)
            roots = WithId(roots, request.Scope).Where(IsShown).Take(1);

        IEnumerable<Avalonia.Visual> candidates =
            request.Id == null ? roots : WithId(roots, request.Id);

        // With a text filter, an id only narrows the search to that control's subtree. The match
        // itself is whatever descendant carries the text.
        return filtered
            ? candidates
                .SelectMany(x => x.GetSelfAndVisualDescendants())
                .Where(x => GetOwnText(x) is { } text && E2eHelpers.MatchesText(text, request))
            : candidates;
    }

    private static IEnumerable<Avalonia.Visual> WithId(
            IEnumerable<Avalonia.Visual> roots,
            string id) =>
        roots
            .SelectMany(x => x.GetSelfAndVisualDescendants())
            .Where(x => Avalonia.Automation.AutomationProperties.GetAutomationId(x) == id);

    private IEnumerable<Avalonia.Visual> Roots()
    {
        foreach (var window in Windows())
            yield return window;

        // Popup content is not reached by walking a window's visual tree, so
        // the child of every open popup is a root of its own.
        foreach (var popup in _openPopups.ToList())
        {
            // A popup whose closing notification has not been handled yet may still be listed.
            if (!popup.IsOpen)
                continue;

            if (popup.Child is Avalonia.Controls.Control child)
                yield return child;
        }
    }

    private static IEnumerable<Avalonia.Controls.Window> Windows() =>
        Avalonia.Application.Current?.ApplicationLifetime
            is IClassicDesktopStyleApplicationLifetime desktop
            ? desktop.Windows
            : Array.Empty<Avalonia.Controls.Window>();

    /// <summary>Whether a control is actually on screen, which is not what
    /// <see cref="Avalonia.Visual.IsVisible"/> says when its layout has been
    /// cut away rather than switched off.</summary>
    private static bool IsShown(Avalonia.Visual visual)
    {
        if (!visual.IsEffectivelyVisible || visual.Bounds.Width <= 0 || visual.Bounds.Height <= 0)
            return false;

        var top = Avalonia.Controls.TopLevel.GetTopLevel(visual);
        if (top is not { IsVisible: true })
            return false;

        // A control can have a size of its own yet be clipped away by an
        // ancestor. Only the part that is really seen counts as on screen.
        var bounds = VisibleRect(visual, top);
        return bounds is { Width: > 0, Height: > 0 };
    }

    /// <summary>The portion of a control that is seen within its own window,
    /// cut to every ancestor that clips what spills over.</summary>
    private static Avalonia.Rect? VisibleRect(Avalonia.Visual visual, Avalonia.Controls.TopLevel top)
    {
        if (InTopLevel(visual, top) is not { } bounds)
            return null;

        foreach (var ancestor in visual.GetVisualAncestors())
        {
            if (ancestor == top)
                break;

            // Intersect returns an empty rectangle when the two do not overlap. The control then
            // has zero size and counts as not shown.
            if (ancestor.ClipToBounds && InTopLevel(ancestor, top) is { } clip)
                bounds = bounds.Intersect(clip);
        }

        return bounds;
    }

    private static Avalonia.Rect? InTopLevel(Avalonia.Visual visual, Avalonia.Controls.TopLevel top)
    {
        // TranslatePoint returns null when the control is not in that top level's tree. The caller
        // then treats the control as not on screen.
        var origin = visual.TranslatePoint(default, top);
        var far = visual.TranslatePoint(
            new Point(visual.Bounds.Width, visual.Bounds.Height), top);
        return origin is { } a && far is { } b
            ? new Rect(a, b)
            : null;
    }

    private E2eControlDto Describe(Avalonia.Visual visual)
    {
        var dto = new E2eControlDto
        {
            Found = true,
            Visible = IsShown(visual),
            Enabled = visual is not Avalonia.Input.InputElement input
                       || input.IsEffectivelyEnabled,
            Text = GetText(visual),
            IsChecked = (visual as Avalonia.Controls.Primitives.ToggleButton)?.IsChecked,
            Type = visual.GetType().Name
        };

        if (Avalonia.Controls.TopLevel.GetTopLevel(visual) is not { } top)
            return dto;

        dto.Window = top as Avalonia.Controls.Window is { } window
            ? window.Title
            : OwnerTitle(top);

        // Only the part that is really seen is reported, in screen pixels,
        // together with the owning window's client origin.
        if (VisibleRect(visual, top) is not { Width: > 0, Height: > 0 } bounds)
            return dto;

        var origin = top.PointToScreen(bounds.TopLeft);
        var far = top.PointToScreen(bounds.BottomRight);

        dto.X = origin.X;
        dto.Y = origin.Y;
        // Sizes are in screen pixels rather than layout units. At a 1.5 scale, a control 100 units
        // wide reports a Width of 150.
        dto.Width = far.X - origin.X;
        dto.Height = far.Y - origin.Y;

        if (top is Avalonia.Controls.Window)
        {
            // Popups have no window origin, so WindowX and WindowY stay unset for controls inside
            // them.
            var windowOrigin = top.PointToScreen(new Point(0, 0));
            dto.WindowX = windowOrigin.X;
            dto.WindowY = windowOrigin.Y;
        }

        return dto;
    }

    private string? OwnerTitle(Avalonia.Controls.TopLevel popupRoot)
    {
        // A popup's top level has no title of its own, so each popup is
        // followed to the control it is placed against until a window is
        // reached.
        Avalonia.Controls.TopLevel? current = popupRoot;
        // The hop limit keeps the walk from looping on a chain of popups that never reaches a
        // window. Past eight hops, or when no owning popup is found, the title is null.
        for (var hops = 0; hops < 8 && current is not Avalonia.Controls.Window; hops++)
        {
            var popup = _openPopups.FirstOrDefault(x => x.Child is { } child
                && Avalonia.Controls.TopLevel.GetTopLevel(child) == current);

            // A popup with no placement target is treated as its own anchor.
            var anchor = popup?.PlacementTarget ?? popup;
            current = anchor is null ? null : Avalonia.Controls.TopLevel.GetTopLevel(anchor);
        }

        return (current as Avalonia.Controls.Window)?.Title;
    }

    /// <summary>
    /// The text of an element, which for most controls is on one of their
    /// children rather than on the element a test points at.
    /// </summary>
    private static string? GetText(Avalonia.Visual visual) =>
        GetOwnText(visual) ?? visual.GetVisualDescendants()
            .Select(GetOwnText)
            .FirstOrDefault(x => x != null);

    private static string? GetOwnText(Avalonia.Visual visual) => visual switch
    {
        // The shown text is the redacted one, which is what every test
        // wants to assert against and what a screenshot would have to get
        // right anyway.
        CYRINO.App.Controls.SensitiveTextBlock sensitive => NullIfEmpty(sensitive.ShownText),
        Avalonia.Controls.TextBlock text => NullIfEmpty(text.Text),
        Avalonia.Controls.TextBox text => text.Text,
        Avalonia.Controls.Primitives.HeaderedSelectingItemsControl header => header.Header as string,
        Avalonia.Controls.ContentControl content => content.Content as string,
        _ => NullIfEmpty(Avalonia.Automation.AutomationProperties.GetHelpText(visual))
    };

    private static string? NullIfEmpty(string? value) =>
        string.IsNullOrEmpty(value) ? null : value;
}
