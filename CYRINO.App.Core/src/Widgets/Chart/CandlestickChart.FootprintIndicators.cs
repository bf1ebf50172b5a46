/*
 * Draws the chart's trade-footprint view and its indicator panes and plots. Each frame,
 * GetFootprintFrame turns the bar spacing and price scale into a column width and ticks-per-row,
 * and collects grouped rows only for visible bars whose footprint data exists. DrawFootprintBar,
 * DrawFootprintCells and DrawVolumeProfile then read that frame. NotifyVisibleBars posts the
 * visible time range to the UI thread only when it differs from the last one posted, using
 * _visibleRaised as that shared memory. Indicator results are drawn by plot kind into their pane's
 * clip, and DrawLine is reused by bands.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    /// <summary>
    /// Drives both IsFootprint and IsProfileCandles, and a change to it is the only change
    /// OnFootprintPropertyChanged acts on.
    /// </summary>
    public ChartBarStyle BarStyle
    {
        get => GetValue(BarStyleProperty);
        set => SetValue(BarStyleProperty, value);
    }

    /// <summary>
    /// When null, GetFootprintFrame returns no frame and GetFootprintReadout returns an empty
    /// string.
    /// </summary>
    public ChartFootprint? Footprint
    {
        get => GetValue(FootprintProperty);
        set => SetValue(FootprintProperty, value);
    }

    public int FootprintVersion
    {
        get => GetValue(FootprintVersionProperty);
        set => SetValue(FootprintVersionProperty, value);
    }

    /// <summary>
    /// Passed unchanged to FootprintHelpers.GetRows, both for per-bar cells and for the combined
    /// volume profile.
    /// </summary>
    public double FootprintImbalanceRatio
    {
        get => GetValue(FootprintImbalanceRatioProperty);
        set => SetValue(FootprintImbalanceRatioProperty, value);
    }

    private bool IsFootprint => FootprintHelpers.UsesTrades(BarStyle);

    private bool IsProfileCandles => BarStyle == ChartBarStyle.VolumeProfile;

    /// <summary>
    /// Here start is inclusive and end exclusive, since the last visible time is read from bars[end
    /// - 1].
    /// </summary>
    private void NotifyVisibleBars(IReadOnlyList<BarDto> bars, int start, int end)
    {
        // Clearing the cache means the next footprint pass raises its range again, even if that
        // range equals the last one raised.
        if (!IsFootprint || start >= end)
        {
            _visibleRaised = null;
            return;
        }

        (DateTimeOffset Range, DateTimeOffset Item2) visible = (bars[start].Time, bars[end - 1].Time);
        if (_visibleRaised is { } raised && raised == visible)
            return;

        _visibleRaised = visible;
        // The lambda captures the local tuple, so the posted values cannot shift if _visibleRaised
        // changes before the handler runs.
        Dispatcher.UIThread.Post(() => VisibleBarsChanged?.Invoke(visible.Range, visible.Item2));
    }

    /// <summary>
    /// Footprint mode allows a fixed spacing cap of 320, so that cell columns can grow wide enough
    /// for volume text.
    /// </summary>
    private double GetMaxBarSpacing() => IsFootprint ? 320 : MaxBarSpacing;

    private double GetDefaultBarSpacing()
    {
        // Tested before IsFootprint, so profile candles get their own default whatever
        // FootprintHelpers.UsesTrades says about that style.
        if (IsProfileCandles)
            return ProfileDefaultBarSpacing;

        if (IsFootprint)
            return FootprintDefaultBarSpacing;

        return IsPriceBased
            ? PriceBasedDefaultBarSpacing
            : 8;
    }

    private void OnFootprintPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        if (change.Property != BarStyleProperty)
            return;

        // On entering footprint mode, _barSpacing is assigned after Unfit, so the spacing the view
        // keeps is the footprint default. Leaving the mode resets the whole view instead.
        if (IsFootprint)
        {
            Unfit();
            _barSpacing = GetDefaultBarSpacing();
        }
        else
        {
            ResetView();
        }
    }

    /// <summary>
    /// Returns null outside footprint mode, without data, or when the price area has no height;
    /// otherwise returns a frame whose Rows may still be empty.
    /// </summary>
    private FootprintFrame? GetFootprintFrame(IReadOnlyList<BarDto> bars, int start, int end, ChartPane price, Rect priceRect)
    {
        ChartFootprint? footprint = Footprint;
        if (!IsFootprint || footprint is null || priceRect.Height <= 0)
            return null;

        // Columns take 92% of the bar spacing, leaving a gap between bars: a spacing of 100 gives
        // a pitch of 92.
        double columnPitch = _barSpacing * 0.92;
        // Wide frames are those whose pitch reaches the normal spacing cap; they never apply to
        // profile candles.
        bool wide = !IsProfileCandles && columnPitch >= MaxBarSpacing;
        // Measures the screen distance spanned by one tick size, which is what the row grouping
        // below is based on.
        double pricePerPixel = Math.Abs(price.Y(0) - price.Y(footprint.TickSize));
        // The second argument is the target row height: 2 for profile candles,
        // FootprintTextRowHeight for wide frames, and 3 otherwise.
        int ticksPerRow = FootprintHelpers.GetTicksPerRow(pricePerPixel, IsProfileCandles ? 2 : wide ? FootprintTextRowHeight : 3);

        Dictionary<DateTimeOffset, IReadOnlyList<FootprintRowDto>> rows = [];
        // When columns are narrower than 8 (profile) or 14 (other styles), no rows are built, so
        // bars fall back to their state-only drawing and the volume profile draws nothing.
        if (columnPitch >= GetMinColumnWidth())
        {
            for (int i = start; i < end; i++)
            {
                // Bars without footprint data get no entry; the bar's Low and High are passed so
                // GetRows can bound that bar's rows.
                if (footprint.Get(bars[i].Time) is { } bar)
                    rows[bars[i].Time] = FootprintHelpers.GetRows(bar, ticksPerRow, FootprintImbalanceRatio, bars[i].Low, bars[i].High);
            }
        }

        return new FootprintFrame(footprint, ticksPerRow, wide, columnPitch, rows);
    }

    private double GetMinColumnWidth() => IsProfileCandles ? 8 : 14;

    /// <summary>
    /// Returns true only when a thin candle was drawn (the Ready/Live-with-rows and Loading
    /// branches); the Unavailable marker branch and every other case return false.
    /// </summary>
    private bool DrawFootprintBar(DrawingContext context, FootprintFrame frame, BarDto bar, double x, ChartPane price, Rect priceRect)
    {
        if (IsProfileCandles)
            return DrawProfileCandle(context, frame, bar, x, price, priceRect);

        FootprintBarState state = frame.Footprint.GetState(bar.Time);
        // Candle width is 6% of the column, clamped to 2..5: a 92 column gives 5.52, so the candle
        // is 5 wide.
        double candleWidth = Math.Clamp(frame.ColumnWidth * 0.06, 2, 5);
        // Ready and Live bars also need rows in the frame; narrow columns have none, so they fall
        // through to the checks below.
        if ((state is FootprintBarState.Ready or FootprintBarState.Live) && frame.Rows.TryGetValue(bar.Time, out IReadOnlyList<FootprintRowDto>? rows))
        {
            DrawFootprintCells(context, frame, rows, x, price, priceRect);
            DrawThinCandle(context, bar, x, price, candleWidth);
            if (state == FootprintBarState.Live)
            {
                double liveY = Math.Round(price.Y(bar.High)) - 4.5;
                double inset = frame.ColumnWidth / 2 - 1;
                context.DrawLine(PartialPen, new Point(x - inset, liveY), new Point(x + inset, liveY));
            }

            return true;
        }

        // A loading bar gets three dots of radius 1.2 at x-5, x and x+5, placed 6 above the high.
        if (state == FootprintBarState.Loading && frame.ColumnWidth >= 14)
        {
            DrawThinCandle(context, bar, x, price, candleWidth);
            double dotY = price.Y(bar.High) - 6;
            for (int i = -1; i <= 1; i++)
                context.DrawEllipse(LoadingBrush, null, new Point(x + i * 5, dotY), 1.2, 1.2);

            return true;
        }

        // An unavailable bar gets a hollow circle whose radius is 8% of the column, clamped to
        // 2..4, resting 4 above the high.
        if (state == FootprintBarState.Unavailable && frame.ColumnWidth >= 14)
        {
            double radius = Math.Clamp(frame.ColumnWidth * 0.08, 2, 4);
            context.DrawEllipse(null, UnavailablePen, new Point(x, price.Y(bar.High) - radius - 4), radius, radius);
        }

        return false;
    }

    /// <summary>
    /// Bid cells fill the left of the column and ask cells the right, each 1 pixel clear of the
    /// central candle.
    /// </summary>
    private void DrawFootprintCells(DrawingContext context, FootprintFrame frame, IReadOnlyList<FootprintRowDto> rows, double x, ChartPane price, Rect priceRect)
    {
        if (rows.Count == 0)
            return;

        double tickSize = frame.Footprint.TickSize;
        double candleWidth = Math.Clamp(frame.ColumnWidth * 0.06, 2, 5);
        double priceLeft = x - frame.ColumnWidth / 2;
        double priceRight = x + frame.ColumnWidth / 2;
        // Example: x=100, column 92, candle 5 gives priceLeft 54, bidCandleRight 96.5,
        // askCandleLeft 103.5, priceRight 146 and priceInset 42.5.
        double bidCandleRight = x - candleWidth / 2 - 1;
        double askCandleLeft = x + candleWidth / 2 + 1;
        double priceInset = bidCandleRight - priceLeft;
        // One maximum over both sides and all rows sets the shading scale, so bid and ask shades
        // are comparable within a bar.
        decimal max = rows.Max(r => Math.Max(r.BidVolume, r.AskVolume));
        List<(FormattedText Bid, FormattedText Ask)> texts = null!;

        // Text is all-or-nothing per bar: if any label plus 6 of padding exceeds priceInset, the
        // list is dropped and the bar shows no numbers.
        if (frame.ShowsText)
        {
            texts = new(rows.Count);
            foreach (FootprintRowDto row in rows)
            {
                FormattedText bid = Text(FootprintHelpers.FormatVolume(row.BidVolume), 10, LabelBrush);
                FormattedText ask = Text(FootprintHelpers.FormatVolume(row.AskVolume), 10, LabelBrush);
                if (Math.Max(bid.Width, ask.Width) + 6 > priceInset)
                {
                    texts = null!;
                    break;
                }
                texts.Add((bid, ask));
            }
        }

        using DrawingContext.PushedState clip = context.PushClip(priceRect);
        for (int i = 0; i < rows.Count; i++)
        {
            FootprintRowDto row = rows[i];
            // A row spans from half a tick below Price to half a tick above HighPrice, so grouped
            // rows cover every tick they merge.
            double top = price.Y(row.HighPrice + tickSize / 2);
            double bottom = price.Y(row.Price - tickSize / 2);
            // Rows wholly outside the price area are skipped; the clip handles rows that are only
            // partly outside.
            if (bottom < priceRect.Top || top > priceRect.Bottom)
                continue;

            // A 1-pixel gap separates rows only when a row is at least 6 tall, so short rows don't
            // vanish.
            int gap = bottom - top >= 6 ? 1 : 0;
            double height = Math.Max(1, bottom - top - gap);
            // Math.Max(0, …) keeps the width non-negative when the candle is wider than half the
            // column.
            context.DrawRectangle(GetCellBrush(row.BidVolume, max, row.IsBidImbalance, BidImbalanceBrushes), null, new Rect(priceLeft, top, Math.Max(0, bidCandleRight - priceLeft), height));
            context.DrawRectangle(GetCellBrush(row.AskVolume, max, row.IsAskImbalance, AskImbalanceBrushes), null, new Rect(askCandleLeft, top, Math.Max(0, priceRight - askCandleLeft), height));
            if (row.IsPoc)
            {
                // The POC outline is rounded and offset by half a pixel so its 1-pixel border
                // lands on whole pixels.
                context.DrawRectangle(null, PocPen, new Rect(
                    Math.Round(priceLeft) + 0.5,
                    Math.Round(top) + 0.5,
                    Math.Max(1, Math.Round(priceRight - priceLeft) - 1),
                    Math.Max(1, Math.Round(height) - 1)));
            }

            // The list was built in row order and kept only if complete, so texts[i] belongs to
            // rows[i].
            if (texts is not null)
            {
                (FormattedText bid, FormattedText ask) = texts[i];
                double centerY = top + height / 2;
                context.DrawText(bid, new Point(bidCandleRight - 3 - bid.Width, centerY - bid.Height / 2));
                context.DrawText(ask, new Point(askCandleLeft + 3, centerY - ask.Height / 2));
            }
        }
    }

    /// <summary>
    /// Bars with Close equal to Open count as up. Wicks run from the high to the body top and from
    /// the body bottom to the low. The body is at least 1 tall, so a doji still shows.
    /// </summary>
    private static void DrawThinCandle(DrawingContext context, BarDto bar, double x, ChartPane price, double width)
    {
        bool up = bar.Close >= bar.Open;
        double bodyX = Math.Round(x) + 0.5;
        double bodyTop = price.Y(Math.Max(bar.Open, bar.Close));
        double bodyBottom = price.Y(Math.Min(bar.Open, bar.Close));
        IPen pen = up ? FootprintUpPen : DownPen;
        DrawWick(context, pen, bodyX, price.Y(bar.High), bodyTop, price.Rect);
        DrawWick(context, pen, bodyX, price.Y(bar.Low), bodyBottom, price.Rect);
        context.DrawRectangle(up ? FootprintUpBrush : DownBrush, null, new Rect(x - width / 2, bodyTop, width, Math.Max(1, bodyBottom - bodyTop)));
    }

    /// <summary>
    /// Merges only the bars present in frame.Rows, so the profile covers visible bars with data and
    /// is empty when columns were too narrow.
    /// </summary>
    private void DrawVolumeProfile(DrawingContext context, FootprintFrame frame, ChartPane price, Rect priceRect)
    {
        if (frame.Rows.Count == 0)
            return;

        ChartFootprint footprint = frame.Footprint;
        // Null low and high are passed, so the merged rows are not bounded to any single bar's
        // range.
        IReadOnlyList<FootprintRowDto> rows = FootprintHelpers.GetRows(FootprintHelpers.Combine(frame.Rows.Keys.Select(footprint.Get).OfType<FootprintBarDto>(), footprint.TickSize), frame.TicksPerRow, FootprintImbalanceRatio, null, null);
        if (rows.Count == 0)
            return;

        // A zero maximum would divide by zero when scaling widths below, so nothing is drawn.
        decimal max = rows.Max(r => r.Volume);
        if (max <= 0)
            return;

        // Bars grow leftward from the right edge in proportion to volume: with a width of 200, a
        // row at half the maximum is 100 wide.
        double width = priceRect.Width * VolumeProfileWidthFraction;
        double rowHeight = footprint.TickSize;
        using DrawingContext.PushedState clip = context.PushClip(priceRect);
        foreach (FootprintRowDto row in rows)
        {
            if (row.Volume <= 0)
                continue;

            double top = price.Y(row.HighPrice + rowHeight / 2);
            double bottom = price.Y(row.Price - rowHeight / 2);
            // A 1-pixel gap is subtracted only when a row is at least 4 tall.
            double height = Math.Max(1, bottom - top - (bottom - top >= 4 ? 1 : 0));
            double barWidth = width * (double)(row.Volume / max);
            context.DrawRectangle(row.IsPoc ? ProfilePocBrush : ProfileBrush, null, new Rect(priceRect.Right - barWidth, top, barWidth, height));
        }
    }

    /// <summary>
    /// Each piece begins with three spaces so the result can be appended to an existing readout
    /// line.
    /// </summary>
    private string GetFootprintReadout(BarDto bar)
    {
        if (!IsFootprint || Footprint is not { } footprint)
            return string.Empty;

        // The loading suffix appears whenever GetLoadedFrom yields a time, which is passed through
        // ToShown before formatting.
        string loadInfo = footprint.GetLoadedFrom(bar.Time) is { } from ? "   (loading: from " + ToShown(from).ToString("HH:mm:ss", CultureInfo.CurrentCulture) + ")" : "";
        // A Ready or Live bar whose Get returns nothing matches no arm and falls to the empty
        // default. Only a positive delta gets an explicit plus, since the format already prints a
        // minus.
        return footprint.GetState(bar.Time) switch
        {
            FootprintBarState.Ready or FootprintBarState.Live when footprint.Get(bar.Time) is { } value =>
                "   Δ " + (value.Delta > 0 ? "+" : "") + value.Delta.ToString("#,0.##", CultureInfo.CurrentCulture) + "   Bid " + value.BidVolume.ToString("#,0.##", CultureInfo.CurrentCulture) + " × Ask " + value.AskVolume.ToString("#,0.##", CultureInfo.CurrentCulture) + loadInfo,
            FootprintBarState.Loading => "   footprint loading…",
            FootprintBarState.Unavailable => "   no footprint",
            _ => string.Empty,
        };
    }

    /// <summary>
    /// With an 11-entry CellBrushes, volume 30 against max 100 gives round(0.3*10) = 3. A zero max
    /// gives index 0. The imbalance array is indexed the same way, so it needs at least as many
    /// entries as CellBrushes.
    /// </summary>
    private static Avalonia.Media.IBrush GetCellBrush(decimal volume, decimal max, bool imbalance, Avalonia.Media.IBrush[] imbalanceBrushes)
    {
        int index = (int)Math.Round((max > 0 ? (double)(volume / max) : 0) * (CellBrushes.Length - 1));
        return imbalance ? imbalanceBrushes[index] : CellBrushes[index];
    }

    /// <summary>
    /// Builds 11 brushes whose opacity steps in tenths from from to to: with 0.1 to 0.6, entry 5
    /// has opacity 0.35.
    /// </summary>
    private static Avalonia.Media.IBrush[] CreateShades(Color color, double from, double to)
        => [.. Enumerable.Range(0, 11).Select(i => (Avalonia.Media.IBrush)new ImmutableSolidColorBrush(color, from + (to - from) * i / 10d))];

    private void DrawIndicatorPane(DrawingContext context, ChartPane pane, IndicatorResultDto result, Viewport view, IReadOnlyList<BarDto> bars)
    {
        Rect rect = pane.Rect;
        // The separator sits 3 above the pane and extends across the price axis as well.
        double separatorY = Math.Round(rect.Top - 3) + 0.5;
        context.DrawLine(PaneSeparatorPen, new Point(rect.Left, separatorY), new Point(rect.Right + _priceAxisWidth, separatorY));

        // The range is split into slots of about 32 tall, at least one: a range of 100 over 160
        // gives a raw step of 20 before NiceStep.
        double step = NiceStep((pane.Max - pane.Min) / Math.Max(1, rect.Height / 32));
        int decimals = GetDecimals(result, pane);
        // Starts at the first multiple of step at or above Min, so grid values stay aligned to the
        // step.
        for (double value = Math.Ceiling(pane.Min / step) * step; value <= pane.Max; value += step)
        {
            double y = Math.Round(pane.Y(value)) + 0.5;
            context.DrawLine(GridPen, new Point(rect.Left, y), new Point(rect.Right, y));
            FormattedText label = Text(value.ToString("N" + decimals, CultureInfo.CurrentCulture), 11, TextBrush);
            // A label is drawn only if it fits entirely inside the pane; its grid line is drawn
            // either way.
            if (y - label.Height / 2 >= rect.Top && y + label.Height / 2 <= rect.Bottom)
                context.DrawText(label, new Point(AxisLabelX(rect), y - label.Height / 2));
        }

        DrawIndicatorPlots(context, new[] { result }, pane, view, bars, false);
    }

    /// <summary>
    /// Everything is clipped to the pane. Hidden results are skipped, plot kinds not listed are
    /// ignored, and onPrice only matters for markers.
    /// </summary>
    private void DrawIndicatorPlots(DrawingContext context, IEnumerable<IndicatorResultDto> results, ChartPane pane, Viewport view, IReadOnlyList<BarDto> bars, bool onPrice)
    {
        using DrawingContext.PushedState clip = context.PushClip(pane.Rect);
        foreach (IndicatorResultDto result in results)
        {
            if (!result.IsVisible)
                continue;

            foreach (IndicatorPlotDto plot in result.Plots)
            {
                switch (plot.Kind)
                {
                    case IndicatorPlotKind.Line:
                        DrawLine(context, plot.Values, pane, view, Pen(plot.Color, plot.Width, plot.LineStyle));
                        break;
                    case IndicatorPlotKind.Histogram:
                        DrawHistogram(context, plot, pane, view);
                        break;
                    case IndicatorPlotKind.Band:
                        DrawBand(context, plot, pane, view);
                        break;
                    case IndicatorPlotKind.Markers:
                        DrawMarkers(context, plot, pane, view, bars, onPrice);
                        break;
                    case IndicatorPlotKind.Level:
                        double levelY = Math.Round(pane.Y(plot.Level)) + 0.5;
                        context.DrawLine(Pen(plot.Color, 1, plot.LineStyle), new Point(pane.Rect.Left, levelY), new Point(pane.Rect.Right, levelY));
                        break;
                }
            }
        }
    }

    private static void DrawLine(DrawingContext context, double[] values, ChartPane pane, Viewport view, IPen pen)
    {
        (int start, int end) = GetDrawRange(values.Length, view);
        if (start > end)
            return;

        StreamGeometry geometry = new();
        using (StreamGeometryContext target = geometry.Open())
        {
            bool indrawing = false;
            for (int i = start; i <= end; i++)
            {
                double value = values[i];
                // A non-finite value closes the current figure, so gaps in the data become breaks
                // in the line instead of being joined across.
                if (!double.IsFinite(value))
                {
                    if (indrawing)
                        target.EndFigure(false);

                    indrawing = false;
                    continue;
                }

                Point point = new(view.X(i), pane.Y(value));
                if (indrawing)
                    target.LineTo(point, true);
                else
                {
                    // Figures are open and unfilled, so the geometry is stroked with the pen only.
                    target.BeginFigure(point, false);
                    indrawing = true;
                }
            }

            if (indrawing)
                target.EndFigure(false);
        }

        context.DrawGeometry(null, pen, geometry);
    }

    private static void DrawHistogram(DrawingContext context, IndicatorPlotDto plot, ChartPane pane, Viewport view)
    {
        ImmutableSolidColorBrush slow = Brush(plot.Color);
        // Non-negative values use Color and negative values use Color2, or Color when Color2 is
        // absent.
        ImmutableSolidColorBrush fast = plot.Color2 is { } color ? Brush(color) : slow;
        Dictionary<uint, IBrush> brushes = [];
        double barWidth = Math.Max(1, view.BarSpacing * 0.7);
        // The baseline is zero clamped into the pane's range, so all-positive or all-negative
        // panes grow from their edge.
        double baseline = pane.Y(Math.Clamp(0.0, pane.Min, pane.Max));
        for (int i = view.Start; i < Math.Min(view.End, plot.Values.Length); i++)
        {
            double value = plot.Values[i];
            // Zero and non-finite values draw no bar.
            if (!double.IsFinite(value) || value == 0)
                continue;

            double y = pane.Y(value);
            IBrush brush = value >= 0 ? slow : fast;
            // A per-bar color overrides the sign color, and each distinct color gets one brush per
            // call through the dictionary.
            if (plot.BarColors is { } colors && i < colors.Length)
            {
                if (!brushes.TryGetValue(colors[i], out IBrush? solid))
                    brushes[colors[i]] = solid = Brush(colors[i]);

                brush = solid;
            }

            context.DrawRectangle(brush, null, new Rect(view.X(i) - barWidth / 2, Math.Min(y, baseline), barWidth, Math.Max(1, Math.Abs(baseline - y))));
        }
    }

    private static void DrawBand(DrawingContext context, IndicatorPlotDto plot, ChartPane pane, Viewport view)
    {
        double[] upper = plot.Values;
        // Without Values2 the lower series is empty, so the shared length passed to GetDrawRange
        // is zero.
        double[] lower = plot.Values2 ?? Array.Empty<double>();
        (int start, int end) = GetDrawRange(Math.Min(upper.Length, lower.Length), view);
        if (start > end)
            return;

        StreamGeometry geometry = new();
        using (StreamGeometryContext target = geometry.Open())
        {
            // The index advances inside the body: past a non-finite pair, or over a whole finite
            // run.
            for (int i = start; i <= end;)
            {
                if (!double.IsFinite(upper[i]) || !double.IsFinite(lower[i]))
                {
                    i++;
                    continue;
                }

                int from = i;
                while (i <= end && double.IsFinite(upper[i]) && double.IsFinite(lower[i]))
                    i++;

                // Each finite run becomes one closed polygon: along the upper values forward, then
                // back along the lower values.
                target.BeginFigure(new Point(view.X(from), pane.Y(upper[from])), true);
                for (int j = from + 1; j < i; j++)
                    target.LineTo(new Point(view.X(j), pane.Y(upper[j])), true);

                for (int j = i - 1; j >= from; j--)
                    target.LineTo(new Point(view.X(j), pane.Y(lower[j])), true);

                target.EndFigure(true);
            }
        }

        // Without Color2, the fill keeps the low 24 bits of Color and sets its top byte to 0x20;
        // the two edge lines are then drawn over the fill.
        context.DrawGeometry(Brush(plot.Color2 ?? (0x20000000u | (plot.Color & 0xFFFFFF))), null, geometry);
        IPen line = Pen(plot.Color, 1, plot.LineStyle);
        DrawLine(context, upper, pane, view, line);
        DrawLine(context, lower, pane, view, line);
    }

    private static void DrawMarkers(DrawingContext context, IndicatorPlotDto plot, ChartPane pane, Viewport view, IReadOnlyList<BarDto> bars, bool onPrice)
    {
        ImmutableSolidColorBrush brush = Brush(plot.Color);
        // Marker size is 80% of the spacing, clamped between 6 and PriceBasedDefaultBarSpacing.
        double size = Math.Clamp(view.BarSpacing * 0.8, 6, PriceBasedDefaultBarSpacing);
        IPen markerPen = new ImmutablePen(brush, 1.5);
        for (int i = view.Start; i < Math.Min(view.End, plot.Values.Length); i++)
        {
            double value = plot.Values[i];
            // NaN or zero means no marker at that bar; infinities are left to the Y check below.
            if (double.IsNaN(value) || value == 0)
                continue;

            // Above and below markers sit 4 beyond the bar's high or low on the price pane;
            // otherwise they are inset by size from the pane's top or bottom. Other positions take
            // their Y from Values2 and are skipped when it is missing or non-finite.
            double y = plot.Position switch
            {
                IndicatorMarkerPosition.AboveBar => onPrice && i < bars.Count ? pane.Y(bars[i].High) - 4 - size / 2 : pane.Rect.Top + size,
                IndicatorMarkerPosition.BelowBar => onPrice && i < bars.Count ? pane.Y(bars[i].Low) + 4 + size / 2 : pane.Rect.Bottom - size,
                _ => plot.Values2 is { } values && i < values.Length ? values[i] is var second && double.IsFinite(second) ? pane.Y(second) : double.NaN : double.NaN,
            };
            if (double.IsFinite(y))
                DrawMarker(context, plot.Shape, new Point(view.X(i), y), size, brush, markerPen);
        }
    }

    /// <summary>
    /// Label draws a filled square and Cross two stroked diagonals. Arrow draws an upward triangle,
    /// and any other shape draws a downward one.
    /// </summary>
    private static void DrawMarker(DrawingContext context, IndicatorMarkerShape shape, Point center, double size, IBrush brush, IPen pen)
    {
        double radius = size / 2;
        switch (shape)
        {
            case IndicatorMarkerShape.Circle:
                context.DrawEllipse(brush, null, center, radius, radius);
                break;
            case IndicatorMarkerShape.Label:
                context.DrawRectangle(brush, null, new Rect(center.X - radius, center.Y - radius, size, size));
                break;
            case IndicatorMarkerShape.Cross:
                context.DrawLine(pen, new Point(center.X - radius, center.Y - radius), new Point(center.X + radius, center.Y + radius));
                context.DrawLine(pen, new Point(center.X - radius, center.Y + radius), new Point(center.X + radius, center.Y - radius));
                break;
            default:
                bool up = shape == IndicatorMarkerShape.Arrow;
                StreamGeometry geometry = new();
                using (StreamGeometryContext target = geometry.Open())
                {
                    target.BeginFigure(new Point(center.X, up ? center.Y - radius : center.Y + radius), true);
                    target.LineTo(new Point(center.X - radius, up ? center.Y + radius : center.Y - radius), true);
                    target.LineTo(new Point(center.X + radius, up ? center.Y + radius : center.Y - radius), true);
                    target.EndFigure(true);
                }

                context.DrawGeometry(brush, null, geometry);
                break;
        }
    }
}
