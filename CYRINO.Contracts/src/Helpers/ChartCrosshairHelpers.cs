/*
 * Computes the values a chart crosshair and measuring ruler display. It snaps an x coordinate to a
 * bar position, formats timestamps, and measures the price, bar and time differences between two
 * chart points. GetLabel then renders a measurement from Measure as a two-line label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers
{
    public static class ChartCrosshairHelpers
    {
        /// <summary>
        /// Round-trips x through a bar index, so the result is the x that GetBarX assigns to the
        /// bar containing x.
        /// </summary>
        public static double GetSnappedX(
            double x, double rightEdge, double plotRight, double barSpacing)
            => ChartViewportHelpers.GetBarX(
                ChartViewportHelpers.GetBarIndexAt(x, rightEdge, plotRight, barSpacing),
                rightEdge, plotRight, barSpacing);

        /// <summary>
        /// Intraday times include a clock part, with optional seconds; other times show the date
        /// only. A null culture falls back to the current culture.
        /// </summary>
        public static string FormatTime(
            DateTimeOffset time, bool isIntraday, IFormatProvider culture = null, bool withSeconds = false)
            => time.ToString(
                isIntraday
                    ? (withSeconds ? "ddd dd MMM yy  HH:mm:ss" : "ddd dd MMM yy  HH:mm")
                    : "ddd dd MMM yy",
                culture ?? CultureInfo.CurrentCulture);

        public static ChartRulerMeasureDto Measure(
            IReadOnlyList<BarDto> bars,
            TimeSpan barLength,
            DateTimeOffset fromTime, double fromPrice,
            DateTimeOffset toTime, double toPrice)
        {
            double change = toPrice - fromPrice;
            // Percent divides by the absolute fromPrice, so moving from -10 to -12 gives -20%. It
            // is null when fromPrice is zero, avoiding a division by zero.
            return new ChartRulerMeasureDto
            {
                Change = change,
                Percent = fromPrice == 0
                    ? null
                    : change / Math.Abs(fromPrice) * 100,
                Bars = (int)Math.Round(
                    ChartDrawingHelpers.GetBarPosition(bars, toTime, barLength)
                    - ChartDrawingHelpers.GetBarPosition(bars, fromTime, barLength)),
                Elapsed = toTime - fromTime,
            };
        }

        public static string GetLabel(
            ChartRulerMeasureDto measure, int decimals, IFormatProvider culture = null)
        {
            culture ??= CultureInfo.CurrentCulture;
            // Only positive values get an explicit plus sign. The same sign prefix suits the
            // percent, which always shares Change's sign.
            string sign = measure.Change > 0 ? "+" : "";
            string change = sign + measure.Change.ToString("N" + decimals, culture);
            if (measure.Percent is double p)
            {
                change += " (" + sign + p.ToString("N2", culture) + "%)";
            }
            // Both 1 and -1 use the singular "bar".
            string bars = $"{measure.Bars} {(Math.Abs(measure.Bars) == 1 ? "bar" : "bars")}";
            string duration = (measure.Elapsed < TimeSpan.Zero ? "-" : "")
                + ChartDrawingHelpers.FormatDuration(measure.Elapsed);
            return $"{change}\n{bars}, {duration}";
        }
    }
}
