using System.Collections;

namespace CYRINO.Indicators.Sdk;

/// <summary>
/// An immutable, column-style time series: one <c>double</c> per chart bar, oldest first (index 0 is the oldest bar currently charted).
/// Boolean series use 1 for true and 0 for false; NaN means "undefined" (warm-up) and propagates through every operation.
/// </summary>
public sealed class Series : IReadOnlyList<double>
{
    private readonly double[] _values;

    /// <summary>Wraps (a copy of) the given values in a Series.</summary>
    public Series(IEnumerable<double> values)
    {
        ArgumentNullException.ThrowIfNull(values);
        // The copy keeps the series immutable even if the caller later changes its source
        // collection.
        _values = values.ToArray();
    }

    /// <summary>
    /// The flag only gives this constructor a different signature from the public one. This path
    /// stores the array without copying, so Wrap callers must never modify the array afterwards.
    /// </summary>
    private Series(double[] values, bool _)
        => _values = values;

    internal static Series Wrap(double[] values) => new(values, true);

    /// <summary>The shared empty series.</summary>
    public static Series Empty { get; } = Wrap([]);

    /// <summary>A series of <paramref name="length"/> elements, all equal to <paramref name="value"/>.</summary>
    public static Series Constant(int length, double value)
    {
        // A negative length is clamped to an empty series instead of throwing.
        var values = new double[Math.Max(0, length)];
        Array.Fill(values, value);
        return Wrap(values);
    }

    /// <summary>Builds a series of <paramref name="length"/> elements using <paramref name="valueAt"/> for each index (0-based, oldest first).</summary>
    public static Series Create(int length, Func<int, double> valueAt)
    {
        ArgumentNullException.ThrowIfNull(valueAt);
        var values = new double[Math.Max(0, length)];
        for (var i = 0; i < values.Length; i++)
            values[i] = valueAt(i);
        return Wrap(values);
    }

    /// <summary>The number of elements (one per chart bar).</summary>
    public int Length => _values.Length;

    int IReadOnlyCollection<double>.Count => _values.Length;

    /// <summary>The element at <paramref name="index"/>; NaN for an out-of-range index.</summary>
    public double this[int index]
        => index < 0 || index >= _values.Length ? double.NaN : _values[index];

    /// <summary>The most recent (newest) element; NaN when the series is empty.</summary>
    public double Last => _values.Length == 0 ? double.NaN : _values[^1];

    /// <summary>A series delayed by <paramref name="bars"/> bars (positive) — or advanced (negative). Elements that would fall off the end are NaN.</summary>
    public Series Shift(int bars)
    {
        var values = new double[_values.Length];
        for (var i = 0; i < values.Length; i++)
            values[i] = this[i - bars];
        return Wrap(values);
    }

    /// <summary>True when the element at <paramref name="index"/> exists and is non-zero; false for NaN, zero or out-of-range.</summary>
    public bool IsTrue(int index)
    {
        var value = this[index];
        return !double.IsNaN(value) && value != 0;
    }

    /// <summary>Transforms every element through <paramref name="selector"/>.</summary>
    public Series Select(Func<double, double> selector)
    {
        ArgumentNullException.ThrowIfNull(selector);
        var values = new double[_values.Length];
        for (var i = 0; i < values.Length; i++)
            values[i] = selector(_values[i]);
        return Wrap(values);
    }

    /// <summary>Combines two equal-length series element by element with <paramref name="selector"/>.</summary>
    public Series Zip(Series other, Func<double, double, double> selector)
    {
        ArgumentNullException.ThrowIfNull(other);
        ArgumentNullException.ThrowIfNull(selector);
        CheckLength(this, other);
        var values = new double[_values.Length];
        for (var i = 0; i < values.Length; i++)
            values[i] = selector(_values[i], other._values[i]);
        return Wrap(values);
    }

    /// <summary>A copy of the elements as a plain array.</summary>
    public double[] ToArray() => (double[])_values.Clone();

    /// <summary>
    /// This exposes the backing array without a copy, for reading only. Writing to it would change
    /// every series that shares it.
    /// </summary>
    internal double[] Values => _values;

