using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static CYRINO.Contracts.Helpers.IndicatorChartHelpers;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    private ChartLayout LayOut(
        IReadOnlyList<BarDto> bars,
        Size size,
        double axisWidth,
        List<IndicatorResultDto> overlays,
        List<IndicatorResultDto> volumeIndicators,
        List<IndicatorResultDto> separate)
    {
        Rect plot = new(0, TopPadding, size.Width - axisWidth, size.Height - TopPadding - TimeAxisHeight);
        double paneHeight = GetPaneHeight(plot.Height, separate.Count);
        // The separate panes take fixed heights off the bottom; the price pane and volume share
        // what is left.
        double subPanesHeight = plot.Height - paneHeight * separate.Count;
        double volumeHeight = volumeIndicators.Count > 0 ? subPanesHeight * VolumeFraction : 0;
        // The 6 is the gap between the price and volume panes, left only when volume shows.
        Rect priceRect = new(plot.X, plot.Y, plot.Width, subPanesHeight - (volumeHeight > 0 ? volumeHeight + 6 : 0));
        Rect volumeRect = new(plot.X, plot.Y + subPanesHeight - volumeHeight, plot.Width, volumeHeight);

        double rightEdge;
        int visibleFirst, visibleLast;
        if (GetPeriodFirstIndex(bars) is { } periodFirst)
        {
            // Fit the whole period into the plot width.
            (_barSpacing, rightEdge) = ChartViewportHelpers.GetPeriodView(
                periodFirst, bars.Count, SlotTimes?.Count, RightMargin, plot.Width, GetMaxBarSpacing());

            double adjustedRightMargin = ChartViewportHelpers.ClampRightMargin(RightMargin, plot.Width, _barSpacing);
            // The offset is derived back from the fitted right edge, so a later pan or zoom starts
            // from the view the fit shows.
            _offset = ChartViewportHelpers.ClampOffset(
                (int)Math.Round(bars.Count + adjustedRightMargin - rightEdge), bars.Count, adjustedRightMargin, plot.Width, _barSpacing);
            (visibleFirst, visibleLast) = ChartViewportHelpers.GetVisibleRange(bars.Count, rightEdge, plot.Width, _barSpacing);
            // The period view can start before the period's first bar, so the scan for the price
            // range starts no earlier than the period.
            visibleFirst = Math.Max(visibleFirst, periodFirst);
        }
        else
        {
            // The plot width can change, so the margin and the offset are clamped again here.
            double adjustedRightMargin = ChartViewportHelpers.ClampRightMargin(RightMargin, plot.Width, _barSpacing);
            _offset = ChartViewportHelpers.ClampOffset(_offset, bars.Count, adjustedRightMargin, plot.Width, _barSpacing);
            rightEdge = ChartViewportHelpers.GetRightEdge(bars.Count, _offset, adjustedRightMargin);
            (visibleFirst, visibleLast) = ChartViewportHelpers.GetVisibleRange(bars.Count, rightEdge, plot.Width, _barSpacing);
        }

        // Start inverted so the first visible bar sets both ends; with no visible bars and no
        // overlay values they stay inverted until the flat-range check below.
        double low = double.MaxValue;
        double high = double.MinValue;

        // The price range of the visible bars, the overlays included.
        bool closeOnly = ShowsCloseOnly;
        for (int x = visibleFirst; x < visibleLast; x++)
        {
            (double paneHigh, double paneLow) = closeOnly
                ? (bars[x].Close, bars[x].Close)
                : ChartOutlierHelpers.GetTrimmedRange(bars, x);
            low = Math.Min(low, paneLow);
            high = Math.Max(high, paneHigh);
        }
        if (GetRange(overlays.Where(x => x.IsVisible).SelectMany(x => x.Plots), visibleFirst, visibleLast) is { } overlayRange)
        {
            low = Math.Min(low, overlayRange.Min);
            high = Math.Max(high, overlayRange.Max);
        }
        // A flat range (one close-only bar, or no bars so high stays below low) would give a zero
        // or negative span; widening by one unit keeps the scale and the step above zero.
        if (high <= low)
        {
            high += 0.5;
            low -= 0.5;
        }

        // Some room at the top and the bottom.
        double padding = (high - low) * 0.06;
        low -= padding;
        high += padding;

        double volumeMax = GetRange(volumeIndicators.Where(x => x.IsVisible).SelectMany(x => x.Plots), visibleFirst, visibleLast)?.Max ?? 0;
        ChartPane main = new(priceRect, low, high);
        // Volume is scaled from zero, and a zero or missing maximum becomes 1 so the scale never
        // has a zero span.
        ChartPane volume = new(volumeRect, 0, volumeMax > 0 ? volumeMax : 1);
        List<(ChartPane Pane, IndicatorResultDto Indicator)> panes = new();
        for (int i = 0; i < separate.Count; i++)
        {
            // Each separate pane starts 6 below its slot, and the height floor of 1 keeps the rect
            // valid when panes are very short.
            Rect rect = new(plot.X, plot.Y + subPanesHeight + i * paneHeight + 6, plot.Width, Math.Max(1, paneHeight - 6));
            (double paneMin, double paneMax) = GetPaneScale(separate[i], visibleFirst, visibleLast);
            panes.Add((new ChartPane(rect, paneMin, paneMax), separate[i]));
        }

        // A round price step, with at least two steps over the price pane.
        double step = NiceStep((high - low) / Math.Max(2, priceRect.Height / ProfileDefaultBarSpacing));
        // Decimals follow the step so each label shows the step's last digit: a step of 0.05 gives
        // ceil(1.30)+1 = 3, a step of 0.2 gives 1+1 = 2, capped at 6; steps of 1 and up keep 2.
        int decimals = step >= 1 ? 2 : Math.Min(6, (int)Math.Ceiling(-Math.Log10(step)) + 1);

        return new ChartLayout(plot, priceRect, volumeRect, main, volume, panes, rightEdge, visibleFirst, visibleLast, low, high, step, decimals);
    }

    /// <summary>
    /// Draws a wick; one running out of the pane is cut at the pane's edge and marked there by a caret,
    /// pointing the way the wick goes on.
    /// </summary>
    private static void DrawWick(DrawingContext context, IPen pen, double x, double end, double body, Rect priceRect)
    {
        double clamped = Math.Clamp(end, priceRect.Top, priceRect.Bottom);
        context.DrawLine(pen, new Point(x, clamped), new Point(x, body));
        // Only a wick cut at the edge gets a caret; one inside the pane ends here.
        if (clamped == end) return;
        bool higher = end < priceRect.Top;
        double tip = higher ? priceRect.Top : priceRect.Bottom;
        // The caret's base lies inside the pane, so the tip sits on the edge and points outward.
        double cap = higher ? tip + OutlierCaretHeight : tip - OutlierCaretHeight;
        StreamGeometry caret = new();
        using (StreamGeometryContext geometry = caret.Open())
        {
            geometry.BeginFigure(new Point(x, tip), true);
            geometry.LineTo(new Point(x - OutlierCaretHeight, cap), true);
            geometry.LineTo(new Point(x + OutlierCaretHeight, cap), true);
            geometry.EndFigure(true);
        }
        context.DrawGeometry(pen.Brush, null, caret);
    }

    /// <summary>
    /// The width of the price axis, from the widest label of the panes' price ranges.
    /// </summary>
    private static double MeasurePriceAxis(ChartLayout layout)
    {
        double Width(double value, int decimals) => Text(value.ToString("N" + decimals, CultureInfo.CurrentCulture), fontSize: 11, TextBrush).Width;

        List<double> widths = new()
        {
            Width(layout.Low, layout.Decimals),
            Width(layout.High, layout.Decimals),
        };
        foreach ((ChartPane pane, IndicatorResultDto indicator) in layout.Panes)
        {
            int decimals = GetDecimals(indicator, pane);
            widths.Add(Width(pane.Min, decimals));
            widths.Add(Width(pane.Max, decimals));
        }

        return ChartViewportHelpers.GetPriceAxisWidth(widths);
    }

    /// <summary>
    /// The left edge of the pane's price axis labels, just right of the pane.
    /// </summary>
    private static double AxisLabelX(Rect rect) => rect.Right + 1 + 4;

    private void DrawAxisLabel(DrawingContext context, double x, double y, double value, int decimals, IBrush? background = null)
    {
        FormattedText label = Text(value.ToString("N" + decimals, CultureInfo.CurrentCulture), fontSize: 11, LabelBrush);
        context.DrawRectangle(background ?? AxisLabelBrush, null, new Rect(x, y - label.Height / 2 - 2, _priceAxisWidth, label.Height + 4));
        context.DrawText(label, new Point(x + 1 + 4, y - label.Height / 2));
    }

    /// <summary>
    /// The handle to drag the empty space right of the bars, and the guide while it is dragged.
    /// </summary>
    private void DrawMarginHandle(DrawingContext context, Rect plot, int barCount, double rightEdge)
    {
        double handleX = Math.Round(ChartViewportHelpers.GetMarginHandleX(barCount, rightEdge, plot.Right, _barSpacing));
        // A handle outside the plot is cleared so hit tests do not find one that is not drawn.
        if (handleX < plot.X || handleX > plot.Right)
        {
            _handleX = null;
            return;
        }
        _handleX = handleX;

        bool interact = _handleHovered || _marginDragStartX.HasValue;
        if (interact) context.DrawLine(MarginGuidePen, new Point(handleX + 0.5, plot.Y), new Point(handleX + 0.5, plot.Bottom));
        context.DrawRectangle(interact ? LabelBrush : TextBrush, null, new Rect(handleX - 1, plot.Bottom + 3, 3, 16), 1.5, 1.5);
    }

    /// <summary>
    /// Whether the pointer is on the handle below the plot, on the time axis.
    /// </summary>
    private bool IsOnMarginHandle(Point position)
    {
        // Only the strip below the plot counts, so the handle does not take clicks on the bars
        // above it.
        if (!_handleX.HasValue || position.Y < _plot.Bottom || position.Y > Bounds.Height) return false;
        return Math.Abs(position.X - _handleX.Value) <= 5;
    }

    /// <summary>
    /// Updates the hover state, the tips and the cursor for the pointer position.
    /// </summary>
    private void UpdateHandleHover(Point? position)
    {
        // A drag, a placed alert, an armed tool or the ruler win over the handle.
        _handleHovered = position is { } hover && !_dragStart.HasValue && !_rulerPressAt.HasValue
            && _draggedAlert is null && _draggedOrder is null && !IsPlacingAlert && _edit is null && !IsDrawingToolArmed
            && IsOnMarginHandle(hover);
        bool active = _dragStart.HasValue || _marginDragStartX.HasValue || _draggedAlert is not null || _draggedOrder is not null || IsPlacingAlert
                                          || _edit is not null || IsDrawingToolArmed || _rulerPressAt.HasValue;
        UpdateLegendHover(active ? null : position);
        _economicEventTip = active ? null : HitEconomicEventTip(position);
        _fillTip = active ? null : HitFillTip(position);

        // While the ruler is pressed, or armed over the price chart and not on a legend row, the
        // cross cursor wins and order tips are hidden.
        bool measuring = _rulerPressAt.HasValue || (IsRulerArmed && position is { } rulerAt && IsOnPriceChart(rulerAt) && (active || !HitLegend(rulerAt).HasValue));
        if (measuring)
        {
            SetOrderTip(null);
            Cursor = CrossCursor;
            return;
        }

        // The cursor of a drawn order, alert, drawing, the handle or a legend row under the pointer.
        Cursor? hoverCursor = GetOrderCursor(position) ?? GetAlertCursor(position) ?? GetDrawingCursor(position)
            ?? (_handleHovered || _marginDragStartX.HasValue ? ResizeCursor
                : !active && position is { } legendAt && HitLegend(legendAt).HasValue ? HandCursor
                : null);
        Cursor = hoverCursor;
    }

    /// <summary>
    /// Draws the trade legs from entry to exit and a triangle marker for each fill.
    /// </summary>
    private void DrawTrades(DrawingContext context, IReadOnlyList<BarDto> bars, Rect priceRect, Func<int, double> x, Func<double, double> y)
    {
        // Bar indices of fills and legs are matched only when marked dirty, not on every frame.
        if (_tradesDirty)
        {
            _tradesDirty = false;
            ChartTimeframe timeframe = Timeframe;
            // Fills without a time or with no direction, and those matching no bar, are dropped.
            _fillBars = (Fills ?? Array.Empty<ExecutionDto>())
                .Where(f => f.Time.HasValue && TradeMatchingHelpers.GetDirection(f) != 0)
                .Select(f => (Index: ChartTradeHelpers.FindBarIndex(bars, f.Time!.Value, timeframe, TradeDayZone), Fill: f))
                .Where(f => f.Index >= 0)
                .ToArray();
            _legBars = (TradeLegs ?? Array.Empty<TradeLegDto>())
                .Select(l => (Entry: ChartTradeHelpers.FindBarIndex(bars, l.EntryTime, timeframe, TradeDayZone),
                              Exit: ChartTradeHelpers.FindBarIndex(bars, l.ExitTime, timeframe, TradeDayZone), Leg: l))
                .Where(l => l.Entry >= 0 && l.Exit >= 0)
                .ToArray();
        }
        if (_fillBars.Length == 0 && _legBars.Length == 0) return;

        using (context.PushClip(priceRect))
        {
            foreach ((int entryIndex, int exitIndex, TradeLegDto leg) in _legBars)
            {
                context.DrawLine(leg.NetPnl >= 0 ? WinLegPen : LossLegPen,
                    new Point(x(entryIndex), y(leg.EntryPrice)), new Point(x(exitIndex), y(leg.ExitPrice)));
            }

            // The marker width follows the bar spacing, kept between 7 and the price-based default
            // spacing.
            double period = Math.Clamp(_barSpacing * 0.9, 7, PriceBasedDefaultBarSpacing);
            double offset = period * 0.85;
            foreach ((int barIndex, ExecutionDto fill) in _fillBars)
            {
                double centerX = x(barIndex);
                // Markers more than one width outside the pane are skipped; those partly inside
                // are still drawn and clipped.
                if (centerX < priceRect.Left - period || centerX > priceRect.Right + period) continue;
                double tipY = y(fill.Price);
                bool buy = TradeMatchingHelpers.GetDirection(fill) > 0;
                double baseY = buy ? tipY + offset : tipY - offset;
                if (Math.Max(tipY, baseY) < priceRect.Top || Math.Min(tipY, baseY) > priceRect.Bottom) continue;

                // Markers are kept for the hit test of the fill tips.
                _fillMarkers.Add(new ChartFillMarkerDto { X = centerX, TipY = tipY, BaseY = baseY, HalfWidth = period / 2, Fill = fill });
                StreamGeometry geometry = new();
                using (StreamGeometryContext markerContext = geometry.Open())
                {
                    markerContext.BeginFigure(new Point(centerX, tipY), true);
                    markerContext.LineTo(new Point(centerX - period / 2, baseY), true);
                    markerContext.LineTo(new Point(centerX + period / 2, baseY), true);
                    markerContext.EndFigure(true);
                }
                context.DrawGeometry(buy ? UpBrush : DownBrush, MarkerOutlinePen, geometry);
            }
        }
    }

    /// <summary>
    /// The tip of the fill markers under the pointer, over the price pane.
    /// </summary>
    private string? HitFillTip(Point? position)
    {
        if (position is not { } at || _fillMarkers.Count == 0 || _pricePane is not { } pane || !pane.Rect.Contains(at)) return null;
        IReadOnlyList<ExecutionDto> fills = ChartFillTipHelpers.HitFillMarkers(_fillMarkers, at.X, at.Y, 2);
        return ChartFillTipHelpers.FormatTip(fills, TimeZone ?? TimeZoneInfo.Local, _priceDecimals, CYRINO.App.Helpers.Sensitive.Apply, CultureInfo.CurrentCulture);
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        Point position = e.GetPosition(this);
        _pointer = position;
        if (_rulerPressAt is not null)
        {
            DragRuler(position);
        }
        else if (_stroke is not null || _edit is not null)
        {
            OnDrawingPointerMoved(position);
        }
        else if (_draggedOrder is not null)
        {
            DragOrder(position);
        }
        else if (_draggedAlert is not null)
        {
            DragAlert(position);
        }
        else if (_marginDragStartX is { } gripX)
        {
            // The bars take the empty space the handle has moved away from the right edge.
            RightMargin = ChartViewportHelpers.DragRightMargin(_marginDragStartValue, position.X - gripX, _plot.Width, _barSpacing);
        }
        else if (_dragStart is { } start)
        {
            // The drag offset counts whole bars moved since the press, clamped with the margin as
            // it is now.
            int offset = ChartViewportHelpers.ClampOffset(_dragStartOffset + (int)Math.Round((position.X - start.X) / _barSpacing), Bars?.Count ?? 0,
                ChartViewportHelpers.ClampRightMargin(RightMargin, _plot.Width, _barSpacing), _plot.Width, _barSpacing);
            if (offset != _offset)
            {
                _offset = offset;
                // Unfit is called only when the offset actually changes, so a small jitter keeps
                // the fit.
                Unfit();
            }
        }

        UpdateHandleHover(position);
        InvalidateVisual();
    }
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        Point position = e.GetPosition(this);
        // The finished ruler goes when another click lands.
        ClearRuler();

        // An armed alert placement comes first.
        if (OnAlertPlacementPressed(e, position))
        {
            UpdateHandleHover(position);
            return;
        }

        // An indicator's legend row: a single left click raises the row's action.
        if (HitLegend(position) is { } legendRow)
        {
            e.Handled = true;
            // The press is handled even when it is not a single left click, so a legend row never
            // starts a pan or a menu.
            if (e.ClickCount == 1 && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                RaiseIndicatorAction(legendRow.InstanceId, legendRow.Action);
            }
            return;
        }

        // Focus is taken only after the alert placement and legend checks have passed on the
        // press.
        Focus();

        // The right button: the menu at the pointer.
        if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
        {
            MenuPoint = position;
            CancelDrawing();
            return;
        }

        // The armed drawing tool, before the ruler and orders, so a drawing under the pointer cannot be grabbed.
        if (OnDrawingToolPressed(e, position))
        {
            UpdateHandleHover(position);
            return;
        }

        // An armed ruler, after the drawing tools but before the orders and the drawings, so a drawn line and an order cannot be grabbed.
        if (OnRulerPressed(e, position))
        {
            UpdateHandleHover(position);
            return;
        }

        // An order before the drawn alerts and drawings, so two stacked on each other do not fight over the grab.
        if (OnOrderPressed(e, position))
        {
            e.Handled = true;
            UpdateHandleHover(position);
            return;
        }

        // An alert before the drawings.
        if (OnAlertPressed(e, position))
        {
            e.Handled = true;
            UpdateHandleHover(position);
            return;
        }

        // A drawing.
        if (OnDrawingPressed(e, position))
        {
            e.Handled = true;
            UpdateHandleHover(position);
            return;
        }

        // The handle, at the edge of the time axis.
        if (IsOnMarginHandle(position))
        {
            // A double click puts the margin back to zero; a single click starts the drag.
            if (e.ClickCount == 2)
            {
                // Back to the right edge.
                RightMargin = 0;
            }
            else
            {
                // Leave the fit and start dragging the margin.
                Unfit();
                _marginDragStartX = position.X;
                // The drag starts from the clamped margin, so a stored value too wide for the plot
                // does not jump on the first move.
                _marginDragStartValue = ChartViewportHelpers.ClampRightMargin(RightMargin, _plot.Width, _barSpacing);
                e.Pointer.Capture(this);
            }
            UpdateHandleHover(position);
            InvalidateVisual();
            return;
        }

        // A double click on the empty chart resets the view instead of starting a pan.
        if (e.ClickCount == 2)
        {
            // Back to the default view.
            ResetView();
            return;
        }

        _dragStart = position;
        _dragStartOffset = _offset;
        e.Pointer.Capture(this);
    }
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        // Every tool gets the release; each acts only on its own state.
        OnDrawingReleased(e.GetPosition(this));
        OnRulerReleased();
        OnOrderReleased();
        OnAlertReleased();
        _dragStart = null;
        _marginDragStartX = null;
        // Capture is released last, after the drag state is cleared.
        e.Pointer.Capture(null);
        UpdateHandleHover(e.GetPosition(this));
        InvalidateVisual();
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        // Losing capture drops every drag without the release handlers, so nothing is committed.
        _draggedAlert = null;
        _draggedOrder = null;
        _dragStart = null;
        _marginDragStartX = null;
        _edit = null;
        _stroke = null;
        _newPressAt = null;
        OnRulerReleased();
        UpdateHandleHover(_pointer);
    }
    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        _pointer = null;
        _economicEventTip = null;
        _fillTip = null;
        UpdateHandleHover(null);
        SetOrderTip(null);
        InvalidateVisual();
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        // A purely horizontal wheel leaves the zoom and the fit alone.
        if (e.Delta.Y == 0) return;
        Unfit();
        _barSpacing = ChartViewportHelpers.GetWheelBarSpacing(_barSpacing, e.Delta.Y, GetMaxBarSpacing());
        e.Handled = true;
        InvalidateVisual();
    }
    /// <summary>
    /// Converts a time to the zone it is shown in.
    /// </summary>
    private DateTimeOffset ToShown(DateTimeOffset time) => IsIntraday ? DisplayTimeHelpers.ToZone(time, TimeZone ?? TimeZoneInfo.Local) : time;

    /// <summary>
    /// The time axis label, the date only where it changes.
    /// </summary>
    private string FormatTime(DateTimeOffset time, DateTimeOffset? previous = null)
    {
        // On daily and longer bars the year shows only where it changes.
        if (!IsIntraday) return previous is not { } before || before.Year == time.Year ? time.ToString("dd MMM yy") : time.ToString("yyyy");
        string clock = ChartTimeframeHelpers.IsSubMinute(Timeframe) ? "HH:mm:ss" : "HH:mm";
        // The date shows only where it changes from the previous label.
        return previous is { } back && back.Date == time.Date ? time.ToString(clock) : time.ToString("dd MMM " + clock);
    }

    private static FormattedText Text(string text, double fontSize, IBrush brush) =>
        new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface.Default, fontSize, brush);

    /// <summary>
    /// A step of 1/2/5 times a power of ten.
    /// </summary>
    private static double NiceStep(double raw)
    {
        // Zero, negative and NaN input would break the logarithm, so they fall back to a step of
        // 1.
        if (raw <= 0 || double.IsNaN(raw)) return 1;
        // For raw 0.037 the magnitude is 0.01 and the exponent 3.7, so the step becomes 5 × 0.01 =
        // 0.05.
        double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        double exponent = raw / magnitude;
        return (exponent <= 1 ? 1 : exponent <= 2 ? 2 : exponent <= 5 ? 5 : 10) * magnitude;
    }

    public static double[]? GetDashes(ChartDrawingLineStyle style) => style switch
    {
        ChartDrawingLineStyle.Dash => [4, 3],
        ChartDrawingLineStyle.Dot => [1, 2],
        _ => null
    };
}
