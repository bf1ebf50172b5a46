namespace CYRINO.Indicators.Sdk;

/// <summary>The bars a script computes from: parallel OHLCV columns plus their timeline.</summary>
/// <remarks>
/// <see cref="SessionTimeZone"/> is the exchange's local time, so a script can ask
/// <c>Time[i].TimeOfDay</c> without doing the conversion itself.
/// </remarks>
public sealed class BarData
{
    public BarData(
        DateTimeOffset[] time,
        double[] open,
        double[] high,
        double[] low,
        double[] close,
        double[] volume,
        bool isIntraday,
        TimeZoneInfo? sessionTimeZone = null)
    {
        // Every column is measured against the timeline, so a mismatch in any of them fails here
        // rather than as an index error inside a script's loop.
        var count = time.Length;
        if (open.Length != count ||
            high.Length != count ||
            low.Length != count ||
            close.Length != count ||
            volume.Length != count)
        {
            throw new ArgumentException("Every bar field needs one value per bar.");
        }

        Time = time;
        Open = open;
        High = high;
        Low = low;
        Close = close;
        Volume = volume;
        IsIntraday = isIntraday;
        // With no timezone given, sessions are reckoned in UTC.
        SessionTimeZone = sessionTimeZone ?? TimeZoneInfo.Utc;
    }

    /// <summary>No bars at all: what a script sees before the host gives it bars.</summary>
    public static BarData Empty { get; } = new(
        [],
        [],
        [],
        [],
        [],
        [],
        true);

    public int Count => Time.Length;
    public DateTimeOffset[] Time { get; }
    public double[] Open { get; }
    public double[] High { get; }
    public double[] Low { get; }
    public double[] Close { get; }
    public double[] Volume { get; }
    public bool IsIntraday { get; }

    /// <summary>The exchange's timezone - the one a session is reckoned in.</summary>
    public TimeZoneInfo SessionTimeZone { get; }

    /// <summary>Marks bars that open a new session: the first bar of the day, in the exchange's
    /// time. When not <see cref="IsIntraday"/>, only the first bar is marked.</summary>
    internal double[] GetNewSession()
    {
        var flags = new double[Count];
        DateTime? previous = null;
        for (var i = 0; i < Count; i++)
        {
            // Non-intraday bars all share one sentinel day, so only index 0 differs from the null
            // start and gets flagged.
            DateTime? day = IsIntraday
                ? TimeZoneInfo.ConvertTime(Time[i], SessionTimeZone).Date
                : DateTime.MinValue;
            // Flags are 1 or 0 doubles so the result wraps straight into a Series; an empty bar
            // set gives an empty array.
            flags[i] = previous is null || previous != day ? 1 : 0;
            previous = day;
        }

        return flags;
    }
}
