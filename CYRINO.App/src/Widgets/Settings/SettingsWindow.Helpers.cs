using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Settings;

/// <summary>
/// One broker in the connection-profile broker dropdown. A named record so the popup can be
/// styled and so the name/value pairing isn't a bare tuple you have to remember the order of.
/// </summary>
/// <param name="Kind">The broker.</param>
/// <param name="Name">The display name shown in the dropdown.</param>
public sealed record BrokerOption(BrokerKind Kind, string Name)
{
    /// <summary>
    /// The dropdown shows ToString when no item template is set, so this is the visible text.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>
/// One option in the image chart's "Live updates" dropdown.
///
/// The label and the mode stay paired in one record so they're referenced together.
/// </summary>
/// <param name="Mode">The live-update mode.</param>
/// <param name="Label">The text shown in the dropdown.</param>
public sealed record ChartLiveUpdateOption(ChartLiveUpdateMode Mode, string Label)
{
    /// <summary>Every mode, in the order the dropdown shows them.</summary>
    public static IReadOnlyList<ChartLiveUpdateOption> All { get; } =
    [
        new(ChartLiveUpdateMode.Auto, "5-second bars"),
        new(ChartLiveUpdateMode.Quotes, "Every trade (quotes)"),
        new(ChartLiveUpdateMode.QuotesThrottled, "Every trade (quotes), throttled redraw"),
        new(ChartLiveUpdateMode.TickByTick, "Every trade (tick-by-tick)"),
        new(ChartLiveUpdateMode.TickByTickThrottled, "Every trade (tick-by-tick), throttled redraw"),
    ];

    /// <summary>
    /// The dropdown shows ToString when no item template is set, so the possibly relabelled Label
    /// is what you see.
    /// </summary>
    public override string ToString() => Label;

    /// <summary>The option for a mode among all modes; the dropdown's displayed subset
    /// uses <see cref="GetOffered"/> instead.</summary>
    /// <param name="mode">The live-update mode.</param>
    /// <returns>The matching option (falls back to the first).</returns>
    public static ChartLiveUpdateOption Find(ChartLiveUpdateMode mode)
        => All.FirstOrDefault(x => x.Mode == mode) ?? All[0];

    /// <summary>
    /// The options to OFFER in the dropdown: every mode this broker can serve, plus the mode you're on when it's one this
    /// broker can't serve (kept, labelled, so it shows as selected rather than vanishing out from under you).
    /// </summary>
    /// <param name="capabilities">The broker's capabilities.</param>
    /// <param name="keep">The mode to keep even when unavailable (the currently-selected one), or null for a first display.</param>
    public static IReadOnlyList<ChartLiveUpdateOption> GetOffered(BrokerCapabilities capabilities, ChartLiveUpdateMode? keep = null)
    {
        var offered = new List<ChartLiveUpdateOption>();
        // Keeps the order of All, so offered modes appear in the same order as the full list. A
        // null keep never equals a mode, so a first display lists only the modes this broker can
        // serve. The kept mode is relabelled with the source actually used instead. When no source
        // name is found, the label says "bars".
        offered.AddRange(All.Where(x => ChartLiveUpdateHelpers.IsAvailable(x.Mode, capabilities) || x.Mode == keep)
                            .Select(x => ChartLiveUpdateHelpers.IsAvailable(x.Mode, capabilities)
                                ? x
                                : x with { Label = $"{x.Label} (not with this broker: "
                                                   + $"{ChartLiveUpdateHelpers.GetSourceName(ChartLiveUpdateHelpers.GetEffectiveMode(x.Mode, capabilities)) ?? "bars"} instead)" }));
        // Returns a read-only wrapper, so callers can't cast it back to a List and add or remove
        // offered modes.
        return offered.AsReadOnly();
    }

    /// <summary>The currently-selected option among an offered list (falls back to the first). As
    /// <see cref="Find(ChartLiveUpdateMode)"/> but for the capability-filtered subset the dropdown actually shows - the
    /// subset drops modes the broker can't serve and may relabel the kept one, so it is searched by mode.</summary>
    /// <param name="offered">The list returned by <see cref="GetOffered"/>.</param>
    /// <param name="mode">The live-update mode to find.</param>
    /// <returns>The matching offered option (falls back to the first).</returns>
    public static ChartLiveUpdateOption Find(IReadOnlyList<ChartLiveUpdateOption> offered, ChartLiveUpdateMode mode)
        => offered.FirstOrDefault(x => x.Mode == mode) ?? offered[0];
}