    /// <inheritdoc />
    public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)_values).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _values.GetEnumerator();

    /// <inheritdoc />
    public override string ToString() => $"Series[{Length}] last {Last}";

    /// <summary>Converts a plain array of values to a Series.</summary>
    public static implicit operator Series(double[] values) => new(values);

    // ----- Element-wise arithmetic and comparisons (operands must have the same length). -----

    /// <summary>Element-wise sum of two equal-length series.</summary>
    public static Series operator +(Series a, Series b) => Binary(a, b, (x, y) => x + y);

    /// <summary>Adds a constant to every element.</summary>
    public static Series operator +(Series a, double b) => a.Select(x => x + b);

    /// <summary>Adds a constant to every element.</summary>
    public static Series operator +(double a, Series b) => b.Select(x => a + x);

    /// <summary>Element-wise difference of two equal-length series.</summary>
    public static Series operator -(Series a, Series b) => Binary(a, b, (x, y) => x - y);

    /// <summary>Subtracts a constant from every element.</summary>
    public static Series operator -(Series a, double b) => a.Select(x => x - b);

    /// <summary>Subtracts every element from a constant.</summary>
    public static Series operator -(double a, Series b) => b.Select(x => a - x);

    /// <summary>Negates every element.</summary>
    public static Series operator -(Series a) => a.Select(x => -x);

    /// <summary>Element-wise product of two equal-length series.</summary>
    public static Series operator *(Series a, Series b) => Binary(a, b, (x, y) => x * y);

    /// <summary>Multiplies every element by a constant.</summary>
    public static Series operator *(Series a, double b) => a.Select(x => x * b);

    /// <summary>Multiplies every element by a constant.</summary>
    public static Series operator *(double a, Series b) => b.Select(x => a * x);

    /// <summary>Element-wise quotient; division by zero yields NaN.</summary>
    public static Series operator /(Series a, Series b) => Binary(a, b, Divide);

    /// <summary>Divides every element by a constant; division by zero yields NaN.</summary>
    public static Series operator /(Series a, double b) => a.Select(x => Divide(x, b));

    /// <summary>Divides a constant by every element; division by zero yields NaN.</summary>
    public static Series operator /(double a, Series b) => b.Select(x => Divide(a, x));

    /// <summary>Element-wise remainder.</summary>
    public static Series operator %(Series a, Series b) => Binary(a, b, (x, y) => x % y);

    /// <summary>Element-wise remainder with a constant.</summary>
    public static Series operator %(Series a, double b) => a.Select(x => x % b);

    /// <summary>Element-wise <c>greater than</c>: 1 where true, 0 where false, NaN where either operand is NaN.</summary>
    public static Series operator >(Series a, Series b) => Binary(a, b, (x, y) => Bool(x > y, x, y));

    /// <summary>Element-wise <c>greater than</c> with a constant.</summary>
    public static Series operator >(Series a, double b) => a.Select(x => Bool(x > b, x, b));

    /// <summary>Element-wise <c>greater than</c> with a constant.</summary>
    public static Series operator >(double a, Series b) => b.Select(x => Bool(a > x, a, x));

    /// <summary>Element-wise <c>less than</c>: 1 where true, 0 where false, NaN where either operand is NaN.</summary>
    public static Series operator <(Series a, Series b) => Binary(a, b, (x, y) => Bool(x < y, x, y));

    /// <summary>Element-wise <c>less than</c> with a constant.</summary>
    public static Series operator <(Series a, double b) => a.Select(x => Bool(x < b, x, b));

    /// <summary>Element-wise <c>less than</c> with a constant.</summary>
    public static Series operator <(double a, Series b) => b.Select(x => Bool(a < x, a, x));

    /// <summary>Element-wise <c>greater than or equal to</c>: 1 where true, 0 where false, NaN where either operand is NaN.</summary>
    public static Series operator >=(Series a, Series b) => Binary(a, b, (x, y) => Bool(x >= y, x, y));

    /// <summary>Element-wise <c>greater than or equal to</c> with a constant.</summary>
    public static Series operator >=(Series a, double b) => a.Select(x => Bool(x >= b, x, b));

    /// <summary>Element-wise <c>greater than or equal to</c> with a constant.</summary>
    public static Series operator >=(double a, Series b) => b.Select(x => Bool(a >= x, a, x));

    /// <summary>Element-wise <c>less than or equal to</c>: 1 where true, 0 where false, NaN where either operand is NaN.</summary>
    public static Series operator <=(Series a, Series b) => Binary(a, b, (x, y) => Bool(x <= y, x, y));

    /// <summary>Element-wise <c>less than or equal to</c> with a constant.</summary>
    public static Series operator <=(Series a, double b) => a.Select(x => Bool(x <= b, x, b));

    /// <summary>Element-wise <c>less than or equal to</c> with a constant.</summary>
    public static Series operator <=(double a, Series b) => b.Select(x => Bool(a <= x, a, x));

    /// <summary>Element-wise <c>and</c>: 1 where both are non-zero, NaN where either is NaN.</summary>
    public static Series operator &(Series a, Series b) => Binary(a, b, (x, y) => Bool(x != 0 && y != 0, x, y));

    /// <summary>Element-wise <c>or</c>: 1 where either is non-zero, NaN where either is NaN.</summary>
    public static Series operator |(Series a, Series b) => Binary(a, b, (x, y) => Bool(x != 0 || y != 0, x, y));

    /// <summary>Element-wise <c>not</c>: 1 where zero, 0 where non-zero; NaN where the element is NaN.</summary>
    public static Series operator !(Series a) => a.Select(x => Bool(x == 0, x, 0));

    /// <summary>Element-wise equality: 1 where equal, 0 where different; NaN where either operand is NaN.</summary>
    public Series EqualTo(Series b) => Binary(this, b, (x, y) => Bool(x == y, x, y));

    /// <summary>Element-wise equality with a constant: 1 where equal, 0 where different; NaN where the element is NaN.</summary>
    public Series EqualTo(double b) => Select(x => Bool(x == b, x, b));

    internal static void CheckLength(Series a, Series b)
    {
        if (a.Length != b.Length)
            throw new ArgumentException($"The series have different lengths ({a.Length} and {b.Length}).");
    }

    private static Series Binary(Series a, Series b, Func<double, double, double> op)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);
        CheckLength(a, b);
        var values = new double[a.Length];
        for (var i = 0; i < values.Length; i++)
            values[i] = op(a._values[i], b._values[i]);
        return Wrap(values);
    }

    /// <summary>
    /// Division by zero returns NaN rather than infinity, so a zero divisor reads as undefined in
    /// later operations.
    /// </summary>
    private static double Divide(double x, double y) => y == 0 ? double.NaN : x / y;

    /// <summary>
    /// NaN is checked before the comparison result. Comparisons with NaN are false in .NET, so
    /// without this check they would yield 0 instead of undefined.
    /// </summary>
    private static double Bool(bool value, double x, double y)
        => double.IsNaN(x) || double.IsNaN(y) ? double.NaN : value ? 1 : 0;
}

