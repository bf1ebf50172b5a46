namespace CYRINO.Indicators.Sdk;

/// <summary>
/// Every member forwards to Indicator.Current, so these are only usable while an indicator is
/// current on the calling thread.
/// </summary>
public static class Script
{
    public static string Name
    {
        get => Indicator.Current.Name;
        set => Indicator.Current.Name = value;
    }

    public static string ShortName
    {
        get => Indicator.Current.ShortName;
        set => Indicator.Current.ShortName = value;
    }

    public static PaneKind Pane
    {
        get => Indicator.Current.Pane;
        set => Indicator.Current.Pane = value;
    }

    public static double? ScaleMin
    {
        get => Indicator.Current.ScaleMin;
        set => Indicator.Current.ScaleMin = value;
    }

    public static double? ScaleMax
    {
        get => Indicator.Current.ScaleMax;
        set => Indicator.Current.ScaleMax = value;
    }

    public static int? Decimals
    {
        get => Indicator.Current.Decimals;
        set => Indicator.Current.Decimals = value;
    }

    /// <summary>
    /// Reads the bar count directly from Bars without building a Series.
    /// </summary>
    public static int BarCount => Indicator.Current.Bars.Count;

    public static Series Open => Indicator.Current.GetOpen();

    public static Series High => Indicator.Current.GetHigh();

    public static Series Low => Indicator.Current.GetLow();

    public static Series Close => Indicator.Current.GetClose();

    public static Series Volume => Indicator.Current.GetVolume();

    /// <summary>
    /// Recomputed from High and Low on every read, so cache it in a local when it is used inside a
    /// loop.
    /// </summary>
    public static Series Hl2 => (High + Low) / 2;

    public static Series Hlc3 => (High + Low + Close) / 3;

    public static Series Ohlc4 => (Open + High + Low + Close) / 4;

    // ------------------------- Time and session -------------------------

    /// <summary>The timestamp of each bar.</summary>
    public static IReadOnlyList<DateTimeOffset> Time => Indicator.Current.Bars.Time;

    /// <summary>True for intraday charts; false for daily or coarser.</summary>
    public static bool IsIntraday => Indicator.Current.Bars.IsIntraday;

    /// <summary>
    /// The session time zone. Use it to detect a session boundary instead of hard-coding a wall-clock time.
    /// </summary>
    public static TimeZoneInfo SessionTimeZone => Indicator.Current.Bars.SessionTimeZone;

    /// <summary>
    /// 1 on the first bar of each session, otherwise 0. Use it to reset a running total per session.
    /// </summary>
    public static Series NewSession => Indicator.Current.GetNewSession();

    // ------------------------- Inputs -------------------------

    public static int Input(string name, int defaultValue, int min = int.MinValue, int max = int.MaxValue)
        => Indicator.Current.GetInt(name, defaultValue, min, max);

    /// <summary>
    /// A step of 0.0 is the default passed through to GetDouble unchanged.
    /// </summary>
    public static double Input(string name, double defaultValue, double min = double.MinValue, double max = double.MaxValue, double step = 0.0)
        => Indicator.Current.GetDouble(name, defaultValue, min, max, step);

    /// <summary>
    /// Booleans take no range, so only a name and default are forwarded.
    /// </summary>
    public static bool Input(string name, bool defaultValue) => Indicator.Current.GetBool(name, defaultValue);

    // ------------------------- Output -------------------------

    public static void Plot(string name, Series series, Color? color = null, double width = 1.5, LineStyle style = LineStyle.Solid)
        => Indicator.Current.AddLine(name, series, color, width, style);

    /// <summary>
    /// negativeColor is passed separately from color so bars below zero can be drawn differently.
    /// </summary>
    public static void Histogram(string name, Series series, Color? color = null, Color? negativeColor = null)
        => Indicator.Current.AddHistogram(name, series, color, negativeColor);

    /// <summary>Draws a histogram with an explicit color for each bar, for example a color keyed off the sign of a value.</summary>
    public static void ColoredHistogram(string name, Series series, IReadOnlyList<Color> colors, Color? color = null)
        => Indicator.Current.AddColoredHistogram(name, series, colors, color);

    /// <summary>
    /// fillOpacity defaults to 0.12, meaning the area between upper and lower is filled at 12
    /// percent opacity.
    /// </summary>
    public static void Band(string name, Series upper, Series lower, Color? color = null, double fillOpacity = 0.12)
        => Indicator.Current.AddBand(name, upper, lower, color, fillOpacity);

    /// <summary>
    /// Marks bars where <paramref name="condition"/> is true. Pass <paramref name="at"/> to draw at a different
    /// series (for example, a fractal high drawn above each bar's high); otherwise it is drawn at the bar
    /// determined by <paramref name="position"/>.
    /// </summary>
    public static void Markers(string name, Series condition, MarkerShape shape = MarkerShape.TriangleUp, Color? color = null, MarkerPosition position = MarkerPosition.BelowBar, Series? at = null)
        => Indicator.Current.AddMarkers(name, condition, shape, color, position, at);

    /// <summary>
    /// A level is a single constant value rather than a per-bar series and defaults to a dashed
    /// line.
    /// </summary>
    public static void Level(string name, double value, Color? color = null, LineStyle style = LineStyle.Dashed)
        => Indicator.Current.AddLevel(name, value, color, style);
}
