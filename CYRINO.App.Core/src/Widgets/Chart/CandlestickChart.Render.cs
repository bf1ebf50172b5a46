/*
 * Render paints the whole chart in one pass. It first clears the per-frame hit-test lists. If
 * there are no bars, the current period has no bars yet, or the control is smaller than 52 by 80,
 * it shows a centred note and resets its cached layout. Otherwise it lays out the price, volume
 * and indicator panes, settling the price-axis width over at most two re-layouts. It then draws
 * layers back to front: session shading, grid and axes, time labels, footprint profile, bars,
 * indicators, trades, drawings and price lines, crosshair, OHLCV header and legends. The plot,
 * panes, price pane, decimals and right edge are kept in fields that outlive the frame.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    public override void Render(DrawingContext context)
    {
        // The using declaration disposes the measurement scope when Render returns, on both the
        // early-exit path and the full path.
        using var rendering = UiTelemetry.Measure("ui.render.chart");
        var bounds = Bounds.Size;
        context.DrawRectangle(Background, null, new Rect(bounds));

        // These are cleared before the early return, so entries from the last drawn frame don't
        // survive into a frame that draws nothing.
        _legendRows.Clear();
        _legendButtons.Clear();
        _fillMarkers.Clear();
        
        var bars = Bars;
        var noData = bars is null || bars.Count == 0;
        // A period is empty when its first index equals the bar count, which means it starts after
        // the newest bar; for example, 500 bars and a first index of 500. A null first index
        // compares unequal, so it is not treated as empty.
        var emptyPeriod = !noData && GetPeriodFirstIndex(bars!) == bars!.Count;
        
        if (noData || emptyPeriod || bounds.Width < 52 || bounds.Height < 80) {
            // Only an empty period gets its own message; a control that is too small shows "No
            // data" even when bars exist.
            var note = Text(emptyPeriod ? "No bars in this period yet" : "No data", FootprintTextRowHeight, TextBrush);
            context.DrawText(note, new Point((bounds.Width - note.Width) / 2, (bounds.Height - note.Height) / 2));
            // Drops cached panes, handles and line hit areas, so nothing from the previous chart
            // stays active while only the note is shown.
            _handleX = null;
            _panes = [];
            _pricePane = null;
            _alertLines.Clear();
            _alertCloseButtons.Clear();
            _orderLines.Clear();
            _drawn.Clear();
            return;
        }
        
        var indicators = Indicators ?? [];
        // Chart indicators overlay the price pane, Volume indicators share the volume pane, and
        // Separate indicators get panes of their own from the layout.
        var onPrice = indicators.Where(x => x.Pane == IndicatorPane.Chart).ToList();
        var belowPrice = indicators.Where(x => x.Pane == IndicatorPane.Volume).ToList();
        var belowVolume = indicators.Where(x => x.Pane == IndicatorPane.Separate).ToList();

        // The first layout uses the axis width kept from the previous frame.
        var layout = LayOut(bars!, bounds, _priceAxisWidth, onPrice, belowPrice, belowVolume);
        // The first pass accepts any new width, but the second pass only lets the axis grow, so
        // the width can't bounce back and forth. For example, with a width of 60 and a measurement
        // of 72, the axis becomes 72 and is laid out again; a second measurement of 70 then keeps
        // 72. The width is capped at the control width minus 20.
        for (var pass = 0; pass < 2; pass++)
        {
            var measured = MeasurePriceAxis(layout);
            if (measured == _priceAxisWidth || (pass > 0 && measured < _priceAxisWidth))
            {
                break;
            }
            
            _priceAxisWidth = Math.Min(measured, bounds.Width - 20);
            layout = LayOut(bars!, bounds, _priceAxisWidth, onPrice, belowPrice, belowVolume);
        }

        var (plot, priceRect, volumeRect, price, volume, panes, rightEdge, firstVisible, lastVisible, min, max, step, decimals) = layout;
        _plot = plot;
        _panes = [..panes.Select(x => x.Area)];
        // These local functions capture this frame's right edge, plot and price scale, so the
        // helpers below share one bar-to-pixel mapping.
        double X(int index) => ChartViewportHelpers.GetBarX(index, rightEdge, plot.Right, _barSpacing);
        double Y(double value) => price.Y(value);
        
        // Older bars are requested once per oldest bar time, so repeated renders don't fire again
        // until bars[0] changes. The event is posted to the UI dispatcher, so handlers run after
        // this render instead of inside it.
        if (ChartViewportHelpers.NeedsOlderBars(firstVisible, lastVisible) && _olderAskedFor != bars![0].Time) {
            _olderAskedFor = bars![0].Time;
            Dispatcher.UIThread.Post(() => OlderBarsNeeded?.Invoke());
        }

        NotifyVisibleBars(bars!, firstVisible, lastVisible);
        
        // Falls back to index 0 when the period start is unknown.
        var viewport = new Viewport(firstVisible, lastVisible, _barSpacing, X, GetPeriodFirstIndex(bars!) ?? 0);

        // The flags are indexed from firstVisible. Each run of consecutive extended-hours bars is
        // merged into one rectangle that reaches half a bar spacing past its outer bars and is
        // clipped to the plot. For example, with spacing 8 and bar centres at 100 and 140, the
        // rectangle spans 96 to 144.
        var inExtendedHours = GetExtendedBars(bars!, firstVisible, lastVisible);
        for (var i = firstVisible; i < lastVisible; i++)
        {
            if (!inExtendedHours[i - firstVisible])
            {
                continue;
            }

            var first = i;
            while (i + 1 < lastVisible && inExtendedHours[i + 1 - firstVisible])
            {
                i++;
            }

            var left = Math.Max(plot.X, X(first) - _barSpacing / 2d);
            var right = Math.Min(plot.Right, X(i) + _barSpacing / 2d);
            if (right <= left)
            {
                continue;
            }

            context.DrawRectangle(ExtendedHoursBrush, null,
                new Rect(left, plot.Y, right - left, plot.Height));
        }

        // The first grid line is the first multiple of step at or above min; for example, min
        // 101.3 with step 0.5 gives 101.5.
        var firstLabel = Math.Ceiling(min / step) * step;
        for (var value = firstLabel; value <= max; value += step)
        {
            // Rounding and then adding 0.5 puts a 1-pixel line on a pixel centre, so it draws
            // sharp instead of blurred.
            var y = Math.Round(Y(value)) + 0.5;
            context.DrawLine(GridPen, new Point(plot.X, y), new Point(plot.Right, y));
            var label = Text(value.ToString("N" + decimals,CultureInfo.CurrentCulture), 11, TextBrush);
            context.DrawText(label, new Point(AxisLabelX(plot), y - (label.Height / 2)));
        }
        
        var axisX = Math.Round(plot.Right) + 0.5;
        var axisY = Math.Round(plot.Bottom) + 0.5;
        context.DrawLine(AxisBorderPen, new Point(axisX, 0), new Point(axisX, bounds.Height));
        context.DrawLine(AxisBorderPen, new Point(0, axisY), new Point(bounds.Width, axisY));
        
        // Labels every timeStep-th bar, so the label spacing stays near the default footprint
        // spacing; a ratio of 2.4 rounds up to every 3rd bar.
        var timeStep = Math.Max(1, (int)Math.Ceiling(FootprintDefaultBarSpacing / _barSpacing));
        // Extends labels into the empty right margin. For example, with rightEdge 510.7 and 500
        // visible bars, labels continue up to slot 510, and slot times past the last bar come from
        // GetSlotTime.
        var rightmost = Math.Max(lastVisible, (int)Math.Floor(rightEdge - 0.5) + 1);
        DateTimeOffset? lastPrintedTime = null;
        
        for (var i = firstVisible; i < rightmost; i++)
        {
            // Counting from the newest bar keeps the newest bar labelled and holds the labels in
            // place while scrolling.
            if ((bars!.Count - 1 - i) % timeStep != 0)
            {
                continue;
            }

            var time = ToShown(ChartPeriodHelpers.GetSlotTime(bars,i, SlotTimes , BarLength));
            var x = Math.Round(X(i)) + 0.5;
            context.DrawLine(GridPen, new Point(x, plot.Y), new Point(x, plot.Bottom));
            var format = FormatTime(time, lastPrintedTime);
            var label = Text(format, 11, TextBrush );
            context.DrawText(label, new Point(x - label.Width / 2, plot.Bottom + 4));
            lastPrintedTime = time;
        }

        DrawEconomicEventLines(context, plot, bars!, rightEdge);
        
        // The volume profile is drawn before the bars, so the candles sit on top of it.
        var footprint = GetFootprintFrame(bars!, firstVisible, lastVisible, price, priceRect);
        if (footprint is not null) {
            DrawVolumeProfile(context, footprint, price, priceRect);
        }

        // A body is 70% of the bar spacing and never narrower than 1 pixel.
        var bodyWidth = Math.Max(1, _barSpacing * 0.7);

        if (DrawsCandles) {
            for (var i = firstVisible; i < lastVisible; i++)
            {
                var bar = bars![i];
                var rising = bar.Close >= bar.Open;
                var center = X(i);
                
                // When DrawFootprintBar returns true, the bar was drawn as a footprint and the
                // candle is skipped.
                if (footprint is not null && DrawFootprintBar(context, footprint, bar, center, price, priceRect))
                {
                    continue;
                }

                var axis = Math.Round(center) + 0.5;
                var border = rising ? UpPen : DownPen;

                var bodyTop = Y(Math.Max(bar.Open, bar.Close));
                var bodyBottom = Y(Math.Min(bar.Open, bar.Close));

                // Extended-hours bars that are at least 3 pixels wide are drawn as hollow bodies
                // with pixel-snapped edges. The right edge stays at least 2 pixels from the left,
                // and the bottom at least 1 pixel below the top, so flat bars still show an
                // outline. The wicks stop at the snapped edges.
                if (inExtendedHours[i - firstVisible] && bodyWidth >= 3)
                {
                    var left = Math.Round(center - bodyWidth / 2) + 0.5;
                    var right = Math.Max(left + 2, Math.Round(center + bodyWidth / 2) - 0.5);
                    var bodyTopEdge = Math.Round(bodyTop) + 0.5;
                    var bodyBottomEdge = Math.Max(bodyTopEdge + 1, Math.Round(bodyBottom) + 0.5);
                    DrawWick(context, border, axis, Y(bar.High), bodyTopEdge, priceRect);
                    DrawWick(context, border, axis, Y(bar.Low), bodyBottomEdge, priceRect);
                    
                    context.DrawRectangle(null, border, new Rect(left, bodyTopEdge, right - left, bodyBottomEdge - bodyTopEdge));
                    continue;
                }

                DrawWick(context, border, axis, Y(bar.High), bodyTop, priceRect);
                DrawWick(context, border, axis, Y(bar.Low), bodyBottom, priceRect);
                // The height is at least 1 pixel, so a bar with equal open and close still shows.
                context.DrawRectangle(rising ? UpBrush : DownBrush, null, new Rect(center - bodyWidth / 2, bodyTop, bodyWidth, Math.Max(1, bodyBottom - bodyTop)));
            }
        }
        else
        {
            // Clipping keeps styled bars from spilling outside the price pane.
            using (context.PushClip(priceRect))
            {
                DrawStyledBars(context, bars!, viewport, Y, priceRect);
            }
        }

        DrawIndicatorPlots(context, belowPrice, volume, viewport, bars!, onPrice: false);
        DrawIndicatorPlots(context, onPrice, price, viewport, bars!, onPrice: true);
        foreach (var (pane, indicator) in panes)
        {
            DrawIndicatorPane(context, pane, indicator, viewport, bars!);
        }

        DrawTrades(context, bars!, priceRect, X, Y);
        DrawMarginHandle(context, plot, bars!.Count, rightEdge);
        // Stored before the drawings and the overlays that follow are drawn.
        _pricePane = price;
        _priceDecimals = decimals;
        _rightEdge = rightEdge;
        DrawDrawings(context, plot, decimals);
        
        DrawPreviousClose(context, plot, priceRect, Y, decimals);
        
        if (BreakEvenPrice is { } breakEven)
        {
            var breakEvenY = Math.Round(Y(breakEven)) + 0.5;
            if (breakEvenY >= priceRect.Top && breakEvenY <= priceRect.Bottom)
            {
                context.DrawLine(BreakEvenPen, new Point(plot.X, breakEvenY), new Point(plot.Right, breakEvenY));
                var breakEvenLabel = Text("Break-even", 11, BreakEvenBrush);
                context.DrawText(breakEvenLabel, new Point(plot.X + 6, breakEvenY - breakEvenLabel.Height - 1));
                var breakEvenPriceText = Text(breakEven.ToString("N" + decimals, CultureInfo.CurrentCulture), 11, Background);
                context.DrawRectangle(BreakEvenBrush, null, new Rect(plot.Right, breakEvenY - breakEvenPriceText.Height / 2 - 2, _priceAxisWidth,
                        breakEvenPriceText.Height + 4), 0, 0);
                context.DrawText(breakEvenPriceText,
                    new Point(AxisLabelX(plot), breakEvenY - breakEvenPriceText.Height / 2));
            }
        }
        
        DrawAlerts(context, price, decimals);
        DrawOrderLines(context, price, decimals);

        // Falls back to the newest bar's close when no live price is set.
        var last = LastPrice ?? bars![^1].Close;
        var lastY = Math.Round(Y(last)) + 0.5;
        
        if (lastY >= priceRect.Top && lastY <= priceRect.Bottom)
        {
            context.DrawLine(LastPricePen, new Point(plot.X, lastY), new Point(plot.Right, lastY));
            var priceText = Text(last.ToString("N" + decimals,CultureInfo.CurrentCulture), 11, LabelBrush);
            context.DrawRectangle(LastPriceBrush, null, new Rect(plot.Right, lastY - priceText.Height / 2 - 2,
                _priceAxisWidth, priceText.Height + 4), 0);
            
            context.DrawText(priceText, new Point(AxisLabelX(plot), lastY - (priceText.Height / 2)));
        }

        DrawMarker(context, plot, bars!, rightEdge);

        DrawEconomicEventTags(context, plot, bars!, rightEdge);

        DrawRuler(context, priceRect, decimals);

        // Without a pointer over the plot, the readout and legends show the newest visible bar.
        var hovered = lastVisible - 1;
        
        if (_pointer is { } pointer && plot.Contains(pointer) && IsCrosshairMode) {
            // The pointer's bar index is clamped to the visible range, so the margin area maps to
            // the nearest bar.
            hovered = Math.Clamp(ChartViewportHelpers.GetBarIndexAt(pointer.X,rightEdge, plot.Right, _barSpacing), firstVisible, lastVisible - 1);
            DrawCrosshairMode(context, pointer, plot, priceRect, price, panes, decimals, bars!, rightEdge);
        } else if (_pointer is { } point && plot.Contains(point))
        {
            context.DrawLine(CrosshairPen, new Point(point.X, plot.Y), new Point(point.X, plot.Bottom));
            context.DrawLine(CrosshairPen, new Point(plot.X, point.Y), new Point(plot.Right, point.Y));
            hovered = Math.Clamp(ChartViewportHelpers.GetBarIndexAt(point.X, rightEdge, plot.Right ,_barSpacing), firstVisible, lastVisible - 1);

            // over the indicator panes the y axis is that indicator's own scale
            if (point.Y <= priceRect.Bottom)
            {
                DrawAxisLabel(context, plot.Right, point.Y, price.Value(point.Y), decimals, null);
            }
            else
            {
                // Only the first pane containing the pointer gets an axis label.
                foreach (var (pane, indicator) in panes) {
                    if (pane.Contains(point.Y)) {
                        DrawAxisLabel(context, plot.Right, point.Y, pane.Value(point.Y), GetDecimals(indicator, pane), null);
                        break;
                    }
                }
            }
        }
        
        DrawAlertPreview(context, LastPrice ?? bars![^1].Close);
        
        var barAtPointer = bars![hovered];
        // The header shows the hovered bar's time, OHLC values at the price precision, and grouped
        // volume. It is coloured by whether the bar closed at or above its open.
        var info = Text($"{FormatTime(ToShown(barAtPointer.Time), null)}   O {barAtPointer.Open.ToString("N" + decimals)}   H {barAtPointer.High.ToString("N" + decimals)}   L {barAtPointer.Low.ToString("N" + decimals)}   C {barAtPointer.Close.ToString("N" + decimals)}   V {barAtPointer.Volume:#,0}{GetFootprintReadout(barAtPointer)}", 12, barAtPointer.Close >= barAtPointer.Open ? UpBrush : DownBrush );
        context.DrawText(info, new Point(6, 4));
        var legendInset = Math.Max(0, LegendInset);
        var belowBottom = 4 + info.Height + legendInset;
        // With a positive inset, the legend moves below the header and inset, but never above
        // priceRect.Top + 4.
        var firstRowTop = legendInset > 0 ? Math.Max(priceRect.Top + 4, belowBottom + 2) : priceRect.Top + 4;

        // Lists at most four fills for the hovered bar and summarises the rest; for example, six
        // fills show four and then "+2 more". The legend is pushed below that line.
        var fills = _fillBars.Where(x => x.I == hovered).Select(x => x.Exe).ToList();
        if (fills.Count > 0)
        {
            var detail = string.Join("   ", fills.Take(4).Select(FillText));
            if (fills.Count > 4)
            {
                detail += $"   +{fills.Count - 4} more";
            }

            var fillInfo = Text(detail, 11, LabelBrush);
            context.DrawText(fillInfo, new Point(6, belowBottom));
            firstRowTop = Math.Max(firstRowTop, belowBottom + fillInfo.Height + 2);
        }

        // Price overlays default to the price precision, volume-pane indicators to 0 decimals, and
        // separate panes to GetDecimals.
        DrawLegend(context, onPrice, new Point(6, firstRowTop), plot.Width, hovered, i => i.Decimals ?? decimals);
        DrawLegend(context, belowPrice, new Point(6, volumeRect.Top + 2), plot.Width, hovered, x => x.Decimals ?? 0);

        foreach (var (pane, indicator) in panes)
        {
            DrawLegend(context, [indicator], new Point(6, pane.Rect.Top + 2), plot.Width, hovered, x => GetDecimals(x, pane));
        }
    }

    /// <summary>
    /// A positive direction reads as Buy, and zero or negative as Sell. The price uses the decimals
    /// stored during the last full render.
    /// </summary>
    private string FillText(ExecutionDto fill) =>
        $"{(TradeMatchingHelpers.GetDirection(fill) > 0 ? "Buy" : "Sell")} {Sensitive.Apply(FormatHelpers.Quantity(fill.Shares))} @ {fill.Price.ToString("N" + _priceDecimals, CultureInfo.CurrentCulture)}";
}