/// <summary>Extension methods operating on <see cref="Series"/> columns: averages, extremes, crosses and conditionals. Every one preserves length and propagates NaN.</summary>
public static class Ta
{
    /// <summary>Simple moving average of the last <paramref name="length"/> elements; NaN until a full, finite window is available.</summary>
    public static Series Sma(Series source, int length)
    {
        var values = Values(source);
        CheckLength(length);

        var result = NaNs(values.Length);
        var sum = 0d;
        var missing = 0;

        for (var i = 0; i < values.Length; i++)
        {
            // Running-window sum: the new element enters first, then the one that fell out leaves,
            // so the window holds exactly length elements once i >= length - 1. NaNs are counted
            // in missing instead of summed, so one NaN cannot poison the sum after it leaves the
            // window.
            Add(values[i], 1, ref sum, ref missing);
            if (i >= length)
                Add(values[i - length], -1, ref sum, ref missing);
            // Output only once the window is full and holds no NaN. For example, with length 3
            // over 1, 2, 3, 4 the results are NaN, NaN, 2, 3.
            if (i >= length - 1 && missing == 0)
                result[i] = sum / length;
        }
        return Series.Wrap(result);
    }

    /// <summary>Sum of the last <paramref name="length"/> elements; NaN when any element of the window is NaN.</summary>
    public static Series Sum(Series source, int length) => Sma(source, length) * length;

