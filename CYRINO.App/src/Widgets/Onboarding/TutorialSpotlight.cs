using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace CYRINO.App.Widgets.Onboarding;

/// <summary>
/// Cuts an opening in a dimming scrim over the target rect and traces a thin highlight ring
/// around it. Pure rendering, no templates. Nothing is drawn when there is nothing to spotlight.
/// </summary>
public class TutorialSpotlight : Control
{
    /// <summary>Target rect in this control's coordinates, or null to draw nothing.</summary>
    public static readonly StyledProperty<Rect?> TargetProperty =
        AvaloniaProperty.Register<TutorialSpotlight, Rect?>(nameof(Target));

    /// <summary>The scrim fill.</summary>
    public static readonly StyledProperty<IBrush?> DimProperty =
        AvaloniaProperty.Register<TutorialSpotlight, IBrush?>(nameof(Dim));

    /// <summary>The ring stroke.</summary>
    public static readonly StyledProperty<IBrush?> HighlightProperty =
        AvaloniaProperty.Register<TutorialSpotlight, IBrush?>(nameof(Highlight));

    static TutorialSpotlight()
    {
        // Without this, changing the target or either brush would not redraw the control.
        AffectsRender<TutorialSpotlight>(TargetProperty, DimProperty, HighlightProperty);
    }

    public Rect? Target { get => GetValue(TargetProperty); set => SetValue(TargetProperty, value); }

    public IBrush? Dim { get => GetValue(DimProperty); set => SetValue(DimProperty, value); }

    public IBrush? Highlight { get => GetValue(HighlightProperty); set => SetValue(HighlightProperty, value); }

    public override void Render(DrawingContext context)
    {
        if (Target is not { } target)
        {
            return;
        }

        // Clipping to the control's own box keeps the opening inside the scrim; Bounds is in
        // parent coordinates, so its origin is reset to zero. A target of (−10, 20, 50, 30) in a
        // 400×300 control clips to (0, 20, 40, 30).
        var clip = target.Intersect(Bounds.WithX(0).WithY(0));
        // A target fully outside the control, or of zero size, leaves an empty intersection, and
        // nothing is drawn at all, not even the scrim.
        if (clip.Width <= 0 || clip.Height <= 0)
        {
            return;
        }

        // A few pixels of daylight around the target so the ring never hugs it.
        const double pad = 4;
        // The opening can reach 4 pixels past the control's edge; the exclusion still works and
        // the ring is only partly visible there.
        var opened = clip.Inflate(pad);

        if (Dim is not null)
        {
            // Excluding the rounded opening from the full-size rect leaves the dim everywhere
            // except around the target, so the target shows through undimmed.
            var geometry = new CombinedGeometry(
                GeometryCombineMode.Exclude,
                new RectangleGeometry(new Rect(Bounds.Size)),
                new RectangleGeometry(opened, 6, 6));
            context.DrawGeometry(Dim, null, geometry);
        }

        if (Highlight is not null)
        {
            var pen = new Pen(Highlight, 2);
            // The same rect and 6-pixel corner radius as the hole keep the ring exactly on the
            // opening's edge.
            context.DrawRectangle(null, pen, opened, 6, 6);
        }
    }
}
