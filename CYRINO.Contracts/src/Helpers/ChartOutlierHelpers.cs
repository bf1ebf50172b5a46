using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

public static class ChartOutlierHelpers
{
  /// <summary>
  /// Computes the high/low used for a bar's wick after any outlier trim.
  /// The neighbours are estimated from their candle bodies, ignoring wicks.
  /// </summary>
  public static (double High, double Low) GetTrimmedRange(IReadOnlyList<BarDto> bars, int index)
  {
    var bar = bars[index];
    var (neighbourHigh, neighbourLow) = GetNeighbourBodies(bars, index);
    const double minimumGap = 0.001;
    var minimumDistance = minimumGap * Math.Abs(bar.Close);
    var highAdjacent = 3 * minimumDistance;

    // Fast path: wicks within three minimum gaps of the neighbouring bodies are kept. At close 100
    // the gap is 0.1, so up to 0.3 is allowed.
    if (bar.High - neighbourHigh <= highAdjacent && neighbourLow - bar.Low <= highAdjacent)
    {
      return (bar.High, bar.Low);
    }

    if (GetTypicalRange(bars, index) is not { } typicalRange)
    {
      return (bar.High, bar.Low);
    }

    // The floor keeps a run of flat bars from making the scale zero and trimming every wick.
    var scale = Math.Max(typicalRange, minimumDistance);
    // Reached only when close is zero and all reference bars are flat, where no threshold can be
    // formed.
    if (scale <= 0)
    {
      return (bar.High, bar.Low);
    }

    // A wick more than three scales beyond the neighbour bodies is cut back to one scale; e.g.
    // scale 2 cuts a wick 7 past the bodies down to 2.
    var trimmedRange = 3 * scale;
    return (
      bar.High - neighbourHigh > trimmedRange ? neighbourHigh + scale : bar.High,
      neighbourLow - bar.Low > trimmedRange ? neighbourLow - scale : bar.Low);
  }

  /// <summary>
  /// Returns a copy of bars with abnormally long wicks trimmed down towards the
  /// surrounding structure. Bars with normal wicks are returned unchanged.
  /// </summary>
  public static IReadOnlyList<BarDto> Clean(
    IReadOnlyList<BarDto> bars,
    IReadOnlyList<BarDto>? previousBars = null,
    IReadOnlyList<BarDto>? previousCleaned = null)
  {
    var reusableCount = GetReusableCount(bars, previousBars, previousCleaned);
    List<BarDto>? cleaned = null;

    for (var i = 0; i < bars.Count; i++)
    {
      // Incremental refreshes re-load overlapping tail rows. Those rows may
      // be trimmed using a future neighbour, which would affect an already
      // cached bar if we trimmed the incremental slice independently.
      var bar = i < reusableCount ? previousCleaned![i] : Trim(bars, i);

      // The copy is made only on the first trimmed or reused bar that differs from the input, so
      // an untouched series returns the original list with no allocation.
      if (cleaned is null && !ReferenceEquals(bar, bars[i]))
      {
        cleaned = new List<BarDto>(bars.Count);
        for (var j = 0; j < i; j++)
        {
          cleaned.Add(bars[j]);
        }
      }

      cleaned?.Add(bar);
    }

    return cleaned ?? bars;
  }

  /// <summary>
  /// Whether a live price sits far outside the bar's immediate neighbours,
  /// meaning the active bar would be fed a bad tick. Uses the same
  /// body-based thresholds as <see cref="GetTrimmedRange"/>, but only
  /// requires a minimal amount of surrounding data.
  /// </summary>
  public static bool IsOutlierPrice(IReadOnlyList<BarDto> bars, double price)
  {
    const int minimumBarsForOutliers = 5;
    if (bars.Count < minimumBarsForOutliers)
    {
      return false;
    }

    var latest = bars[^1];
    var previous = bars[^2];
    var bodyHigh = Math.Max(BodyHigh(latest), BodyHigh(previous));
    var bodyLow = Math.Min(BodyLow(latest), BodyLow(previous));
    const double minimumGap = 0.001;
    var minimumDistance = minimumGap * Math.Abs(latest.Close);
    var maximumTickDistance = 3 * minimumDistance;

    // Same three-minimum-gap band as GetTrimmedRange, measured against the last two bodies.
    if (price - bodyHigh <= maximumTickDistance && bodyLow - price <= maximumTickDistance)
    {
      return false;
    }

    const int referenceBarCount = 10;
    // Excludes the newest bar so a reference window of up to ten earlier bars reflects settled
    // ranges.
    var referenceCount = Math.Min(referenceBarCount, bars.Count - 1);
    Span<double> ranges = stackalloc double[referenceCount];
    for (var offset = 0; offset < referenceCount; offset++)
    {
      ranges[offset] = Range(bars[^(offset + 2)]);
    }

    var typicalRange = Median(ranges);
    var scale = Math.Max(typicalRange, minimumDistance);
    const double typicalRangeMultiplier = 3;
    var maximumDistance = typicalRangeMultiplier * scale;

    return scale > 0 && (price - bodyHigh > maximumDistance || bodyLow - price > maximumDistance);
  }

