/*
 * Converts between bar indexes and pixel positions for a scrolling, zoomable chart and keeps
 * scroll offset, bar spacing and right margin in range. Positions are in bar units measured
 * against rightEdge, which is barCount plus the right margin minus the scroll offset; bar i is
 * centered at plotRight - (rightEdge - i - 0.5) * barSpacing. Callers get rightEdge from
 * GetRightEdge and pass it to the coordinate methods.
 */
namespace CYRINO.Contracts.Helpers;

public static class ChartViewportHelpers
{
    public static double GetRightEdge(int barCount, int offset, double rightMargin) =>
        barCount + Math.Max(0, rightMargin) - offset;

    public static int GetMinOffset(int barCount, double rightMargin, double plotWidth, double barSpacing)
    {
        const int MinimumVisibleBars = 5;

        if (barCount <= 0 || !(plotWidth > 0) || !(barSpacing > 0))
        {
            return 0;
        }

        var safeMargin = double.IsNaN(rightMargin) ? 0 : Math.Max(0, rightMargin);
        var visibleBars = Math.Min(MinimumVisibleBars, barCount);
        // A negative offset scrolls past the newest bar, bounded so five bars (or all, if fewer)
        // can stay in view; with 100 bars fitting and margin 2, ceil(2 + 5 - 100) gives -93.
        var requiredOffset = Math.Ceiling(safeMargin + visibleBars - (plotWidth / barSpacing));
        return requiredOffset >= 0 ? 0 : (int)requiredOffset;
    }

    public static int ClampOffset(int offset, int barCount, double rightMargin, double plotWidth, double barSpacing) =>
        Math.Clamp(offset, GetMinOffset(barCount, rightMargin, plotWidth, barSpacing), Math.Max(0, barCount - 1));

    public static double GetWheelBarSpacing(double barSpacing, double deltaY, double maxSpacing)
    {
        if (deltaY == 0 || double.IsNaN(deltaY))
        {
            return barSpacing;
        }

        // Each wheel event zooms by a fixed 15% whatever deltaY's size; the floor is 0.25, or the
        // current spacing if already smaller.
        var scaled = deltaY > 0 ? barSpacing * 1.15 : barSpacing / 1.15;
        var minimum = Math.Min(0.25, barSpacing);
        return Math.Clamp(scaled, minimum, Math.Max(minimum, maxSpacing));
    }

    public static (int Start, int End) GetVisibleRange(int barCount, double rightEdge, double plotWidth, double barSpacing)
    {
        // end is exclusive; with rightEdge 50.0 and 20 bars fitting, end is 50 and start 30.
        var end = Math.Clamp((int)Math.Floor(rightEdge - 0.5) + 1, 0, barCount);
        var visible = Math.Max(1, (int)(plotWidth / barSpacing));
        var start = Math.Clamp((int)Math.Ceiling(rightEdge - visible - 0.5), 0, Math.Max(0, end - 1));
        return (start, end);
    }

    public static double GetBarX(int index, double rightEdge, double plotRight, double barSpacing) =>
        plotRight - ((rightEdge - index - 0.5) * barSpacing);

    public static int GetBarIndexAt(double x, double rightEdge, double plotRight, double barSpacing) =>
        (int)Math.Floor(rightEdge - ((plotRight - x) / barSpacing));

    public static double GetPositionX(double position, double rightEdge, double plotRight, double barSpacing) =>
        plotRight - ((rightEdge - position - 0.5) * barSpacing);

    public static double GetPositionAt(double x, double rightEdge, double plotRight, double barSpacing) =>
        rightEdge - 0.5 - ((plotRight - x) / barSpacing);

    public static double GetMarginHandleX(int barCount, double rightEdge, double plotRight, double barSpacing) =>
        plotRight - ((rightEdge - barCount) * barSpacing);

    public static double ClampRightMargin(double rightMargin, double plotWidth, double barSpacing)
    {
        if (double.IsNaN(rightMargin) || plotWidth <= 0 || barSpacing <= 0)
        {
            return 0;
        }

        var maximum = plotWidth * 0.5 / barSpacing;
        return Math.Clamp(rightMargin, 0, maximum);
    }

    public static (double BarSpacing, double RightEdge) GetPeriodView(
        int firstIndex,
        int barCount,
        int? windowSlots,
        double rightMargin,
        double plotWidth,
        double maxSpacing)
    {
        var periodBarCount = Math.Max(0, barCount - firstIndex);
        var periodMargin = double.IsNaN(rightMargin) ? 0 : Math.Max(0, rightMargin);
        var slots = windowSlots is { } window ? Math.Max(window, periodBarCount) : periodBarCount + periodMargin;
        var barSpacing = plotWidth > 0
            ? Math.Min(maxSpacing, plotWidth / (slots + 1))
            : maxSpacing;

        // This rightEdge puts the first bar's center one barSpacing in from the plot's left edge.
        return (barSpacing, firstIndex - 0.5 + (plotWidth > 0 ? plotWidth / barSpacing : slots + 1));
    }

    /// <summary>
    /// True once start is within half the visible count of index 0; start 40, end 120 gives 40 ≤
    /// 40.
    /// </summary>
    public static bool NeedsOlderBars(int start, int end) => end > start && start <= (end - start) * 0.5;

    public static double DragRightMargin(double startMargin, double deltaX, double plotWidth, double barSpacing) =>
        ClampRightMargin(startMargin - (deltaX / barSpacing), plotWidth, barSpacing);

    public static double GetPriceAxisWidth(IEnumerable<double> labelWidths)
    {
        var widestLabel = labelWidths.Where(double.IsFinite).DefaultIfEmpty().Max();
        // Widest finite label plus 9, rounded up, never under 32; no labels gives 32.
        return Math.Max(32, Math.Ceiling(widestLabel + 9));
    }
}
