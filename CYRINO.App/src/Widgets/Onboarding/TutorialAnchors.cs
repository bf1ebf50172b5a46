/*
 * Tracks the controls that carry a tutorial anchor other than None while they are in a visual
 * tree, so a tutorial can look one up by anchor. Setting the attached property rewires the attach
 * and detach handlers, which add the control to the shared set or remove it. Find then filters
 * that set by anchor, visibility, nonzero size and matching top level.
 */
using System.Linq;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Onboarding;

public static class TutorialAnchors
{
    public static readonly AttachedProperty<TutorialAnchor> AnchorProperty =
        AvaloniaProperty.RegisterAttached<Control, Control, TutorialAnchor>("Anchor");

    private static readonly HashSet<Control> Attached = [];

    static TutorialAnchors()
    {
        AnchorProperty.Changed.AddClassHandler<Control>((control, e) =>
        {
            // Unsubscribing first stops repeated property changes from stacking duplicate
            // handlers.
            control.AttachedToVisualTree -= OnAttached;
            control.DetachedFromVisualTree -= OnDetached;

            // For None the control is dropped and left unsubscribed, so later moves in or out of a
            // tree don't affect it.
            if (e.NewValue is TutorialAnchor anchor && anchor == TutorialAnchor.None)
            {
                Attached.Remove(control);
                return;
            }

            control.AttachedToVisualTree += OnAttached;
            control.DetachedFromVisualTree += OnDetached;

            // A control that is already in a window gets no attach event, so it is added now.
            if (TopLevel.GetTopLevel(control) != null)
            {
                Attached.Add(control);
            }
        });
    }

    public static TutorialAnchor GetAnchor(Control control) => control.GetValue(AnchorProperty);

    public static void SetAnchor(Control control, TutorialAnchor value) => control.SetValue(AnchorProperty, value);

    /// <summary>
    /// Returns the currently attached control carrying the anchor, within the same visual tree as root.
    /// </summary>
    public static Control? Find(TutorialAnchor anchor, Visual root)
    {
        var topLevel = TopLevel.GetTopLevel(root);
        // If several controls match, whichever the set yields first is returned. If none match,
        // the result is null.
        return Attached.FirstOrDefault(x => GetAnchor(x) == anchor && x.IsEffectivelyVisible && x.Bounds is { Width: > 0, Height: > 0 } && TopLevel.GetTopLevel(x) == topLevel);
    }

    private static void OnAttached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is Control c)
        {
            Attached.Add(c);
        }
    }

    private static void OnDetached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is Control c)
        {
            Attached.Remove(c);
        }
    }
}