    /// <summary>Exponential moving average (alpha = 2/(length+1)). The first value is the SMA of <paramref name="length"/> elements; later values are recursive.
    /// An initial NaN is tolerated (the EMA starts after it). A NaN after the first value yields NaN at that element only.</summary>
    public static Series Ema(Series source, int length)
    {
        CheckLength(length);
        return Recursive(source, length, alpha: 2.0 / (length + 1));
    }

    /// <summary>Relative moving average (Wilder, alpha = 1/length), seeded by the SMA of the first <paramref name="length"/> elements.</summary>
    public static Series Rma(Series source, int length)
    {
        CheckLength(length);
        return Recursive(source, length, alpha: 1.0 / length);
    }

    /// <summary>Weighted moving average with weights <c>length, length-1, …, 1</c> (most recent highest), normalized by <c>length*(length+1)/2</c>; NaN until a full, finite window is available.</summary>
    public static Series Wma(Series source, int length)
    {
        var values = Values(source);
        CheckLength(length);
        var result = NaNs(values.Length);
        // Sum of the weights 1..length. For length 3 the weights are 3, 2, 1 and the divisor is 6.
        var divisor = length * (length + 1) / 2.0;

        for (var i = length - 1; i < values.Length; i++)
        {
            var sum = 0d;
            // Each window is recomputed from scratch, so a NaN anywhere in it makes the sum NaN
            // and the result stays NaN for every window that holds it, as the summary promises.
            for (var k = 0; k < length; k++)
                sum += values[i - k] * (length - k);   // most recent carries the highest weight
            result[i] = sum / divisor;
        }
        return Series.Wrap(result);
    }

    /// <summary>Population standard deviation of the last <paramref name="length"/> elements; NaN until a full, finite window is available.</summary>
    public static Series Stdev(Series source, int length)
    {
        var values = Values(source);
        // A window whose mean is NaN is skipped below, so a NaN inside the window never reaches
        // Math.Sqrt. The Sma call also validates length before the loop uses it.
        var mean = Sma(source, length).Values;
        var result = NaNs(values.Length);

        for (var i = length - 1; i < values.Length; i++)
        {
            if (double.IsNaN(mean[i]))
                continue;
            var sum = 0d;
            for (var k = i - length + 1; k <= i; k++)
                sum += (values[k] - mean[i]) * (values[k] - mean[i]);
            // Divides by length rather than length - 1, so this is the population deviation. For
            // 1, 2, 3 the mean is 2, the squared deviations sum to 2, and the result is sqrt(2/3),
            // about 0.816.
            result[i] = Math.Sqrt(sum / length);
        }
        return Series.Wrap(result);
    }

    /// <summary>Highest value of the last <paramref name="length"/> elements; NaN elements are skipped (NaN only when the window holds no value).</summary>
    public static Series Highest(Series source, int length) => Extreme(source, length, +1);

    /// <summary>Lowest value of the last <paramref name="length"/> elements; NaN elements are skipped (NaN only when the window holds no value).</summary>
    public static Series Lowest(Series source, int length) => Extreme(source, length, -1);

    /// <summary>The source change over <paramref name="length"/> elements: <c>source - source[length]</c> (0 when equal).</summary>
    public static Series Change(Series source, int length = 1)
    {
        CheckLength(length);
        // Shift(length) makes the first length elements NaN, so the change is NaN there. The
        // subtraction inherits the equal-length check of the operator.
        return source - source.Shift(length);
    }

    private static Series Extreme(Series source, int length, int sign)
    {
        var values = Values(source);
        CheckLength(length);
        var result = NaNs(values.Length);

        // The first length - 1 elements keep NaN from NaNs. A full window is required before any
        // extreme is reported, even though NaN elements inside the window are skipped.
        for (var i = length - 1; i < values.Length; i++)
        {
            var best = double.NaN;
            for (var k = i - length + 1; k <= i; k++)
            {
                if (double.IsNaN(values[k]))
                    continue;
                // The first non-NaN value in the window becomes the starting best. With sign > 0
                // strictly larger values replace it, otherwise strictly smaller ones do, so on a
                // tie the earlier value is kept.
                if (double.IsNaN(best) || (sign > 0 ? values[k] > best : values[k] < best))
                    best = values[k];
            }
            result[i] = best;
        }
        return Series.Wrap(result);
    }

