using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

public static class KagiHelpers
{
   /// <summary>
   /// Kagi lines for a reversal amount in price: a line is extended while the close keeps moving
   /// its way, and a new one starts when the close turns back by at least the reversal. An amount
   /// that isn't positive gives no lines. <see cref="GetThickness"/> gives the thick parts of
   /// the lines built here.
   /// </summary>
   public static IReadOnlyList<BarDto> Build(IReadOnlyList<BarDto> bars, double reversal)
   {
      var result = new List<BarDto>();
      // Written as not greater than zero so a NaN reversal also yields nothing.
      if (bars.Count == 0 || !(reversal > 0) || !double.IsFinite(reversal))
         return result;

      var first = bars[0].Close;
      // Tolerance so that a move of exactly one reversal counts despite rounding.
      var epsilon = reversal * 1e-9;

      decimal volume = default;
      DateTimeOffset? last = default;
      foreach (var bar in bars)
      {
         var close = bar.Close;
         // Until the close has moved a full reversal from the first close there is no direction;
         // volume of those bars is gathered into the first line.
         if (result.Count == 0)
         {
            volume += bar.Volume;
            if (!(Math.Abs(close - first) < reversal - epsilon))
               result.Add(NewLine(bar, first, close, volume, ref last));
            continue;
         }

         var current = result[result.Count - 1];
         // A close that continues the line's direction extends it; a rising line with Close equal
         // to Open counts as falling.
         if (current.Close > current.Open ? close >= current.Close : close <= current.Close)
         {
            Extend(current, close);
            current.Volume += bar.Volume;
         }
         else if (Math.Abs(current.Close - close) >= reversal - epsilon)
            result.Add(NewLine(bar, current.Close, close, bar.Volume, ref last));
         else
            current.Volume += bar.Volume;
      }

      // The shown code doesn't say what KeepLatest drops; the lines are returned after it.
      return ChartBarStyleHelpers.KeepLatest(result);
   }

   /// <summary>
   /// Per line, the direction in force when it starts and, where it breaks the shoulder two lines
   /// back, the price at which it changes thickness; the first line has no shoulder, so the second
   /// compares with the first line's open.
   /// </summary>
   public static IReadOnlyList<(bool Rising, double? Shoulder)> GetThickness(IReadOnlyList<BarDto> lines)
   {
      var result = new (bool Rising, double? Shoulder)[lines.Count];
      var rising = false;
      for (var i = 0; i < lines.Count; i++)
      {
         var line = lines[i];
         var lineRising = line.Close > line.Open;
         if (i == 0)
         {
            rising = lineRising;
            result[i] = (rising, null);
            continue;
         }

         var shoulder = i == 1 ? lines[0].Open : lines[i - 2].Close;
         // The direction before this line's change is recorded, the new one applies from the next
         // line.
         var polarity = rising;
         double? thickness = null;
         if (lineRising && !rising && line.Close > shoulder)
         {
            thickness = shoulder;
            rising = true;
         }
         else if (!lineRising && rising && line.Close < shoulder)
         {
            thickness = shoulder;
            rising = false;
         }

         result[i] = (polarity, thickness);
      }

      return result;
   }

   private static BarDto NewLine(BarDto bar, double open, double close, decimal volume, ref DateTimeOffset? last)
      => new()
      {
         Time = ChartBarStyleHelpers.NextTime(bar.Time, ref last),
         Open = open,
         High = Math.Max(open, close),
         Low = Math.Min(open, close),
         Close = close,
         Volume = volume
      };

   private static void Extend(BarDto line, double close)
   {
      line.Close = close;
      line.High = Math.Max(line.Open, close);
      line.Low = Math.Min(line.Open, close);
   }
}
