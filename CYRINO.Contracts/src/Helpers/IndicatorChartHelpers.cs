/*
 * Computes the height and vertical scale of indicator panes and picks the plots, names and colours
 * shown in their legends. GetPaneScale uses GetRange to measure a window of bars, then pads the
 * result or replaces it with the result's fixed ScaleMin and ScaleMax. ApplyPlotColors changes the
 * plot objects it is given in place. GetLegendPlots uses HasLegendValue to choose which plots get
 * a legend row.
 */
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class IndicatorChartHelpers
{
   /// <summary>
   /// Each pane gets 60% of the height shared among the panes, but never more than 20%: a height of
   /// 500 with 2 panes gives min(100, 150) = 100, and with 5 panes gives min(100, 60) = 60.
   /// </summary>
   public static double GetPaneHeight(double height, int paneCount)
   {
      if (paneCount <= 0 || height <= 0.0)
         return 0.0;

      return Math.Min(height * 0.20, height * 0.60 / paneCount);
   }

   /// <summary>
   /// Scans bar indices from start up to end, excluding end, clamped to 0 and to each series'
   /// length. Non-finite values are skipped, and the result is null when no finite value was seen.
   /// </summary>
   public static (double Min, double Max)? GetRange(IEnumerable<IndicatorPlotDto> plots, int start, int end)
   {
      var min = double.PositiveInfinity;
      var max = double.NegativeInfinity;
      void Add(double value)
      {
         if (!double.IsFinite(value))
            return;

         min = Math.Min(min, value);
         max = Math.Max(max, value);
      }

      foreach (var plot in plots)
      {
         switch (plot.Kind)
         {
         // A level counts only as its one value, and its Values are not read.
         case IndicatorPlotKind.Level:
            Add(plot.Level);
            continue;
         // Zero is added so the histogram's baseline stays in view; break then falls through to
         // scan its values.
         case IndicatorPlotKind.Histogram:
            Add(0.0);
            break;
         case IndicatorPlotKind.Markers:
            continue;
         }

         var stop = Math.Min(end, plot.Values.Length);
         for (var i = Math.Max(0, start); i < stop; i++)
         {
            Add(plot.Values[i]);
            // The second series is read only where the index is inside its own length.
            if (plot.Values2 is not null && i < plot.Values2.Length)
               Add(plot.Values2[i]);
         }
      }

      // min <= max holds only after Add has taken at least one finite value.
      return min <= max ? new ValueTuple<double, double>(min, max) : null;
   }

   /// <summary>
   /// A data range of 10 to 60 gets an 8% margin of 4, giving (6, 64), but only on a side without a
   /// fixed scale. A flat range of 200 to 200 is padded by max(2, 0.5) = 2 to (198, 202). Both data
   /// sides missing gives 0 to 1.
   /// </summary>
   public static (double Min, double Max) GetPaneScale(IndicatorResultDto result, int start, int end)
   {
      var range = GetRange(result.Plots, start, end);
      var min = result.ScaleMin ?? range?.Min ?? 0.0;
      var max = result.ScaleMax ?? range?.Max ?? 1.0;
      if (max <= min)
      {
         var pad = Math.Max(Math.Abs(min) * 0.01, 0.5);
         return (min - pad, max + pad);
      }

      var margin = (max - min) * 0.08;
      return (result.ScaleMin ?? min - margin, result.ScaleMax ?? max + margin);
   }

   /// <summary>
   /// Copies every field listed here, so Plots keeps the value a new DTO starts with.
   /// </summary>
   public static IndicatorResultDto WithoutPlots(IndicatorResultDto result)
      => new()
      {
         InstanceId = result.InstanceId,
         DefinitionId = result.DefinitionId,
         Label = result.Label,
         Pane = result.Pane,
         IsVisible = result.IsVisible,
         ScaleMin = result.ScaleMin,
         ScaleMax = result.ScaleMax,
         Decimals = result.Decimals,
         Error = result.Error
      };

   /// <summary>Gives each of the <paramref name="plots"/> named in <paramref name="colors"/> that colour and drops its per-bar colours.</summary>
   public static void ApplyPlotColors(IEnumerable<IndicatorPlotDto> plots, IReadOnlyDictionary<string, uint> colors)
   {
      if (colors is null || colors.Count == 0)
         return;
      foreach (var plot in plots)
         if (colors.TryGetValue(plot.Name, out var color))
         {
            plot.Color = color;
            plot.BarColors = null;
         }
   }

   public static uint GetLegendColor(IndicatorPlotDto plot, int index)
   {
      var colors = plot.BarColors;
      // A per-bar colour is used only for a valid index, and the OR sets the top eight bits in
      // either case.
      return (colors is not null && index >= 0 && index < colors.Length ? colors[index] : plot.Color) | 0xFF000000u;
   }

   /// <summary>Whether a plot reads as one (or a few) coloured values to put in the legend, as opposed to shapes that only draw on the chart.</summary>
   public static bool HasLegendValue(IndicatorPlotDto plot)
      => plot.Kind is IndicatorPlotKind.Line or IndicatorPlotKind.Histogram or IndicatorPlotKind.Band;

   /// <summary>The plots that get a legend row, each with the name to draw in it: null for the only one and for one without a name.</summary>
   public static IReadOnlyList<(IndicatorPlotDto Plot, string Name)> GetLegendPlots(IEnumerable<IndicatorPlotDto> plots)
   {
      // Names appear only when more than one plot has a legend value, so a lone RSI line gets
      // null.
      var values = plots.Where(HasLegendValue).ToList();
      var named = values.Count > 1;
      return values.Select(x => (x, named && !string.IsNullOrWhiteSpace(x.Name) ? x.Name : null)).ToList();
   }
}