    /// <summary>Rate of change in percent over <paramref name="length"/> elements: <c>100·(source - source[length])/source[length]</c>; NaN where the earlier value is 0 or undefined.</summary>
    public static Series Roc(Series source, int length)
    {
        CheckLength(length);
        var previous = source.Shift(length);
        // Divide, through the operator, turns a zero earlier value into NaN, and a NaN previous
        // value propagates. For example, going from 50 to 55 gives (5 / 50) * 100 = 10.
        return (source - previous) / previous * 100.0;
    }

    /// <summary>True where <paramref name="a"/> rises above <paramref name="b"/> after being at or below it (1/0; NaN where any input is undefined).</summary>
    public static Series CrossOver(Series a, Series b)
        => Cross(a, b, (x, y, px, py) => x > y && px <= py);

    /// <summary>True where <paramref name="a"/> rises above <paramref name="b"/> after being at or below it (1/0; NaN where any input is undefined).</summary>
    public static Series CrossOver(Series a, double b) => CrossOver(a, Series.Constant(a.Length, b));

    /// <summary>True where <paramref name="a"/> falls below <paramref name="b"/> after being at or above it (1/0; NaN where any input is undefined).</summary>
    public static Series CrossUnder(Series a, Series b)
        => Cross(a, b, (x, y, px, py) => x < y && px >= py);

    /// <summary>True where <paramref name="a"/> falls below <paramref name="b"/> after being at or above it (1/0; NaN where any input is undefined).</summary>
    public static Series CrossUnder(Series a, double b) => CrossUnder(a, Series.Constant(a.Length, b));

    /// <summary>True Range: <c>high-low</c> for the first element; afterwards the maximum of <c>high-low</c>, the distance from the high to the previous close and the distance from the low to the previous close.</summary>
    public static Series TrueRange(Series high, Series low, Series close)
    {
        Series.CheckLength(high, low);
        Series.CheckLength(high, close);
        var h = high.Values;
        var l = low.Values;
        var c = close.Values;
        var result = new double[h.Length];

        for (var i = 0; i < h.Length; i++)
        {
            var hl = h[i] - l[i];
            // Index 0 has no previous close. A NaN close at i - 1 also falls back to high - low,
            // instead of making the max undefined.
            var previousClose = i > 0 ? c[i - 1] : double.NaN;
            result[i] = double.IsNaN(previousClose)
                ? hl                                         // no previous close: high-low
                : Math.Max(hl, Math.Max(Math.Abs(h[i] - previousClose), Math.Abs(l[i] - previousClose)));
        }
        return Series.Wrap(result);
    }

    /// <summary>Average True Range: <see cref="TrueRange"/> smoothed with <see cref="Rma"/> over <paramref name="length"/> elements.</summary>
    public static Series Atr(Series high, Series low, Series close, int length)
        => Rma(TrueRange(high, low, close), length);

    /// <summary>Relative Strength Index (Wilder): <c>RSI = 100 - 100/(1+RS)</c> where <c>RS = Rma(gain)/Rma(loss)</c> of the element-to-element <see cref="Change(Series,int)"/> (gain/loss of the first element are NaN).
    /// Edge cases: loss = 0 gives 100; gain = 0 and loss > 0 gives 0. NaN until warmed up.</summary>
    public static Series Rsi(Series source, int length)
    {
        CheckLength(length);
        var change = Change(source);

        // Both gains and losses are non-negative, and NaN from the first, shifted element is
        // passed through unchanged, so Rma seeds after it.
        var gains = Rma(change.Select(x => double.IsNaN(x) ? x : Math.Max(x, 0)), length);
        var losses = Rma(change.Select(x => double.IsNaN(x) ? x : Math.Max(-x, 0)), length);

        // The check for d == 0 comes before the division, so zero losses give 100 rather than a
        // division by zero. If both u and d are 0, the result is also 100.
        return gains.Zip(losses, (u, d) => double.IsNaN(u) || double.IsNaN(d)
            ? double.NaN
            : d == 0 ? 100 : (u == 0 ? 0.0 : 100 - 100 / (1 + u / d)));
    }

