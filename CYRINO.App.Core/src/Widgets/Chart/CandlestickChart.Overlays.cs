using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using BaseBarDto = CYRINO.Contracts.Dtos.Charts.BarDto;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using IndicatorLineStyle = CYRINO.Contracts.Enums.IndicatorLineStyle;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    /// <summary>
    /// Each pass appends to _legendRows and _legendButtons, which HitLegend and UpdateLegendHover
    /// read later. Rows stack downward, each one its tallest text plus 3 apart.
    /// </summary>
    private void DrawLegend(DrawingContext context, IReadOnlyList<IndicatorResultDto> results, Point origin,
        double maxWidth, int hovered, Func<IndicatorResultDto, int> decimals)
    {
        var y = origin.Y;
        foreach (var result in results)
        {
            var header = Text(result.Label, 11, result.IsVisible ? LabelBrush : DimBrush);
            var lines = new List<(FormattedText text, double gap)> { (header, 0) };

            if (result.Error is not null)
            {
                var message = Text($"⚠ {result.Error}", 11, ErrorBrush);
                // The error gets about three quarters of the width after the header, but never
                // less than MaxBarSpacing. It is cut to one line with an ellipsis.
                message.MaxTextWidth = Math.Max(MaxBarSpacing, maxWidth * 0.75 - header.Width);
                message.MaxLineCount = 1;
                message.Trimming = TextTrimming.CharacterEllipsis;
                lines.Add((message, gap: 8));
            }
            else if (result.IsVisible)
                foreach (var (plot, prefix) in IndicatorChartHelpers.GetLegendPlots(result.Plots))
                {
                    var color = Brush(IndicatorChartHelpers.GetLegendColor(plot, hovered));

                    if (prefix is not null)
                        lines.Add((Text(prefix, 11, color), gap: 8));

                    lines.Add((Text(FormatValue(plot.Values, hovered, decimals(result)), 11, color),
                        prefix is null ? 6 : 4));

                    if (plot.Values2 is { } second)
                        lines.Add((Text(FormatValue(second, hovered, decimals(result)), 11, color), 6));
                }

            // lines always holds the header, so Max and Sum never see an empty list.
            var rowHeight = lines.Max(line => line.text.Height);
            var contentWidth = lines.Sum(line => line.text.Width + line.gap);
            var isHovered = _hoveredLegend == result.InstanceId;
            const double buttonArea = 60; // cog, visibility and remove, with spacing
            // The row always reserves room for the three buttons, even when they are hidden. This
            // lets the pointer reach them without leaving the row and losing the hover.
            var row = new Rect(origin.X - 3, y - 1, contentWidth + 6 + buttonArea, rowHeight + 2);

            _legendRows.Add((row, result.InstanceId));
            if (isHovered)
                context.DrawRectangle(LegendHoverBrush, null, row, 3, 3);

            var x = origin.X;
            foreach (var (text, gap) in lines)
            {
                x += gap;
                context.DrawText(text, new Point(x, y));
                x += text.Width;
            }

            if (isHovered)
            {
                x += 8;
                var buttonY = y + (rowHeight - 14) / 2;
                foreach (var (icon, action) in new[]
                    {
                        (result.IsVisible ? ChartIcons.Eye : ChartIcons.EyeOff, ChartIndicatorAction.ToggleVisibility),
                        (ChartIcons.Settings, ChartIndicatorAction.OpenSettings),
                        (ChartIcons.Close, ChartIndicatorAction.Remove)
                    })
                {
                    var rect = new Rect(x, buttonY, 14, 14);
                    DrawIcon(context, icon, rect, _pointer is { } p && rect.Inflate(2).Contains(p));
                    // The stored hit area is 2 px larger on each side than the drawn 14 px icon.
                    // The active highlight on the line above uses the same inflated area, so
                    // highlight and click agree.
                    _legendButtons.Add((rect.Inflate(2), result.InstanceId, action));
                    x += 18;
                }
            }

            y += rowHeight + 3;
        }
    }

    private static void DrawIcon(DrawingContext context, Geometry icon, Rect rect, bool active)
    {
        // The icon geometry is sized against TopPadding. This factor fits it to the rectangle's
        // width.
        var scale = rect.Width / TopPadding;
        // Scale is applied before translation, so the offset stays in pixels and is not scaled
        // too.
        using var state = context.PushTransform(Matrix.CreateScale(scale, scale) *
                                                Matrix.CreateTranslation(rect.X, rect.Y));
        context.DrawGeometry(active ? LabelBrush : TextBrush, null, icon);
    }

    /// <summary>Gear, hide or remove button under the pointer, or settings when the pointer is over a legend row.</summary>
    private (string InstanceId, ChartIndicatorAction Action)? HitLegend(Point position)
    {
        // Buttons are tested before rows because every button lies inside its row's rectangle.
        // Otherwise a click on the eye or the cross would open settings.
        foreach (var (rect, id, action) in _legendButtons)
            if (rect.Contains(position))
                return (id, action);

        foreach (var (row, id) in _legendRows)
            if (row.Contains(position))
                return (id, ChartIndicatorAction.OpenSettings);

        return null;
    }

    private bool UpdateLegendHover(Point? position)
    {
        // With no matching row, FirstOrDefault gives a default tuple whose Id is null, which
        // clears the hover.
        var hover = position is { } p ? _legendRows.FirstOrDefault(x => x.Rect.Contains(p)).Id : null;
        _hoveredLegend = hover;
        return hover is not null;
    }

    private void RaiseIndicatorAction(string instanceId, ChartIndicatorAction action)
    {
        IndicatorAction?.Invoke(instanceId, action);
    }

    private static int GetDecimals(IndicatorResultDto result, ChartPane pane)
    {
        // An explicit precision from the result wins. It is clamped to 0..8 so the N format stays
        // bounded.
        if (result.Decimals is { } decimals)
            return Math.Clamp(decimals, 0, 8);

        // High value lines must not fill the value with noise, and low value ratios keep their precision.
        var range = Math.Abs(pane.Max - pane.Min);
        if (range >= 100) return 0;
        if (range >= 1) return 2;

        // For ranges below 1, this gives enough decimals to show the leading digits plus two more.
        // For example, range 0.05 gives ceil(1.30)+2 = 4, and range 0.0005 gives 4+2 = 6, which is
        // the cap. The 1e-9 floor keeps a flat pane (range 0) away from the log of zero.
        return Math.Min(6, (int)Math.Ceiling(-Math.Log10(Math.Max(range, 1e-9))) + 2);
    }

    private static string FormatValue(double[] values, int index, int decimals)
    {
        // An index past the series end, or a NaN or infinite value, shows as a dash instead of a
        // number.
        var value = index < values.Length ? values[index] : double.NaN;
        return double.IsFinite(value)
            ? value.ToString($"N{decimals}", CultureInfo.CurrentCulture)
            : "–";
    }

    private static (int From, int To) GetDrawRange(int length, CandlestickChart.Viewport view) =>
        (Math.Max(view.First, view.Start - 1), Math.Min(length - 1, view.End));

    private static ImmutableSolidColorBrush Brush(uint argb) => new(Color.FromUInt32(argb));

    /// <summary>Pens are immutable rendering resources; the style belongs to the indicator result.</summary>
    private static IPen Pen(uint argb, double width, IndicatorLineStyle style) => new ImmutablePen(
        Brush(argb), width, style switch
        {
            IndicatorLineStyle.Dashed => new ImmutableDashStyle([4d, 3d], 0),
            IndicatorLineStyle.Dotted => new ImmutableDashStyle([1d, 2d], 0),
            _ => null
        }, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
    // ---------- Market event marker ----------

    public DateTimeOffset? MarkerTime
    {
        get => GetValue(MarkerTimeProperty);
        set => SetValue(MarkerTimeProperty, value);
    }

    /// <summary>Optional label drawn at the top of the marker line; empty hides the tag and keeps the line.</summary>
    public string MarkerLabel
    {
        get => GetValue(MarkerLabelProperty);
        set => SetValue(MarkerLabelProperty, value);
    }

    /// <summary>Vertical line at the bar that contains <see cref="MarkerTime"/>. The bar may have left the
    /// visible plot, then the line is simply not drawn.</summary>
    private void DrawMarker(DrawingContext context, Rect plot, IReadOnlyList<BaseBarDto> bars, double rightEdge)
    {
        if (MarkerTime is not { } time)
            return;

        // Distance from the newest bar decides whether the line is visible at this zoom.
        var lookback = ChartMarkerHelpers.GetPosition(bars, time, BarLength);

        // Center of the matching bar, the same geometry the candle pass uses, so the line never lands between bars.
        var x = Math.Round(ChartViewportHelpers.GetPositionX(lookback, rightEdge, plot.Right, _barSpacing)) + 0.5;
        if (x < plot.X || x > plot.Right)
            return;

        context.DrawLine(MarkerPen, new Point(x, plot.Y), new Point(x, plot.Bottom));

        // Tag flipped at the pane border so a marker near the right edge stays readable.
        if (string.IsNullOrEmpty(MarkerLabel))
            return;

        var label = Text(MarkerLabel, 11, Background);
        var tagWidth = label.Width + 8;
        // The tag grows to the right unless it would pass the plot edge. In that case it sits left
        // of the line.
        var tagX = x + tagWidth <= plot.Right ? x : x - tagWidth;
        var tagHeight = label.Height + 4;
        context.DrawRectangle(MarkerBrush, null, new Rect(tagX, plot.Y, tagWidth, tagHeight));
        context.DrawText(label, new Point(tagX + 4, plot.Y + 2));
    }

    // ---------- Order lines ----------

    /// <summary>Order prices of one symbol with book direction.</summary>
    public IReadOnlyList<ChartOrderLineDto> OrderLines
    {
        get => GetValue(OrderLinesProperty);
        set => SetValue(OrderLinesProperty, value);
    }

    /// <summary>Instrument minimum price move for step and snap.</summary>
    public double OrderTickSize
    {
        get => GetValue(OrderTickSizeProperty);
        set => SetValue(OrderTickSizeProperty, value);
    }

    /// <summary>Moved order and final snapped price.</summary>
    public event Action<string, double>? OrderMoved;

    /// <summary>Order clicked twice for edit.</summary>
    public event Action<string>? OrderEditRequested;

    public ChartOrderLineDto? GetOrderLineAt(Point position) =>
        HitOrderLine(position);

    /// <summary>Escape key cancels dragging and snaps the line to its original price.</summary>
    public bool CancelOrderDrag()
    {
        if (_draggedOrder is null)
            return false;

        _draggedOrder = null;
        InvalidateVisual();
        return true;
    }

    /// <summary>Order line under the pointer with a little tolerance, the last drawn line wins.</summary>
    private ChartOrderLineDto? HitOrderLine(Point position)
    {
        // Walks backwards so the line drawn last, which is on top and includes a dragged line, is
        // hit first.
        for (var i = _orderLines.Count - 1; i >= 0; i--)
        {
            var (y, label, order) = _orderLines[i];
            // && binds tighter than ||. The badge box always hits; the line hits within 4 px
            // vertically, but only inside the plot width.
            if (label.Contains(position) || Math.Abs(position.Y - y) <= 4 && position.X >= _plot.X && position.X <= _plot.Right)
                return order;
        }

        return null;
    }

    /// <summary>Dragged line last, so it stays on top of the others.</summary>
    private void DrawOrderLines(DrawingContext context, ChartPane price, int decimals)
    {
        _orderLines.Clear();
        if (OrderLines?.Count is not > 0)
            return;

        var rect = price.Rect;

        // Instrument tick decimals, so a Brent price does not collapse to value like 66 and 67.
        var tick = Math.Max(decimals, ChartOrderHelpers.GetDecimals(OrderTickSize));
        // false sorts before true, so only the dragged order moves to the end. OrderBy is stable,
        // so the others keep their input order.
        foreach (var order in OrderLines.OrderBy(x => x.Id == _draggedOrder))
        {
            var dragged = order.Id == _draggedOrder;
            var value = dragged ? _draggedOrderPrice : order.Price;
            var y = Math.Round(price.Y(value)) + 0.5;
            // Lines outside the pane are skipped and not added to _orderLines, so they cannot be
            // hit.
            if (y < rect.Top || y > rect.Bottom)
                continue;

            var brush = order.IsBuy ? BuyOrderBrush : SellOrderBrush;
            var pen = dragged || order.IsPending
                ? (order.IsBuy ? BuyPendingPen : SellPendingPen)
                : order.IsStopPrice ? (order.IsBuy ? BuyStopPen : SellStopPen) : (order.IsBuy ? BuyOrderPen : SellOrderPen);

            context.DrawLine(pen, new Point(rect.X, y), new Point(rect.Right, y));

            var kind = order.IsProtection
                ? order.PositionId.Length > 0 ? $"{order.OrderType} #{order.PositionId}" : order.OrderType
                : order.IsStopPrice ? $"{order.OrderType} stop" : order.OrderType;
            var target = value.ToString($"N{tick}", CultureInfo.CurrentCulture);
            // While dragging, the label shows the original price → the dragged price. Otherwise it
            // shows a pending change, if there is one.
            var from = dragged ? order.Price : order.PendingFromPrice;
            var change = from is { } start && start != value
                ? $"{start.ToString($"N{tick}", CultureInfo.CurrentCulture)} → {target}"
                : target;
            var text = $"{order.Action} {Helpers.Sensitive.Apply(order.Quantity.ToString("#,0.####", CultureInfo.CurrentCulture))} {kind} {change}";
            if (order.IsPending && !dragged)
                text += " · pending";

            var label = Text(text, 11, Background);
            var height = label.Height + 4;
            // The badge is capped at half the pane width, but never below MaxBarSpacing. Longer
            // captions are clipped below.
            var width = Math.Min(label.Width + 10, Math.Max(MaxBarSpacing, rect.Width / 2));
            var box = new Rect(rect.Right - width - 4, y - height / 2, width, height);

            // A long caption must clip to the badge, otherwise it writes over the price column.
            context.DrawRectangle(brush, null, box);
            using (context.PushClip(box.Deflate(new Thickness(5, 0))))
                context.DrawText(label, new Point(box.X + 5, y - label.Height / 2));

            _orderLines.Add((y, box, order));

            var priceBadge = Text(target, 11, Background);
            context.DrawRectangle(brush, null, new Rect(rect.Right, y - priceBadge.Height / 2 - 2, _priceAxisWidth, priceBadge.Height + 4));
            context.DrawText(priceBadge, new Point(AxisLabelX(rect), y - priceBadge.Height / 2));
        }
    }

    /// <summary>Double click opens edit, single click drags a movable line up and down.</summary>
    private bool OnOrderPressed(PointerPressedEventArgs e, Point position)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return false;

        var order = HitOrderLine(position);
        // A double click edits any order except protection ones. It also ends a drag started by
        // the first click of the pair.
        if (e.ClickCount == 2 && order is { IsProtection: false })
        {
            _draggedOrder = null;
            SetOrderTip(null);
            OrderEditRequested?.Invoke(order.Id);
            InvalidateVisual();

            return true;
        }

        // Only movable orders without a pending change can be dragged. Other clicks fall through
        // to the chart.
        if (order is not { CanMove: true, IsPending: false })
            return false;

        _draggedOrder = order.Id;
        _draggedOrderPrice = order.Price;
        SetOrderTip(null);                                         // tip belonged to line under cursor
        // Capture keeps move and release events coming when the pointer leaves the control.
        e.Pointer.Capture(this);

        InvalidateVisual();
        return true;
    }

    private void DragOrder(Point position)
    {
        if (_pricePane is not { } price)
            return;

        // The clamp keeps the price inside the pane's visible range.
        var y = Math.Clamp(position.Y, price.Rect.Top, price.Rect.Bottom);

        // Snap to instrument tick, so order ends at an actionable price.
        var value = ChartOrderHelpers.SnapToTick(price.Value(y), OrderTickSize);
        // A snapped price of zero or below is ignored, and the last valid price is kept.
        if (value > 0)
            _draggedOrderPrice = value;
    }

    /// <summary>Release posts the final price once, only when it changed.</summary>
    private void OnOrderReleased()
    {
        if (_draggedOrder is not { } id)
            return;

        // The drag is cleared before the event is raised, so handlers see no drag in progress. An
        // exact match with the old price posts nothing.
        _draggedOrder = null;
        var order = OrderLines?.FirstOrDefault(x => x.Id == id);
        if (order is not null && order.Price != _draggedOrderPrice)
            OrderMoved?.Invoke(id, _draggedOrderPrice);
    }

    /// <summary>Vertical move cursor over a movable price line or while dragging; block reason goes in the tip.</summary>
    private Cursor? GetOrderCursor(Point? position)
    {
        if (_draggedOrder is not null)
            return MoveVerticalCursor;

        // Order hover and its tip are suppressed while a pan, margin drag, alert drag or alert
        // placement is active.
        var order = position is { } p && _dragStart is null && _marginDragStartX is null && _draggedAlert is null && !IsPlacingAlert
            ? HitOrderLine(p)
            : null;
        var reason = order is { CanMove: false } blocked ? blocked.MoveBlockedReason : null;
        SetOrderTip(reason);
        return order is { CanMove: true, IsPending: false } ? MoveVerticalCursor : null;
    }

    private void SetOrderTip(string? reason)
    {
        // A block reason takes priority over the economic event tip, which takes priority over the
        // fill tip. The early return avoids reopening an unchanged tooltip on every move.
        var tip = reason ?? _economicEventTip ?? _fillTip;
        if (tip == _orderTip)
            return;

        _orderTip = tip;
        ToolTip.SetTip(this, tip);
        ToolTip.SetIsOpen(this, tip is not null);
    }

    // ---------- Previous session close ----------

    /// <summary>Reference price of the previous session close, shown as a line with a tag.</summary>
    public double? PreviousClose
    {
        get => GetValue(PreviousCloseProperty);
        set => SetValue(PreviousCloseProperty, value);
    }

    /// <summary>Line and tag at the reference price, skipped when the price lies outside the pane.</summary>
    private void DrawPreviousClose(DrawingContext context, Rect plot, Rect priceRect, Func<double, double> y, int decimals)
    {
        if (PreviousClose is not { } reference)
            return;

        var level = Math.Round(y(reference)) + 0.5;
        if (level < priceRect.Top || level > priceRect.Bottom)
            return;

        context.DrawLine(PreviousClosePen, new Point(plot.X, level), new Point(plot.Right, level));

        var caption = Text("Prev close", 10, PreviousCloseBrush);
        context.DrawText(caption, new Point(plot.X + 6, level - caption.Height - 1));

        var tag = Text(reference.ToString($"N{decimals}", CultureInfo.CurrentCulture), 11, Background);
        context.DrawRectangle(PreviousCloseBrush, null, new Rect(plot.Right, level - tag.Height / 2 - 2, _priceAxisWidth, tag.Height + 4));
        context.DrawText(tag, new Point(AxisLabelX(plot), level - tag.Height / 2));
    }

    // ---------- Profile candles and footprint ----------

    /// <summary>Bars with known trades show volume at price; the rest keeps the OHLC body and
    /// a quiet marker for state. Returns false when the bar draws as a candle.</summary>
    private bool DrawProfileCandle(DrawingContext context, FootprintFrame frame, BarDto bar, double x, ChartPane price, Rect priceRect)
    {
        // Too narrow a column draws as a plain candle.
        if (frame.ColumnWidth < 8)
            return false;

        // Example: a spacing of 20 gives 5.6. A spacing of 100 would give 28, clamped to 16.
        var bodyWidth = Math.Clamp(_barSpacing * 0.28, 3, 16);
        var left = Math.Round(x - bodyWidth / 2);
        // The column runs from the body's left edge across one bar spacing, minus a gap of at
        // least 2 px. For a spacing of 20, right = left + 18.
        var right = left + _barSpacing - Math.Max(2, _barSpacing * 0.08);

        switch (frame.Footprint.GetState(bar.Time))
        {
            case FootprintBarState.Complete:
            case FootprintBarState.Partial:
                if (frame.Rows.TryGetValue(bar.Time, out var rows))
                {
                    DrawProfileRows(context, frame, rows, left, right, price, priceRect);
                    DrawProfileBody(context, bar, x, bodyWidth, price);
                    DrawProfileMarkers(context, frame, rows, left, right, price, priceRect);
                    // The state is read again here, so only a partial bar gets the line.
                    if (frame.Footprint.GetState(bar.Time) == FootprintBarState.Partial)
                    {
                        // A bar still filling gets a short line above its high.
                        var fadeY = Math.Round(price.Y(bar.High)) - 4.5;
                        context.DrawLine(PartialPen, new Point(left, fadeY), new Point(right, fadeY));
                    }

                    return true;
                }

                // A complete or partial state without rows falls through to false, so the bar
                // draws as a plain candle.
                break;
            case FootprintBarState.Loading:
            {
                DrawProfileBody(context, bar, x, bodyWidth, price);

                // Loading dots above the high.
                var loadingY = price.Y(bar.High) - 6;
                for (var dot = -1; dot <= 1; dot++)
                    context.DrawEllipse(LoadingBrush, null, new Point(x + dot * 5, loadingY), 1.2, 1.2);

                return true;
            }
            case FootprintBarState.Unavailable:
            {
                DrawProfileBody(context, bar, x, bodyWidth, price);

                var size = Math.Clamp(bodyWidth * 0.3, 2, 4);
                context.DrawEllipse(null, UnavailablePen, new Point(x, price.Y(bar.High) - size - 4), size, size);

                return true;
            }
        }

        return false;
    }

    /// <summary>One horizontal bar per price row, length is its volume against the largest row of the bar.</summary>
    private static void DrawProfileRows(DrawingContext context, FootprintFrame frame, IReadOnlyList<FootprintRowDto> rows, double left, double right, ChartPane price, Rect priceRect)
    {
        if (rows.Count == 0)
            return;

        // Relative length, so the largest row of the bar spans the whole column.
        var maximum = rows.Max(row => row.Volume);
        if (maximum <= 0)
            return;

        var tick = frame.Footprint.TickSize;
        var width = Math.Max(1, right - left);

        using var clip = context.PushClip(priceRect);
        foreach (var row in rows)
        {
            if (row.Volume <= 0)
                continue;

            // Each row covers half a tick beyond its low and high price, so neighbouring rows
            // touch.
            var top = price.Y(row.HighPrice + tick / 2);
            var bottom = price.Y(row.Price - tick / 2);
            if (bottom < priceRect.Top || top > priceRect.Bottom)
                continue;

            // Rows at least 4 px tall lose 1 px to leave a visible seam. Height and length never
            // drop below 1 px.
            var height = Math.Max(1, bottom - top - (bottom - top >= 4 ? 1 : 0));
            // Example: volume 50 against a maximum of 200 in an 18 px column gives 4.5 px.
            var length = Math.Max(1, width * (double)(row.Volume / maximum));

            var brush = FootprintHelpers.GetDominantSide(row, 0.15) switch
            {
                FootprintSide.Sell => ProfileSellBrush,
                FootprintSide.Buy => ProfileBuyBrush,
                _ => (IBrush)ProfileBalancedBrush
            };

            context.DrawRectangle(brush, null, new Rect(left, top, length, height));
        }
    }
}
