using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>Rules for the data sources a widget may merge, shared by the IBKR and News pickers.</summary>
public static class WidgetSourceHelpers
{
    /// <summary>A broker the app is or would be connected to. Not a service: <see cref="WidgetSourceDto.Broker" /> is set so the picker draws its logo.</summary>
    public static WidgetSourceDto CreateBroker(BrokerKind broker, bool isAvailable, bool isRequired = false, string? unavailableReason = null) => new()
    {
        Id = "ibkr",
        Name = BrokerCapabilityHelpers.GetBrokerName(broker),
        Kind = WidgetSourceKind.Broker,
        Broker = broker,
        IsAvailable = isAvailable,
        UnavailableReason = isAvailable ? null : unavailableReason ?? GetNotConnectedText(broker),
        IsRequired = isRequired,
        RequiredReason = isRequired ? "Always on: the widget's prices and contracts come from it" : null
    };

    /// <summary>Same wording everywhere a broker picker shows this.</summary>
    public static string GetNotConnectedText(BrokerKind broker) => $"Not connected to {BrokerCapabilityHelpers.GetBrokerName(broker)}";

    /// <summary>In-app feeds. <see cref="WidgetSourceDto.IsAvailable" /> reflects Settings so the picker states that instead of pretending nothing was published.</summary>
    public static WidgetSourceDto CreateFeeds(bool isAvailable) => new()
    {
        Id = "lt",
        Name = "App feeds",
        Kind = WidgetSourceKind.Provider,
        IsAvailable = isAvailable,
        UnavailableReason = isAvailable ? null : "Turned off in Settings › Widgets › News"
    };

    /// <summary>X. <paramref name="isAvailable" /> is whether an account is connected.</summary>
    public static WidgetSourceDto CreateX(bool isAvailable) => new()
    {
        Id = "x",
        Name = "X",
        Kind = WidgetSourceKind.Provider,
        IsAvailable = isAvailable,
        UnavailableReason = isAvailable ? null : "X isn't connected (Settings › Widgets › News › X accounts)"
    };

    /// <summary>
    /// SEC EDGAR's company filings search. Never unavailable: EDGAR is free and keyless, so marking it would
    /// only disable a choice that works.
    /// </summary>
    public static WidgetSourceDto CreateSecEdgar() => new()
    {
        Id = "sec",
        Name = "SEC EDGAR",
        Kind = WidgetSourceKind.Provider
    };

    /// <summary>
    /// Nasdaq's economic calendar. Never unavailable: it needs no key and has no app-side account to sign in to.
    /// </summary>
    public static WidgetSourceDto CreateNasdaqEconomicEvents() => new()
    {
        Id = "nasdaq-economic",
        Name = "Nasdaq economic events",
        Kind = WidgetSourceKind.Provider
    };

    /// <summary>
    /// What a checkbox press selects, shared so the IBKR and News pickers apply the same rule. Required
    /// sources stay on regardless of the event.
    /// </summary>
    public static List<string> Toggle(IReadOnlyList<WidgetSourceDto> sources, IReadOnlyCollection<string> selected, string id, bool on) =>
    [
        .. sources.Where(x => x.IsRequired || (x.Id == id ? on : selected.Contains(x.Id))).Select(x => x.Id)
    ];

    /// <summary>
    /// What a picker starts from before a widget has saved its own: Default mode follows the app setting, so it
    /// starts from nothing here, while any other mode starts from the broker.
    /// </summary>
    public static IReadOnlyList<WidgetSourceDto> GetDefaultSources(WidgetSourceMode mode, BrokerKind broker, bool brokerAvailable) => mode switch
    {
        WidgetSourceMode.DefaultBroker => [],
        _ => [CreateBroker(broker, brokerAvailable)]
    };

    /// <summary>
    /// What a picker shows as selected. Whatever the widget saved wins; otherwise the caller's defaults,
    /// so a widget's current data and its settings page never disagree. An older Multiple choice read through Single mode keeps its first source,
    /// in <paramref name="sources" /> order, rather than silently dropping everything.
    /// </summary>
    public static List<string> LoadSelection(IReadOnlyList<WidgetSourceDto> sources, IEnumerable<string>? saved, WidgetSourceMode mode, IReadOnlyList<string> defaults)
    {
        return mode switch
        {
            WidgetSourceMode.DefaultBroker => [],
            _ when saved is null => [.. defaults],
            _ => Resolve(sources, saved.ToHashSet(StringComparer.Ordinal), mode, defaults)
        };

        static List<string> Resolve(IReadOnlyList<WidgetSourceDto> sources, HashSet<string> ids, WidgetSourceMode mode, IReadOnlyList<string> defaults)
        {
            if (mode == WidgetSourceMode.Multiple)
            {
                // Required sources are added back even if the saved list left them out, and saved
                // ids no longer in sources are dropped.
                return [.. sources.Where(x => x.IsRequired || ids.Contains(x.Id)).Select(x => x.Id)];
            }

            // Matched ids follow sources order, not saved order, so with saved ["x", "ibkr"] and
            // the broker listed first, Single mode keeps "ibkr".
            List<string> matched = [.. sources.Where(x => ids.Contains(x.Id)).Select(x => x.Id)];

            // Saved ids that no longer name any source fall back to the defaults instead of
            // leaving Single mode empty.
            return matched.Count > 0 ? [matched[0]] : [.. defaults];
        }
    }

    /// <summary>
    /// What a picker stores, shared so the IBKR and News pickers can't drift apart. A selection that matches the
    /// owner's defaults stores <c>null</c>, overriding nothing, which follows a later settings change.
    /// </summary>
    public static List<string>? SaveSelection(IReadOnlyCollection<string> selected, IReadOnlyCollection<string> defaults)
    {
        // Comparison ignores order and duplicates: ["x","lt"] against defaults ["lt","x"] stores
        // null, so the widget keeps following the defaults.
        return selected.ToHashSet(StringComparer.Ordinal).SetEquals(defaults)
            ? null
            : [.. selected];
    }

    /// <summary>What a collapsed picker shows for n selected sources; <c>null</c> when that's at most one.</summary>
    public static string? GetExtraBadge(int selectedCount) => selectedCount > 1 ? $"+{selectedCount - 1}" : null;

    /// <summary>
    /// What the collapsed picker points at, with each unavailable row's own reason beside its name.
    /// </summary>
    public static string GetToolTip(IReadOnlyList<WidgetSourceDto> sources, IReadOnlyCollection<string> selected, WidgetSourceMode mode)
    {
        // Names follow sources order; a selected id with no matching source is not shown and does
        // not count toward the empty case.
        List<string> names = [.. sources.Where(x => selected.Contains(x.Id))
            .Select(x => x.IsAvailable || string.IsNullOrEmpty(x.UnavailableReason) ? x.Name : $"{x.Name} ({x.UnavailableReason})")];

        if (names.Count == 0)
        {
            return "No source turned on";
        }

        // Single mode names only the first selected source even if more ids are selected.
        return mode switch
        {
            WidgetSourceMode.Multiple => $"Sources: {string.Join(", ", names)}",
            _ => $"Data from {names[0]}"
        };
    }
}