    /// <summary>Volume-weighted average price: <c>Σ(source·volume)/Σvolume</c>, accumulated since the most recent element on which <paramref name="reset"/> is true.
    /// Elements with an undefined source or volume do not contribute; before any volume has accumulated the result is NaN.</summary>
    public static Series Vwap(Series source, Series volume, Series reset)
    {
        Series.CheckLength(source, volume);
        Series.CheckLength(source, reset);
        var sources = source.Values;
        var volumes = volume.Values;
        var result = NaNs(sources.Length);

        var sumSourceVolume = 0d;
        var sumVolume = 0d;

        for (var i = 0; i < sources.Length; i++)
        {
            // The reset is applied before this element's contribution, so the element on which
            // reset is true starts the new accumulation. A NaN reset counts as false.
            if (reset.IsTrue(i))
                sumSourceVolume = sumVolume = 0;

            if (!double.IsNaN(sources[i]) && !double.IsNaN(volumes[i]))
            {
                sumSourceVolume += sources[i] * volumes[i];
                sumVolume += volumes[i];
            }
            // The result stays NaN until positive volume has accumulated. This covers the case
            // after a reset, and zero or negative total volume also stays NaN rather than
            // dividing.
            if (sumVolume > 0)
                result[i] = sumSourceVolume / sumVolume;
        }
        return Series.Wrap(result);
    }

    /// <summary>Moving average convergence/divergence. Returns (<c>macd</c>, <c>signal</c>, <c>hist</c>) where the MACD line is the difference between two <see cref="Ema"/>s (<paramref name="fastLength"/> and <paramref name="slowLength"/>), the signal is the <see cref="Ema"/> of the MACD line over <paramref name="signalLength"/>, and the histogram is their difference.</summary>
    public static (Series Macd, Series Signal, Series Hist) Macd(Series source, int fastLength = 12, int slowLength = 26, int signalLength = 9)
    {
        // Both EMAs have the same length as the source, so the subtraction passes the length
        // check. The slower EMA is undefined for longer, so the MACD line is NaN until slowLength
        // elements have passed.
        var macd = Ema(source, fastLength) - Ema(source, slowLength);
        var signal = Ema(macd, signalLength);
        return (macd, signal, macd - signal);
    }

    /// <summary>Bollinger Bands: a <see cref="Sma"/> of <paramref name="length"/> elements with upper/lower bands <paramref name="multiplier"/>·<see cref="Stdev"/> away. Returns (<c>middle</c>, <c>upper</c>, <c>lower</c>).</summary>
    public static (Series Middle, Series Upper, Series Lower) BollingerBands(Series source, int length = 20, double multiplier = 2.0)
    {
        var middle = Sma(source, length);
        var deviation = Stdev(source, length) * multiplier;
        return (middle, middle + deviation, middle - deviation);
    }

    /// <summary>Stochastic oscillator: <c>100·(close - Lowest(low,length))/(Highest(high,length)-Lowest(low,length))</c>; NaN when the range is 0 and before warm-up.</summary>
    public static Series Stoch(Series close, Series high, Series low, int length)
    {
        var lowest = Lowest(low, length);
        // A flat range makes the denominator 0, and the division operator turns that into NaN
        // instead of infinity.
        return (close - lowest) / (Highest(high, length) - lowest) * 100.0;
    }

    /// <summary>Element-wise maximum of two equal-length series.</summary>
    public static Series Max(Series a, Series b) => a.Zip(b, Math.Max);

    /// <summary>Element-wise maximum with a constant.</summary>
    public static Series Max(Series a, double b) => a.Select(x => Math.Max(x, b));

    /// <summary>Element-wise minimum of two equal-length series.</summary>
    public static Series Min(Series a, Series b) => a.Zip(b, Math.Min);

    /// <summary>Element-wise minimum with a constant.</summary>
    public static Series Min(Series a, double b) => a.Select(x => Math.Min(x, b));

    /// <summary>Element-wise absolute value.</summary>
    public static Series Abs(Series source) => source.Select(Math.Abs);

