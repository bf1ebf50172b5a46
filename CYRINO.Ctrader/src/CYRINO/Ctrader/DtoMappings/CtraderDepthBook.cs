using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ctrader.DtoMappings;

/// <summary>
/// Book state for a cTrader depth subscription. The protocol only names the quotes it adds
/// or deletes, so each side's levels are rebuilt from the quotes and diffed against the
/// previous ladder.
/// </summary>
public sealed class CtraderDepthBook(int rows)
{
    /// <summary>
    /// Quotes are keyed by id. A level is the sum of quote sizes at one price.
    /// </summary>
    private readonly Dictionary<ulong, (bool IsBid, double Price, decimal Size)> _quotes = new();
    private List<OrderBookLevelDto> _bids = [];
    private List<OrderBookLevelDto> _asks = [];

    /// <summary>
    /// A row count below one is raised to one.
    /// </summary>
    public int Rows { get; } = Math.Max(1, rows);

    /// <summary>
    /// A quote without a bid is treated as an ask.
    /// </summary>
    internal IReadOnlyList<MarketDepthUpdateDto> Apply(ProtoOADepthEvent depth) => Apply(
        depth.NewQuotes.Select(x => (x.Id, x.HasBid, x.HasBid ? x.Bid : x.Ask, x.Size)).ToList(),
        depth.DeletedQuotes);

    /// <summary>
    /// Returns the positional updates for both sides of the ladder.
    /// </summary>
    public IReadOnlyList<MarketDepthUpdateDto> Apply(
        IReadOnlyList<(ulong Id, bool HasBid, ulong Price, ulong Size)> added,
        IEnumerable<ulong> deleted)
    {
        // Deletions run before additions, so an id both deleted and added in one event ends up
        // present.
        foreach (ulong id in deleted) _quotes.Remove(id);

        foreach ((ulong id, bool hasBid, ulong price, ulong size) in added)
        {
            // Quotes with a zero price are never stored, so they never form a level.
            if (price == 0) continue;
            // A repeated id replaces the earlier quote, possibly moving it to another side or
            // price.
            _quotes[id] = (hasBid, CtraderUnits.ToPrice(price), CtraderUnits.ToUnits(size));
        }

        List<OrderBookLevelDto> bids = GetSide(isBid: true);
        List<OrderBookLevelDto> asks = GetSide(isBid: false);

        var updates = new List<MarketDepthUpdateDto>();
        // Bids sort price-descending and asks ascending, so "position" is comparable across a
        // snapshot and an update regardless of the side.
        Diff(_bids, bids, MarketDepthSide.Bid, updates);
        Diff(_asks, asks, MarketDepthSide.Ask, updates);

        // Stored only after diffing, because Diff compares against the previous ladder.
        _bids = bids;
        _asks = asks;
        return updates;
    }

    /// <summary>
    /// Copies the lists, so callers cannot alter the stored ladder.
    /// </summary>
    public OrderBookDto GetBook() => new()
    {
        Bids = [.. _bids],
        Asks = [.. _asks]
    };

    private List<OrderBookLevelDto> GetSide(bool isBid)
    {
        var levels = _quotes.Values
            .Where(x => x.IsBid == isBid)
            .GroupBy(x => x.Price)
            .Select(x => new OrderBookLevelDto
            {
                Price = x.Key,
                Size = x.Sum(q => q.Size)
            });

        // Only the best Rows levels per side are kept. A deeper level can appear as New when a
        // better one goes away.
        return (isBid
                ? levels.OrderByDescending(x => x.Price)
                : levels.OrderBy(x => x.Price))
            .Take(Rows)
            .ToList();
    }

    private static void Diff(
        List<OrderBookLevelDto> before,
        List<OrderBookLevelDto> after,
        MarketDepthSide side,
        List<MarketDepthUpdateDto> updates)
    {
        // Positions on both ladders become Update when price or size changed. Extra ones become
        // New, and missing ones become Delete. For example, going from 3 levels to 5 gives up to
        // three Updates plus New at positions 3 and 4.
        int common = Math.Min(before.Count, after.Count);
        for (int i = 0; i < common; i++)
        {
            if (before[i].Price != after[i].Price || before[i].Size != after[i].Size)
            {
                updates.Add(Row(i, MarketDepthOperation.Update, side, after[i]));
            }
        }

        for (int i = common; i < after.Count; i++)
        {
            updates.Add(Row(i, MarketDepthOperation.Insert, side, after[i]));
        }

        // Deleting from the highest position down keeps the rest of the ladder's positions
        // valid while subscribers apply them in order.
        for (int i = before.Count - 1; i >= after.Count; i--)
        {
            updates.Add(new MarketDepthUpdateDto
            {
                Position = i,
                Operation = MarketDepthOperation.Delete,
                Side = side
            });
        }
    }

    private static MarketDepthUpdateDto Row(
        int position,
        MarketDepthOperation operation,
        MarketDepthSide side,
        OrderBookLevelDto level) => new()
        {
            Position = position,
            Operation = operation,
            Side = side,
            Price = level.Price,
            Size = level.Size
        };
}
