namespace CYRINO.Indicators.Sdk;

/// <summary>The base a .NET script is written against: its inputs, its plots, and its bars.</summary>
/// <remarks>
/// Subclass it and override <see cref="Compute"/>. The host calls <see cref="Compute"/> once over the
/// whole series, then reads back what was declared - so <see cref="Compute"/> runs as straight-line
/// code, not per bar, and the vector operations on <see cref="Series"/> are where the per-bar loop lives.
/// </remarks>
public abstract class Indicator
{
    /// <summary>The script's name, shown in the chart's list of indicators.</summary>
    public string? Name { get; set; }

    /// <summary>A short label for the chart's pane; falls back to the full <see cref="Name"/>.</summary>
    public string? ShortName { get; set; }

    /// <summary>Whether to share the main pane with the candles or take a pane of its own.</summary>
    public PaneKind Pane { get; set; }

    /// <summary>The pane's fixed bottom, if the script pins the scale.</summary>
    public double? ScaleMin { get; set; }

    /// <summary>The pane's fixed top, if the script pins the scale.</summary>
    public double? ScaleMax { get; set; }

    /// <summary>Decimal places for the pane's values; the host picks one when left unset.</summary>
    public int? Decimals { get; set; }

    /// <summary>The bars of the current run; empty before the first one.</summary>
    internal BarData Bars => _bars;

    /// <summary>The number of bars, for a script that builds its output loop by loop.</summary>
    protected int BarCount => Bars.Count;

    /// <summary>The open column, broadcasting over <see cref="Series"/> arithmetic.</summary>
    protected Series Open => _open ??= Series.Wrap(Bars.Open);

    protected Series High => _high ??= Series.Wrap(Bars.High);
    protected Series Low => _low ??= Series.Wrap(Bars.Low);
    protected Series Close => _close ??= Series.Wrap(Bars.Close);
    protected Series Volume => _volume ??= Series.Wrap(Bars.Volume);

    /// <summary>The bar midpoints - what Pine's <c>hl2</c> is spelled as.</summary>
    protected Series Hl2 => (High + Low) / 2;

    /// <summary>The typical price - what Pine's <c>hlc3</c> is spelled as.</summary>
    protected Series Hlc3 => (High + Low + Close) / 3;

    /// <summary>
    /// The mean of all four prices, like Pine's ohlc4.
    /// </summary>
    protected Series Ohlc4 => (Open + High + Low + Close) / 4;

    protected IReadOnlyList<DateTimeOffset> Time => Bars.Time;
    protected bool IsIntraday => Bars.IsIntraday;
    protected TimeZoneInfo SessionTimeZone => Bars.SessionTimeZone;

    /// <summary>1 on the first bar of each session; the reset a session-anchored calculation wants.</summary>
    protected Series NewSession => _newSession ??= Series.Wrap(Bars.GetNewSession());

    /// <summary>A whole-number input the user can tune; the declared default shows when they don't.</summary>
    protected int Input(string name, int defaultValue, int min = int.MinValue, int max = int.MaxValue) =>
        GetInt(name, defaultValue, min, max);

    /// <summary>A decimal input; <paramref name="step"/> is the spinner's click size.</summary>
    protected double Input(
        string name,
        double defaultValue,
        double min = double.MinValue,
        double max = double.MaxValue,
        double step = 0) =>
        GetDouble(name, defaultValue, min, max, step);

    /// <summary>An on/off input.</summary>
    protected bool Input(string name, bool defaultValue) => GetBool(name, defaultValue);

    /// <summary>Draws a line through the given series.</summary>
    protected void Plot(string name, Series series, Color? color = null, double width = 1.5, LineStyle style = LineStyle.Solid) =>
        AddLine(name, series, color, width, style);

    /// <summary>Draws bars growing from zero, one series.</summary>
    protected void Histogram(string name, Series series, Color? color = null, Color? negativeColor = null) =>
        AddHistogram(name, series, color, negativeColor);

    /// <summary>Draws bars growing from zero with one colour apiece - Pine's <c>plotcolor</c>.</summary>
    protected void ColoredHistogram(string name, Series series, IReadOnlyList<Color> colors, Color? color = null) =>
        AddColoredHistogram(name, series, colors, color);

    /// <summary>Fills between two lines; the fill gets the line's colour at <paramref name="fillOpacity"/>.</summary>
    protected void Band(string name, Series upper, Series lower, Color? color = null, double fillOpacity = 0.12) =>
        AddBand(name, upper, lower, color, fillOpacity);