  /// <summary>
  /// Produces a trimmed copy of one bar, reusing the same instance when the
  /// wick already fits within its neighbours and typical range.
  /// </summary>
  private static BarDto Trim(IReadOnlyList<BarDto> bars, int index)
  {
    var bar = bars[index];
    var (high, low) = GetTrimmedRange(bars, index);
    return high != bar.High || low != bar.Low
      ? new BarDto
      {
        Time = bar.Time,
        Open = bar.Open,
        High = high,
        Low = low,
        Close = bar.Close,
        Volume = bar.Volume,
      }
      : bar;
  }

  /// <summary>
  /// Returns how many leading bars are unchanged and old enough to not use
  /// any future neighbours.
  /// </summary>
  private static int GetReusableCount(
    IReadOnlyList<BarDto> bars,
    IReadOnlyList<BarDto>? previousBars,
    IReadOnlyList<BarDto>? previousCleaned)
  {
    // Reuse needs the cached lists to line up one to one and the new list to be at least as long;
    // otherwise everything is trimmed afresh.
    if (previousBars is null || previousCleaned is null ||
        previousCleaned.Count != previousBars.Count || bars.Count < previousBars.Count)
    {
      return 0;
    }

    var unchangedCount = 0;
    // Unchanged means the same instance, not equal values, so a reloaded row with identical prices
    // still stops the run.
    while (unchangedCount < previousBars.Count &&
           ReferenceEquals(bars[unchangedCount], previousBars[unchangedCount]))
    {
      unchangedCount++;
    }

    const int referenceBarCount = 10;
    // A bar's trim can look up to ten bars ahead through the typical range, so the last ten
    // unchanged bars are recomputed in case new bars now fall inside their window.
    return Math.Max(0, unchangedCount - referenceBarCount);
  }

  /// <summary>
  /// The bounds spanned by the candle bodies of a bar and its immediate
  /// neighbours; wicks are ignored as they may themselves be outliers.
  /// </summary>
  private static (double High, double Low) GetNeighbourBodies(
    IReadOnlyList<BarDto> bars,
    int index)
  {
    // Start at the extreme sentinels so the first bar found sets both bounds; the bar itself is
    // always in range.
    var high = double.MinValue;
    var low = double.MaxValue;
    for (var offset = index - 1; offset <= index + 1; offset++)
    {
      if (offset < 0 || offset >= bars.Count)
      {
        continue;
      }

      high = Math.Max(high, BodyHigh(bars[offset]));
      low = Math.Min(low, BodyLow(bars[offset]));
    }

    return (high, low);
  }

  /// <summary>
  /// The median range of up to ten bars either side of a bar, excluding the
  /// bar itself and any missing neighbours. Bodies and wicks are included.
  /// </summary>
  private static double? GetTypicalRange(IReadOnlyList<BarDto> bars, int index)
  {
    const int referenceBarCount = 10;
    var start = Math.Max(0, index - referenceBarCount);
    var end = Math.Min(bars.Count - 1, index + referenceBarCount);
    // Sized for every index in the window except the bar itself; an interior bar gets twenty
    // slots, so the count reaches the full array length.
    var ranges = new double[end - start];
    var count = 0;

    for (var offset = start; offset <= end; offset++)
    {
      if (offset != index)
      {
        ranges[count++] = Range(bars[offset]);
      }
    }

    // Fewer than four reference ranges gives no reliable median, so the caller leaves the bar
    // untouched.
    return count < 4 ? null : Median(ranges);
  }

  private static double Median(Span<double> values)
  {
    // Sorts the caller's span in place.
    values.Sort();
    var middle = values.Length / 2;
    return values.Length % 2 == 1
      ? values[middle]
      : (values[middle - 1] + values[middle]) / 2;
  }

  private static double Range(BarDto bar) => bar.High - bar.Low;

  private static double BodyHigh(BarDto bar) => Math.Max(bar.Open, bar.Close);

  private static double BodyLow(BarDto bar) => Math.Min(bar.Open, bar.Close);
}
