/*
 * Collects per-tool startup timings for views and view models into a dictionary and turns them
 * into one summary line. Add creates an entry the first time a tool is seen, then raises the
 * count, total and max for either the view side or the view-model side. FormatWidgets sorts
 * entries by TotalMs, largest first, with the ordinal tool name as the tie-break, so equal totals
 * always come out in the same order.
 */
using System.Globalization;
using CYRINO.Contracts.Dtos.Startup;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class StartupTimingHelpers
{
    public static void Add(this IDictionary<WorkspaceTool, StartupWidgetTimingDto> timings, WorkspaceTool tool, bool isView, TimeSpan elapsed)
    {
        if (!timings.TryGetValue(tool, out var value))
            timings[tool] = value = new StartupWidgetTimingDto { Tool = tool };
        var ms = elapsed.TotalMilliseconds;
        if (isView) { value.Views++; value.ViewMs += ms; value.ViewMaxMs = Math.Max(value.ViewMaxMs, ms); }
        else { value.ViewModels++; value.ViewModelMs += ms; value.ViewModelMaxMs = Math.Max(value.ViewModelMaxMs, ms); }
    }

    public static string FormatWidgets(IEnumerable<StartupWidgetTimingDto> timings)
    {
        var parts = timings.OrderByDescending(x => x.TotalMs).ThenBy(x => x.Tool.ToString(), StringComparer.Ordinal)
            .Select(Format).ToList();
        // An empty input gives the literal "none" instead of an empty string.
        return parts.Count == 0 ? "none" : string.Join("; ", parts);
    }

    static string Format(StartupWidgetTimingDto x)
    {
        var result = $"{x.Tool} ×{x.ViewModels}: view models {Ms(x.ViewModelMs)} ms (max {Ms(x.ViewModelMaxMs)})";
        // The views part is left out when no view was timed, so a tool with only view models shows
        // just its first clause.
        return x.Views == 0 ? result : $"{result}, views {x.Views}: {Ms(x.ViewMs)} ms (max {Ms(x.ViewMaxMs)})";
    }

    /// <summary>
    /// Math.Round rounds midpoints to even here, so 2.5 gives "2" and 3.5 gives "4". The invariant
    /// culture keeps locale separators out of the text.
    /// </summary>
    public static string Ms(double ms) => Math.Round(ms).ToString("0", CultureInfo.InvariantCulture);
}
