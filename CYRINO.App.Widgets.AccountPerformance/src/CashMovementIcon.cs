/*
 * Avalonia control that draws one cash movement badge, sized to its bounds and 12 by 12 by
 * default. Changing Kind forces a redraw through AffectsRender. Render centers the badge and uses
 * half the shorter side, less half a pixel, as the radius, so a 12 by 12 control gets a radius of
 * 5.5.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.AccountPerformance;

public class CashMovementIcon : Control
{
    public static readonly StyledProperty<CashMovementKind> KindProperty =
        AvaloniaProperty.Register<CashMovementIcon, CashMovementKind>(nameof(Kind));

    static CashMovementIcon()
    {
        AffectsRender<CashMovementIcon>(KindProperty);
        WidthProperty.OverrideDefaultValue<CashMovementIcon>(12);
        HeightProperty.OverrideDefaultValue<CashMovementIcon>(12);
    }

    public CashMovementKind Kind
    {
        get => GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        var size = Bounds.Size;
        ChartDrawing.DrawCashMovementBadge(
            context,
            new Point(size.Width / 2, size.Height / 2),
            Kind,
            Math.Min(size.Width, size.Height) / 2 - 0.5);
    }
}