    /// <summary>Marks the bars where <paramref name="condition"/> holds, placed by <paramref name="position"/> or at <paramref name="at"/>.</summary>
    protected void Markers(
        string name,
        Series condition,
        MarkerShape shape = MarkerShape.TriangleUp,
        Color? color = null,
        MarkerPosition position = MarkerPosition.BelowBar,
        Series? at = null) =>
        AddMarkers(name, condition, shape, color, position, at);

    /// <summary>Draws a fixed horizontal line - a reference like a dashboard's 75 and 25.</summary>
    protected void Level(string name, double value, Color? color = null, LineStyle style = LineStyle.Dashed) =>
        AddLevel(name, value, color, style);

    /// <summary>Runs one computation over these bars, with these inputs, and returns what it declared.</summary>
    /// <remarks>
    /// Called by <see cref="IndicatorHost.Run"/> inside an <see cref="IndicatorRuntime"/> scope, so the
    /// declarations and the arithmetic count against a budget. A new run produces a fresh declaration set.
    /// </remarks>
    internal IndicatorOutput Run(BarData bars, IReadOnlyDictionary<string, double> inputs)
    {
        // Everything a run reads or declares is reset first, so a second run on the same instance
        // starts from nothing and doesn't reuse the previous bars' wrapped columns.
        _bars = bars;
        _inputValues = inputs;
        _inputs.Clear();
        _plots.Clear();
        _open = _high = _low = _close = _volume = null;
        _newSession = null;

        // The previous current indicator is kept and restored in finally, so a nested run or a
        // throwing Compute leaves the outer one in place.
        var previous = _current;
        _current = this;
        try
        {
            Compute();
        }
        finally
        {
            _current = previous;
        }

        return new IndicatorOutput(
            Name ?? GetType().Name,
            ShortName,
            Pane,
            ScaleMin,
            ScaleMax,
            Decimals,
            [.. _inputs],
            [.. _plots]);
    }

    /// <summary>The indicator computing on this thread; <see cref="Run"/> sets it for this computation.</summary>
    [ThreadStatic]
    private static Indicator? _current;

    /// <summary>
    /// Inputs and plots go through the indicator set by Run on this thread; outside a Compute there
    /// is none and this throws.
    /// </summary>
    internal static Indicator Current =>
        _current ?? throw new InvalidOperationException(
            "Bars, inputs and plots are only available while an indicator computes.");

    private BarData _bars = BarData.Empty;
    private IReadOnlyDictionary<string, double> _inputValues = new Dictionary<string, double>();
    private readonly List<InputInfo> _inputs = [];
    private readonly List<PlotOutput> _plots = [];

    protected Indicator()
    {
    }

    protected abstract void Compute();

    // The bar columns, wrapped once per run.
    private Series? _open;
    private Series? _high;
    private Series? _low;
    private Series? _close;
    private Series? _volume;
    private Series? _newSession;

    #region Host side

    /// <summary>A whole-number input, clamped and tracing a <see cref="InputKind.Int"/> declaration.</summary>
    internal int GetInt(string name, int defaultValue, int min, int max)
    {
        if (min > max)
        {
            throw new ArgumentException($"Input '{name}': min is above max.");
        }

        // The default is clamped into range before being declared, so the inputs pane never shows
        // a default outside min and max.
        var resolved = Math.Clamp(defaultValue, min, max);
        // The int bounds are the "no limit" markers and are declared as null; the step is always
        // 1.
        Declare(new InputInfo(name, InputKind.Int, resolved, ToFloat(min), ToFloat(max), 1));
        // A supplied value is rounded then clamped, so 14.6 with max 10 gives 10; a NaN or absent
        // value falls back to the clamped default.
        return _inputValues.TryGetValue(name, out var supplied) && !double.IsNaN(supplied)
            ? (int)Math.Clamp(Math.Round(supplied), min, max)
            : resolved;
    }

    internal double GetDouble(string name, double defaultValue, double min, double max, double step)
    {
        if (min > max)
        {
            throw new ArgumentException($"Input '{name}': min is above max.");
        }

        var resolved = Math.Clamp(defaultValue, min, max);
        Declare(new InputInfo(
            name,
            InputKind.Double,
            resolved,
            min == double.MinValue ? null : min,
            max == double.MaxValue ? null : max,
            step > 0 ? step : null));
        // Infinite and NaN supplied values are ignored as well as absent ones, so Clamp never sees
        // them.
        return _inputValues.TryGetValue(name, out var supplied) && double.IsFinite(supplied)
            ? Math.Clamp(supplied, min, max)
            : resolved;
    }

    internal bool GetBool(string name, bool defaultValue)
    {
        Declare(new InputInfo(name, InputKind.Bool, defaultValue ? 1 : 0, 0, 1, 1));
        // Any non-zero supplied number reads as true; NaN or absence gives the default.
        return _inputValues.TryGetValue(name, out var supplied) && !double.IsNaN(supplied)
            ? supplied != 0
            : defaultValue;
    }

