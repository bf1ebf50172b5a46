/*
 * Holds one global hidden flag that Apply reads to swap non-empty text for Mask, plus a weakly
 * referenced list of controls to refresh when the flag flips. Setting Redraws to true registers a
 * control through the static class handler. The ConditionalWeakTable blocks duplicates, and
 * collected entries are pruned as the list grows and before each refresh pass.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using CYRINO.App.Controls;

namespace CYRINO.App.Helpers;

// The valuation/P&L concealment toggle: while hidden, every monetary amount collapses to a fixed-width
// mask -- so even the magnitude is hidden -- while quantities and prices stay readable for screen-sharing.
// Controls that set Redraws="True" are tracked and refreshed whenever the toggle flips.
public static class Sensitive
{
    public const string Mask = "••••••";

    public static readonly AttachedProperty<bool> RedrawsProperty = AvaloniaProperty.RegisterAttached<Control, bool>(
        "Redraws", typeof(Sensitive), false, inherits: false, BindingMode.OneWay);

    /// <summary>
    /// Weak references stop tracking from keeping controls alive after they leave the UI.
    /// </summary>
    private static readonly List<WeakReference<Control>> Tracked = [];
    private static readonly ConditionalWeakTable<Control, object> TrackedSet = new();

    private static int _pruneAt = 256;

    private static bool _isHidden;

    static Sensitive()
    {
        // Only a change to true tracks; setting it back to false does not untrack.
        RedrawsProperty.Changed.AddClassHandler<Control>((control, e) =>
        {
            if (e.NewValue is true)
            {
                Track(control);
            }
        });
    }

    public static bool IsHidden
    {
        get => _isHidden;
        set
        {
            if (_isHidden == value)
            {
                return;
            }

            _isHidden = value;
            Prune();
            // Iterates a copy, so Track calls made during a refresh don't alter the list being
            // walked.
            foreach (var entry in Tracked.ToList())
            {
                if (entry.TryGetTarget(out var control))
                {
                    Refresh(control);
                }
            }
        }
    }

    public static bool GetRedraws(Control control) => control.GetValue(RedrawsProperty);

    public static void SetRedraws(Control control, bool value) => control.SetValue(RedrawsProperty, value);

    [return: NotNullIfNotNull(nameof(text))]
    public static string? Apply(string? text) => _isHidden && !string.IsNullOrEmpty(text) ? Mask : text;

    public static void Track(Control control)
    {
        if (!TrackedSet.TryAdd(control, Tracked))
        {
            return; // Already tracked.
        }

        Tracked.Add(new WeakReference<Control>(control));
        if (Tracked.Count < _pruneAt)
        {
            return;
        }

        Prune();
        // The next prune threshold is twice the live count, never below 256, e.g. 300 live entries
        // after pruning move it to 600.
        _pruneAt = Math.Max(256, Tracked.Count * 2); // Amortized growth.
    }

    private static void Refresh(Control control)
    {
        // A SensitiveTextBlock re-reads its text through its own Refresh; any other control only
        // repaints.
        if (control is SensitiveTextBlock block)
        {
            block.Refresh();
            return;
        }

        control.InvalidateVisual();
    }

    private static void Prune() => Tracked.RemoveAll(x => !x.TryGetTarget(out _));
}
