/*
 * Draws a horizontal bar in two rectangles: the left one spans Fraction of the width and the right
 * one fills the rest. Changing Fraction or either brush triggers a redraw.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace CYRINO.App.Widgets.Depth;

// Two-segment bar that draws independently-coloured Left/Right rects split
// at Fraction ∈ [0,1].
public class SplitBar : Control
{
    public static readonly StyledProperty<double> FractionProperty =
        AvaloniaProperty.Register<SplitBar, double>(nameof(Fraction), 0.5d);
    public static readonly StyledProperty<IBrush?> LeftFillProperty =
        AvaloniaProperty.Register<SplitBar, IBrush?>(nameof(LeftFill));
    public static readonly StyledProperty<IBrush?> RightFillProperty =
        AvaloniaProperty.Register<SplitBar, IBrush?>(nameof(RightFill));

    static SplitBar()
    {
        AffectsRender<SplitBar>(FractionProperty, LeftFillProperty, RightFillProperty);
    }

    public double Fraction { get => GetValue(FractionProperty); set => SetValue(FractionProperty, value); }
    public IBrush? LeftFill { get => GetValue(LeftFillProperty); set => SetValue(LeftFillProperty, value); }
    public IBrush? RightFill { get => GetValue(RightFillProperty); set => SetValue(RightFillProperty, value); }

    public override void Render(DrawingContext context)
    {
        // Out-of-range fractions are clamped. For example, with a width of 200 and a Fraction of
        // 0.3, the left rect is 60 wide and the right one starts at 60 and is 140 wide. A Fraction
        // of 1.5 clamps to 1, so the whole bar is left-coloured.
        double width = Bounds.Width * Math.Clamp(Fraction, 0d, 1d);
        if (width > 0d && LeftFill is { } lf)
            context.FillRectangle(lf, new Rect(0, 0, width, Bounds.Height));
        // The right rect is skipped when the left segment covers the full width. A null brush
        // skips its own segment only.
        if (width < Bounds.Width && RightFill is { } rf)
            context.FillRectangle(rf, new Rect(width, 0, Bounds.Width - width, Bounds.Height));
    }
}
