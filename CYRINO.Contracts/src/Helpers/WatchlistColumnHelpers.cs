using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// The watchlist's visible-column rules, kept outside the control so the
/// disable-rather-than-hide decision and the fetch cost it controls can
/// be proven rather than inferred from a UI session.
/// </summary>
public static class WatchlistColumnHelpers
{
    /// <summary>
    /// The built-in columns in their default left-to-right order. Custom
    /// columns aren't among them; the default order puts them after these.
    /// </summary>
    public static readonly IReadOnlyList<WatchlistSortColumn> BuiltInColumns = [
        WatchlistSortColumn.Symbol,
        WatchlistSortColumn.Last,
        WatchlistSortColumn.ChangePercent,
        WatchlistSortColumn.Sparkline,
        WatchlistSortColumn.Bid,
        WatchlistSortColumn.Volume,
        WatchlistSortColumn.AverageVolume,
        WatchlistSortColumn.VolumeRate,
        WatchlistSortColumn.AverageVolumeRate,
        WatchlistSortColumn.MarketCap,
    ];

    /// <summary>
    /// Whether the broker can actually report what the column shows. A
    /// column whose data the broker never delivers would sit empty, so
    /// it's offered disabled instead.
    /// </summary>
    public static bool IsAvailable(
        WatchlistSortColumn column,
        BrokerCapabilities capabilities) =>
        column switch
        {
            WatchlistSortColumn.Volume or
            WatchlistSortColumn.AverageVolume or
            WatchlistSortColumn.VolumeRate or
            WatchlistSortColumn.AverageVolumeRate =>

                // The volume columns depend on the broker's trade tape.
                capabilities.HasFlag(BrokerCapabilities.TradeTape),

            // Market cap needs the broker's US equities coverage.
            WatchlistSortColumn.MarketCap =>

                capabilities.HasFlag(BrokerCapabilities.UsEquities),

            _ => true,
        };

    /// <summary>
    /// The derived figures the fetch has to carry: those a shown or
    /// sorted column needs. This form assumes every capability.
    /// </summary>
    public static QuoteExtras GetQuoteExtras(
        IReadOnlySet<WatchlistSortColumn> hidden,
        WatchlistSortColumn sortColumn) => GetQuoteExtras(
            hidden,
            sortColumn,
            (BrokerCapabilities)(-1));

    /// <summary>
    /// As above, leaving out what a column the broker can't feed would
    /// need.
    /// </summary>
    public static QuoteExtras GetQuoteExtras(
        IReadOnlySet<WatchlistSortColumn> hidden,
        WatchlistSortColumn sortColumn,
        BrokerCapabilities capabilities)
    {
        bool Needed(WatchlistSortColumn column) =>
            IsAvailable(column, capabilities) &&
            (!hidden.Contains(column) || sortColumn == column);

        var extras = QuoteExtras.None;

        // Both average columns read the same average-volume figure.
        if (Needed(WatchlistSortColumn.AverageVolume) ||
            Needed(WatchlistSortColumn.AverageVolumeRate))
            extras |= QuoteExtras.AverageVolume;

        if (Needed(WatchlistSortColumn.VolumeRate))
            extras |= QuoteExtras.VolumeRate;

        return extras;
    }

    /// <summary>
    /// A column can always be shown, but the last column showing can't be
    /// hidden.
    /// </summary>
    public static HashSet<WatchlistSortColumn> ResolveHidden(IEnumerable<WatchlistSortColumn> hidden, int shownCustomColumns)
    {
        HashSet<WatchlistSortColumn> result = [.. hidden.Where(BuiltInColumns.Contains)];
        if (shownCustomColumns == 0 && result.Count == BuiltInColumns.Count)
            result.Remove(BuiltInColumns[0]);
        return result;
    }

    public static bool CanToggle(bool isShown, int shownColumns) =>
        !isShown || shownColumns > 1;

    /// <summary>
    /// Whether a column's header sorts the rows. Every column but the
    /// symbol and the sparkline does.
    /// </summary>
    public static bool IsSortable(this WatchlistSortColumn column) =>
        column is not (WatchlistSortColumn.Symbol or WatchlistSortColumn.Sparkline);

    /// <summary>
    /// The key a column is settings- and menu-tracked under. Built-ins
    /// are keyed by their numeric value behind a prefix, a custom column
    /// by its id.
    /// </summary>
    public static string GetKey(
        WatchlistSortColumn column,
        string? customColumnId) =>
        column == WatchlistSortColumn.Custom
            ? customColumnId ?? string.Empty
            : BuiltInKeyPrefix + (int)column;

    /// <summary>
    /// The default order: the built-ins in their default order, then the
    /// custom columns in the order given.
    /// </summary>
    public static List<string> GetDefaultOrder(
        IEnumerable<string> customColumnIds)
    {
        var order = new List<string>();

        order.AddRange(BuiltInColumns.Select(x => GetKey(x, null)));
        order.AddRange(customColumnIds);

        return order;
    }

    /// <summary>
    /// The order the control should hold on to after a load: the saved
    /// one, restricted to columns that still exist, with any column it
    /// lacks inserted right after its predecessor in the default order,
    /// or first when it has none.
    /// </summary>
    public static List<string> ResolveOrder(
        IEnumerable<string> saved,
        IReadOnlyList<string> defaultOrder)
    {
        var valid = defaultOrder.ToHashSet();
        var order = (saved ?? []).Where(valid.Contains).Distinct().ToList();

        for (var i = 0; i < defaultOrder.Count; i++)
        {
            var key = defaultOrder[i];

            if (order.Contains(key))
                continue;

            var after = i > 0 ? order.IndexOf(defaultOrder[i - 1]) : -1;

            order.Insert(after + 1, key);
        }

        return order;
    }

    /// <summary>
    /// The order with a column moved one step in the direction of
    /// <paramref name="offset"/> (negative = toward the start). The move
    /// skips past columns that <paramref name="counts"/> rejects.
    /// </summary>
    public static List<string> Move(
        IReadOnlyList<string> order,
        string key,
        int offset,
        Func<string, bool>? counts = null)
    {
        var moved = order.ToList();
        var from = moved.IndexOf(key);

        if (from < 0 || offset == 0)
            return moved;

        var direction = Math.Sign(offset);
        var to = from + direction;

        while (to >= 0 && to < moved.Count && counts is not null && !counts(moved[to]))
            to += direction;

        if (to < 0 || to >= moved.Count)
            return moved;

        moved.RemoveAt(from);
        moved.Insert(to, key);

        return moved;
    }

    private const string BuiltInKeyPrefix = "#";
}