    internal void AddLine(string name, Series series, Color? color, double width, LineStyle style) =>
        AddPlot(new PlotOutput(name, PlotKind.Line, PickColor(color), Check(name, series))
        {
            Width = Math.Clamp(width, 0.5, 8),
            LineStyle = style,
        });

    internal void AddHistogram(string name, Series series, Color? color, Color? negativeColor) =>
        AddPlot(new PlotOutput(name, PlotKind.Histogram, PickColor(color), Check(name, series))
        {
            Color2 = negativeColor,
        });

    internal void AddColoredHistogram(string name, Series series, IReadOnlyList<Color> colors, Color? color)
    {
        ArgumentNullException.ThrowIfNull(colors, name);
        // One colour per bar is required, checked against the bar count, not the series.
        if (colors.Count != Bars.Count)
        {
            throw new ArgumentException($"Plot '{name}' has {colors.Count} colours for {Bars.Count} bars.");
        }

        AddPlot(new PlotOutput(
            name,
            PlotKind.Histogram,
            PickColor(color),
            Check(name, series))
        {
            BarColors = colors.ToArray(),
        });
    }

    internal void AddBand(string name, Series upper, Series lower, Color? color, double fillOpacity)
    {
        // The fill is the line's own colour at fillOpacity, so a palette-picked band gets a
        // matching fill.
        var line = PickColor(color);
        AddPlot(new PlotOutput(name, PlotKind.Band, line, Check(name, upper))
        {
            Values2 = Check(name, lower),
            Color2 = line.WithOpacity(fillOpacity),
        });
    }

    internal void AddMarkers(
        string name,
        Series condition,
        MarkerShape shape,
        Color? color,
        MarkerPosition position,
        Series? at)
    {
        // AtValue has nothing to place markers at without 'at'; the other positions ignore a
        // missing one.
        if (position == MarkerPosition.AtValue && at is null)
        {
            throw new ArgumentException($"Markers '{name}': AtValue needs the 'at' series.");
        }

        AddPlot(new PlotOutput(name, PlotKind.Markers, PickColor(color), Check(name, condition))
        {
            Values2 = at is not null ? Check(name, at) : null,
            Shape = shape,
            Position = position,
        });
    }

    internal void AddLevel(string name, double value, Color? color, LineStyle style) =>
        AddPlot(new PlotOutput(name, PlotKind.Level, color ?? Colors.Gray, [])
        {
            Level = value,
            LineStyle = style,
        });

    internal Series GetOpen() => Open;
    internal Series GetHigh() => High;
    internal Series GetLow() => Low;
    internal Series GetClose() => Close;
    internal Series GetVolume() => Volume;
    internal Series GetNewSession() => NewSession;

    #endregion

    #region Checks

    private void Declare(InputInfo input)
    {
        if (string.IsNullOrWhiteSpace(input.Name))
        {
            throw new ArgumentException("An input needs a name.");
        }

        // A repeat of an input name keeps the first declaration, so asking for the same input
        // twice doesn't list it twice.
        if (_inputs.All(x => x.Name != input.Name))
        {
            _inputs.Add(input);
        }
    }

    private void AddPlot(PlotOutput plot)
    {
        if (string.IsNullOrWhiteSpace(plot.Name))
        {
            throw new ArgumentException("A plot needs a name.");
        }

        // Plot names must be unique within a run, unlike inputs: a second plot of the same name
        // throws.
        if (_plots.Any(x => x.Name == plot.Name))
        {
            throw new InvalidOperationException($"There are two plots named '{plot.Name}'.");
        }

        _plots.Add(plot);
    }

    /// <summary>The given colour, or the next palette colour; levels don't use up a palette slot.</summary>
    private Color PickColor(Color? color) => color ?? Colors.Palette[_plots.Count(x => x.Kind != PlotKind.Level) % Colors.Palette.Count];

    /// <summary>A plot's series, checked to have one value per bar.</summary>
    private double[] Check(string name, Series series)
    {
        ArgumentNullException.ThrowIfNull(series, name);
        // A plot must cover every bar; with empty bars, as in Describe, a series of length 0
        // passes.
        if (series.Length != Bars.Count)
        {
            throw new ArgumentException($"Plot '{name}' has {series.Length} values for {Bars.Count} bars.");
        }

        return series.Values;
    }

    /// <summary>
    /// Maps the int extremes to null so an unbounded int input declares no limit.
    /// </summary>
    private static double? ToFloat(int value) => value is int.MinValue or int.MaxValue ? null : value;

    #endregion
}
