using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    /// <summary>
    /// Raised when the trader clicks with alert placement armed - fires once with the
    /// clicked price instead of panning the chart. The placer side disarms after the
    /// create resolves.
    /// </summary>
    public event Action<double>? AlertPlaced;

    /// <summary>Raised when an alert line finishes being dragged to a new price.</summary>
    public event Action<string, double>? AlertMoved;

    /// <summary>
    /// Raised with the alert id when its ✕ box is pressed. The chart does not remove the line
    /// itself; it disappears once Alerts no longer contains it.
    /// </summary>
    public event Action<string>? AlertRemoved;

    public IReadOnlyList<PriceAlertDto>? Alerts
    {
        get => GetValue(AlertsProperty);
        set => SetValue(AlertsProperty, value);
    }

    public bool IsPlacingAlert
    {
        get => GetValue(IsPlacingAlertProperty);
        set => SetValue(IsPlacingAlertProperty, value);
    }

    /// <summary>
    /// Half-height of the grab band: a line responds within 4px above or below it, giving an 8px
    /// target for a 1px line.
    /// </summary>
    private const double AlertHitHeight = 4;

    /// <summary>
    /// The pane the lines draw into - kept from draw so PointerPrice can map a pointer y
    /// back to a price without re-deriving the layout.
    /// </summary>
    private ChartPane? _pricePane;

    /// <summary>
    /// The id being dragged, and its price while the drag is in flight - the line follows
    /// the pointer until it's released, and AlertMoved only fires then.
    /// </summary>
    private string? _draggedAlert;

    /// <summary>
    /// Only meaningful while _draggedAlert is non-null. It is seeded from the alert's price on
    /// press and is always a positive value rounded to display decimals.
    /// </summary>
    private double _draggedAlertPrice;

    private const double TimeAxisHeight = 22;
    private const double TopPadding = 24;
    /// <summary>
    /// An above-range overflow marker's caret height (above the pane, below TopPadding) -
    /// matches the chart workspace's own outlier caret.
    /// </summary>
    private const double OutlierCaretHeight = 3.5;
    private const double VolumeFraction = 0.18;
    private const double MaxBarSpacing = 40;
    private const double DefaultBarSpacing = 8;
    /// <summary>
    /// Vertical breathing room between the main pane and each subpane - the same gap
    /// the full chart workspace gives its own panes.
    /// </summary>
    private const double PaneGap = 6;

    private int _offset;
    private bool _fitted;
    private bool _moved;
    /// <summary>The oldest start an OnNeedsOlder request was asked for: re-asking the
    /// same list (while its PrependBars is still in flight, or after a misbehaving
    /// server returned nothing new) would otherwise loop the same fetch.</summary>
    private DateTimeOffset? _olderAskedFor;
    private Point? _pointer;
    private Point? _dragStart;
    private int _dragStartOffset;
    private Rect _plot;
    private double? _handleX;
    private bool _handleHovered;
    private double? _marginDragStartX;
    private double _marginDragStartValue;
    private string? _fillTip;

    private const double PriceBasedDefaultBarSpacing = 12;

    /// <summary>
    /// The series each Kagi bar was built against - checked on every draw to detect a fresh
    /// list (the control rebuilds whenever its DataContext grows) vs. the same one the
    /// transform step already ran on.
    /// </summary>
    private IReadOnlyList<BarDto>? _kagiFor;

    private ChartDrawingPointDto? _rulerFrom;
    private ChartDrawingPointDto? _rulerTo;
    private Point? _rulerPressAt;

    private const double AnchorRadius = 4;
    private const double ArrowHeadSize = 10;
    private const double TextMaxWidth = 320;

    private double _rightEdge;
    private Point? _newPressAt;
    private List<(double X, double Y)>? _stroke;
    private DrawingEdit? _edit;

    private string? _economicEventTip;

    private const double FootprintMaxBarSpacing = 320;
    private const double FootprintDefaultBarSpacing = 96;
    private const double FootprintMinColumnWidth = 14;
    private const double FootprintTextSize = 10;
    private const double FootprintTextRowHeight = 13;
    private const double FootprintShadeRowHeight = 3;
    private const double FootprintCellPadding = 3;
    private const double VolumeProfileWidthFraction = 0.16;

    /// <summary>
    /// The visible range last reported to OnVisibleRangeChanged - only re-reported when
    /// it actually changes (a pan/zoom), so the host isn't churned with the same range.
    /// </summary>
    private (DateTimeOffset From, DateTimeOffset To)? _visibleRaised;
    private const double LegendIconSize = 14;
    private const double LegendIconGap = 4;
    private string? _hoveredLegend;

    private const double OrderHitHeight = 4;

    /// <summary>
    /// The id being dragged, and its price while the drag is in flight - the line follows
    /// the pointer until it's released.
    /// </summary>
    private string? _draggedOrder;
    private double _draggedOrderPrice;
    private string? _orderTip;

    private const double ProfileDefaultBarSpacing = 48;
    private const double ProfileMinColumnWidth = 8;
    private const double ProfileRowHeight = 2;

    /// <summary>
    /// Set by the chart, not the host, so callers can read where a context action was requested.
    /// </summary>
    public Point? MenuPoint { get; private set; }

    /// <summary>
    /// Null when no pointer is over the control or when it is outside the price pane.
    /// </summary>
    public double? PointerPrice
        => _pointer is { } pointer ? GetPriceAt(pointer) : null;

    public double? GetPriceAt(Point position)
    {
        // Returns null when there is no pane yet (before the first draw) or when the point is
        // outside the price pane, which includes the price axis to the right and the subpanes
        // below.
        if (_pricePane is not { } pane
            || position.X < pane.Rect.Left
            || position.X > pane.Rect.Right
            || !pane.Contains(position.Y))
            return null;

        // The price is rounded to the chart's display decimals, so placed and dragged alerts land
        // on a shown value. With 2 decimals, 101.2345 becomes 101.23.
        return Math.Round(pane.Value(position.Y), _priceDecimals);
    }

    public PriceAlertDto? GetAlertAt(Point position)
    {
        var id = HitAlert(position);
        if (id is null)
            return null;

        // The hit list comes from the last draw. If Alerts has been replaced since then, the id
        // may no longer be present and this returns null.
        return Alerts?.FirstOrDefault(x => x.Id == id);
    }

    private string? HitAlertClose(Point position)
    {
        foreach (var (rect, id) in _alertCloseButtons)
        {
            if (rect.Contains(position))
                return id;
        }

        return null;
    }

    private string? HitAlert(Point position)
    {
        // The close box is tested before the line band. The box lies inside the plot's x range and
        // within the line's vertical band, so without this order a click on ✕ would start a drag
        // instead of a removal.
        var close = HitAlertClose(position);
        if (close is not null)
            return close;

        // Walks the lines newest-first because the draw order puts live and dragged alerts last,
        // so they sit on top. Where two lines overlap, the one the trader sees on top wins the
        // hit.
        for (var i = _alertLines.Count - 1; i >= 0; i--)
        {
            var (y, label, id) = _alertLines[i];
            if (label.Contains(position)
                || (Math.Abs(position.Y - y) <= AlertHitHeight
                    && position.X >= _plot.X && position.X <= _plot.Right))
                return id;
        }

        return null;
    }

    private void DrawAlerts(DrawingContext context, ChartPane price, int decimals)
    {
        // The pane and decimals are kept from the latest draw, so GetPriceAt, DragAlert and the
        // preview map pointer y with the same layout the trader is looking at.
        _pricePane = price;
        _priceDecimals = decimals;
        // The hit lists are rebuilt on every draw and only hold alerts that were actually drawn.
        // Hit testing therefore never matches an alert that is off-screen or no longer in Alerts.
        _alertLines.Clear();
        _alertCloseButtons.Clear();

        if (Alerts is not { Count: > 0 } alerts)
            return;

        var rect = price.Rect;
        // Fired alerts go first so the live ones (and the one being dragged) draw over them.
        foreach (var alert in alerts.OrderBy(x => !x.IsTriggered || x.Id == _draggedAlert))
        {
            var dragging = alert.Id == _draggedAlert;
            var alertPrice = dragging ? _draggedAlertPrice : alert.Price;
            // Rounding to a whole pixel and adding 0.5 puts the 1px dashed line on a pixel center
            // so it renders crisp. For example, y = 120.4 becomes 120.5.
            var y = Math.Round(price.Y(alertPrice)) + 0.5;
            // Alerts whose price falls outside the pane are skipped entirely. They get no line, no
            // label and no hit target until the trader scrolls or rescales to them.
            if (y < rect.Top || y > rect.Bottom)
                continue;

            // An alert being dragged is drawn in live colors even if it has already fired, because
            // it is being re-armed at a new price.
            var triggered = alert.IsTriggered && !dragging;
            var brush = triggered ? TriggeredAlertBrush : AlertBrush;
            context.DrawLine(triggered ? TriggeredAlertPen : AlertPen,
                new Point(rect.X, y), new Point(rect.Right, y));

            var arrow = alert.Condition == PriceAlertCondition.CrossingUp ? "▲" : "▼";
            var caption = triggered ? $"Alert {arrow} fired" : $"Alert {arrow}";
            if (!string.IsNullOrWhiteSpace(alert.Note))
                caption = $"{caption} · {alert.Note.Trim()}";

            var label = Text(caption, 11, Background);
            var closeText = Text("✕", 11, LabelBrush);
            var height = label.Height + 4;
            // The label width is capped at the larger of MaxBarSpacing and half the plot width.
            // For a 600px plot the cap is 300px; for a 60px plot it is 40px. Longer captions are
            // clipped by the deflated clip below.
            var labelWidth = Math.Min(label.Width + 10, Math.Max(MaxBarSpacing, rect.Width / 2));
            var labelRect = new Rect(rect.X + 4, y - height / 2, labelWidth, height);
            // The close box is a square as tall as the label and sits flush against its right
            // edge, so the two read as one pill.
            var closeRect = new Rect(labelRect.Right, labelRect.Y, height, height);

            context.DrawRectangle(brush, null, labelRect);
            using (context.PushClip(labelRect.Deflate(new Thickness(5, 0))))
                context.DrawText(label, new Point(labelRect.X + 5, y - label.Height / 2));

            context.DrawRectangle(triggered ? GridPen.Brush : AlertCloseBrush, null, closeRect);
            context.DrawText(closeText,
                new Point(closeRect.X + (height - closeText.Width) / 2, y - closeText.Height / 2));

            // These hit rects are recorded in draw order, and HitAlert relies on that order to
            // pick the topmost alert.
            _alertLines.Add((y, labelRect, alert.Id));
            _alertCloseButtons.Add((closeRect, alert.Id));

            // The price axis tag shows the dragged price while a drag is in flight, so the tag
            // tracks the line.
            var axisLabel = Text(alertPrice.ToString("N" + decimals, CultureInfo.CurrentCulture), 11,
                triggered ? LabelBrush : Background);
            context.DrawRectangle(brush, null,
                new Rect(rect.Right, y - axisLabel.Height / 2 - 2, _priceAxisWidth, axisLabel.Height + 4));
            context.DrawText(axisLabel, new Point(AxisLabelX(rect), y - axisLabel.Height / 2));
        }
    }

    /// <summary>
    /// Draws the dotted line that follows the pointer while placement is armed. Nothing is drawn
    /// until the first draw has set _pricePane or when the pointer is off the price pane.
    /// </summary>
    private void DrawAlertPreview(DrawingContext context, double lastClose)
    {
        if (!IsPlacingAlert
            || _pointer is not { } pointer
            || _pricePane is not { } pane
            || GetPriceAt(pointer) is not { } price)
            return;

        var rect = pane.Rect;
        var y = Math.Round(pane.Y(price)) + 0.5;
        if (y < rect.Top || y > rect.Bottom)
            return;

        context.DrawLine(AlertPreviewPen, new Point(rect.X, y), new Point(rect.Right, y));

        // Whether the alert would be above or below is judged against the last close, the same way
        // the placer derives the condition, so the arrow in the preview matches what will be
        // created.
        var arrow = PriceAlertHelpers.GetCondition(price, lastClose) == PriceAlertCondition.CrossingUp ? "▲" : "▼";
        var hint = Text($"Alert {arrow} · click to place", 11, AlertBrush);
        // The hint is right-aligned just above the line, away from the left-side labels of
        // existing alerts.
        context.DrawText(hint, new Point(rect.Right - hint.Width - 6, y - hint.Height - 2));

        var axisLabel = Text(price.ToString("N" + _priceDecimals, CultureInfo.CurrentCulture), 11, Background);
        context.DrawRectangle(AlertBrush, null,
            new Rect(rect.Right, y - axisLabel.Height / 2 - 2, _priceAxisWidth, axisLabel.Height + 4));
        context.DrawText(axisLabel, new Point(AxisLabelX(rect), y - axisLabel.Height / 2));
    }

    private bool OnAlertPlacementPressed(PointerPressedEventArgs e, Point position)
    {
        // Only a left press is taken while placing. Other buttons fall through to the chart's
        // normal handling.
        if (!IsPlacingAlert || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return false;

        // Once placement is armed, a left press is always consumed, even when no price is under
        // the pointer, so it never pans the chart.
        e.Handled = true;
        Focus();
        // Presses off the price pane or at a non-positive price are swallowed without raising
        // AlertPlaced. The chart stays armed for another click.
        if (GetPriceAt(position) is { } price && price > 0)
            AlertPlaced?.Invoke(price);
        return true;
    }

    private bool OnAlertPressed(PointerPressedEventArgs e, Point position)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return false;

        var closeId = HitAlertClose(position);
        if (closeId is not null)
        {
            // Removal fires on the press itself, and no drag state is set up, so the release that
            // follows has nothing to report.
            AlertRemoved?.Invoke(closeId);
            return true;
        }

        var id = HitAlert(position);
        // A press on a line whose alert has left Alerts since the last draw is ignored, and the
        // press falls through to panning.
        if (id is null || Alerts?.FirstOrDefault(x => x.Id == id) is not { } alert)
            return false;

        _draggedAlert = id;
        // The drag price starts at the stored price. A press and release with no move leaves the
        // two equal, so AlertMoved stays silent.
        _draggedAlertPrice = alert.Price;
        // Capture keeps move and release events coming to the chart even after the pointer leaves
        // it, so the drag always ends through OnAlertReleased.
        e.Pointer.Capture(this);
        InvalidateVisual();
        return true;
    }

    private void DragAlert(Point position)
    {
        if (_pricePane is not { } pane)
            return;

        // Dragging past the pane edge pins the price to the edge's value instead of extrapolating
        // beyond the visible scale.
        var y = Math.Clamp(position.Y, pane.Rect.Top, pane.Rect.Bottom);
        var price = Math.Round(pane.Value(y), _priceDecimals);
        // Positions that map to zero or below are ignored. The line stays at the last positive
        // price reached.
        if (price > 0)
            _draggedAlertPrice = price;
    }

    private void OnAlertReleased()
    {
        var id = _draggedAlert;
        if (id is null)
            return;

        // The drag state is cleared before raising the event, so a redraw triggered by the handler
        // draws the alert from Alerts rather than from the drag.
        _draggedAlert = null;
        var alert = Alerts?.FirstOrDefault(x => x.Id == id);
        // The event is raised only when the price actually changed and the alert still exists. The
        // comparison is exact, which is sound because both values are rounded to the same
        // decimals.
        if (alert is not null && alert.Price != _draggedAlertPrice)
            AlertMoved?.Invoke(id, _draggedAlertPrice);
    }

    /// <summary>
    /// Returns null to let the rest of the chart choose the cursor.
    /// </summary>
    private Cursor? GetAlertCursor(Point? position)
    {
        // An active drag wins over every other cursor, including while the pointer is outside any
        // line.
        if (_draggedAlert is not null)
            return MoveVerticalCursor;

        // While placing, the cross cursor appears only where a click would produce a price.
        // Elsewhere the cursor is left to the caller.
        if (IsPlacingAlert)
            return position is { } placeAt && GetPriceAt(placeAt).HasValue ? PlaceCursor : null;

        // During a chart pan or a right-margin drag, hovering over alerts must not switch the
        // cursor.
        if (position is not { } point || _dragStart.HasValue || _marginDragStartX.HasValue)
            return null;

        if (HitAlertClose(point) is not null)
            return HandCursor;

        return HitAlert(point) is null ? null : MoveVerticalCursor;
    }

    public double? LastPrice
    {
        get => GetValue(LastPriceProperty);
        set => SetValue(LastPriceProperty, value);
    }

    public double? BoxSize
    {
        get => GetValue(BoxSizeProperty);
        set => SetValue(BoxSizeProperty, value);
    }

    private bool IsPriceBased
        => ChartBarStyleHelpers.IsPriceBased(BarStyle);

    /// <summary>
    /// Price-based styles have no time slots, so the server's slot times are ignored for them.
    /// </summary>
    private IReadOnlyList<DateTimeOffset>? SlotTimes
        => IsPriceBased ? null : FitSlotTimes;

    private bool DrawsCandles
        => BarStyle is ChartBarStyle.Candles
            or ChartBarStyle.HollowCandles
            or ChartBarStyle.HeikinAshi
            or ChartBarStyle.Renko
            or ChartBarStyle.VolumeCandles
            or ChartBarStyle.Footprint
            or ChartBarStyle.VolumeProfile;

    private bool ShowsCloseOnly
        => BarStyle is ChartBarStyle.Line
            or ChartBarStyle.LineWithMarkers
            or ChartBarStyle.StepLine
            or ChartBarStyle.Area
            or ChartBarStyle.HlcArea
            or ChartBarStyle.Baseline;
}
