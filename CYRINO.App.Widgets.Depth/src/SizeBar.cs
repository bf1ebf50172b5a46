using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;

namespace CYRINO.App.Widgets.Depth;

/// <summary>A bar whose share of the control's width fills from the right.</summary>
public class SizeBar : Control
{
    /// <summary>Identifies the <see cref="Fraction"/> property.</summary>
    public static readonly StyledProperty<double> FractionProperty =
        AvaloniaProperty.Register<SizeBar, double>(nameof(Fraction));

    /// <summary>Identifies the <see cref="Fill"/> property.</summary>
    public static readonly StyledProperty<IBrush?> FillProperty =
        AvaloniaProperty.Register<SizeBar, IBrush?>(nameof(Fill));

    static SizeBar()
    {
        // Both properties change what is painted, so any change to them queues a redraw.
        AffectsRender<SizeBar>(FractionProperty, FillProperty);
    }

    /// <summary>Gets or sets the share of the width to fill, from 0 to 1.</summary>
    public double Fraction
    {
        get => GetValue(FractionProperty);
        set => SetValue(FractionProperty, value);
    }

    /// <summary>Gets or sets the bar's brush.</summary>
    public IBrush? Fill
    {
        get => GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    /// <inheritdoc />
    public override void Render(DrawingContext context)
    {
        // Clamped so a fraction outside 0 to 1 never paints beyond or before the control's edges.
        var width = Bounds.Width * Math.Clamp(Fraction, 0, 1);

        // Nothing to paint without a width or a brush
        if (width <= 0 || Fill is not { } fill)
        {
            return;
        }

        // The left edge is moved in by the bar's width, so the bar grows from the right edge.
        context.FillRectangle(fill, new Rect(Bounds.Width - width, 0, width, Bounds.Height));
    }
}