    /// <summary>Replaces NaN with <paramref name="replacement"/> (0 by default); other elements are unchanged.</summary>
    public static Series Nz(Series source, double replacement = 0) => source.Select(x => double.IsNaN(x) ? replacement : x);

    /// <summary>Element-wise conditional: where <paramref name="condition"/> is non-zero the result comes from <paramref name="whenTrue"/>, where it is zero from <paramref name="whenFalse"/>; NaN where the condition is NaN.</summary>
    public static Series Iff(Series condition, Series whenTrue, Series whenFalse)
    {
        Series.CheckLength(condition, whenTrue);
        Series.CheckLength(condition, whenFalse);
        // The NaN test comes first because IsTrue treats NaN as false. Without it, a NaN condition
        // would take the whenFalse branch.
        return Series.Create(condition.Length, i => double.IsNaN(condition[i]) ? double.NaN : (condition.IsTrue(i) ? whenTrue[i] : whenFalse[i]));
    }

    /// <summary>Element-wise conditional with constant branches.</summary>
    public static Series Iff(Series condition, double whenTrue, double whenFalse)
        => Iff(condition, Series.Constant(condition.Length, whenTrue), Series.Constant(condition.Length, whenFalse));

    private static Series Recursive(Series source, int length, double alpha)
    {
        var values = Values(source);
        var seed = Sma(source, length).Values;
        var result = NaNs(values.Length);
        var previous = double.NaN;

        for (var i = 0; i < values.Length; i++)
        {
            // Seed phase: previous takes the SMA value at each element until one is defined, so
            // the first defined result equals the SMA. Once previous is a number this branch is
            // never entered again.
            if (double.IsNaN(previous))
            {
                // Before the first value: the result stays NaN until the SMA seed is defined.
                previous = seed[i];
            }
            else
            {
                // The continue skips writing result[i], so it stays NaN, and previous is not
                // updated. The next finite element resumes the recursion from the last defined
                // value.
                if (double.IsNaN(values[i]))
                    continue;            // a NaN after the seed leaves this element undefined
                // Standard exponential step. For example, with alpha = 0.5, previous = 10 and
                // value = 14, the new value is 12. Ema uses 2/(length+1) and Rma uses 1/length, so
                // for length 3 they give alpha 0.5 and about 0.333.
                previous = alpha * values[i] + (1 - alpha) * previous;
            }
            result[i] = previous;
        }
        return Series.Wrap(result);
    }

    private static Series Cross(Series a, Series b, Func<double, double, double, double, bool> test)
    {
        Series.CheckLength(a, b);
        var result = NaNs(a.Length);

        // Index 0 has no previous element, so it keeps NaN from NaNs. A NaN in any of the four
        // inputs leaves the element NaN rather than 0.
        for (var i = 1; i < a.Length; i++)
        {
            var x = a[i];
            var y = b[i];
            var px = a[i - 1];
            var py = b[i - 1];
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(px) || double.IsNaN(py))
                continue;
            result[i] = test(x, y, px, py) ? 1 : 0;
        }
        return Series.Wrap(result);
    }

    /// <summary>
    /// Adding (sign = 1) and removing (sign = -1) must be exact mirrors. A NaN changes only the
    /// missing count, and a finite value changes only the sum, which keeps the two in balance as
    /// the window slides.
    /// </summary>
    private static void Add(double value, int sign, ref double sum, ref int missing)
    {
        if (double.IsNaN(value))
            missing += sign;
        else
            sum += sign * value;
    }

    private static double[] Values(Series source)
    {
        ArgumentNullException.ThrowIfNull(source);
        return source.Values;
    }

    private static double[] NaNs(int length)
    {
        var values = new double[length];
        Array.Fill(values, double.NaN);
        return values;
    }

    /// <summary>
    /// This covers length only. Every Ta method that uses a window relies on length &gt;= 1, so
    /// that i - length + 1 stays within range and the divisors are non-zero.
    /// </summary>
    private static void CheckLength(int length)
    {
        if (length < 1)
            throw new ArgumentOutOfRangeException(nameof(length), length, "The length must be at least 1.");
    }
}
