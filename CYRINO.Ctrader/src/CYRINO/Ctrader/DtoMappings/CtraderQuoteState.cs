/*
 * Spot data, given as protocol events or as nullable raw integers, updates a running bid, ask and
 * time. Each call returns only the fields it changed, in bid, ask, close order. The session close
 * is emitted but not stored, so GetSnapshot replays just the stored bid and ask. Time updates
 * whenever a timestamp is present, even when no price changes.
 */
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ctrader.DtoMappings;

/// <summary>
/// Folds spot events into LT's three-field quote model. Absent or zero
/// fields keep their last value.
/// </summary>
public sealed class CtraderQuoteState
{
    public double? Bid { get; private set; }

    public double? Ask { get; private set; }

    public DateTimeOffset? Time { get; private set; }

    /// <summary>
    /// The Has flags decide which fields count as present; an unset field becomes null and leaves
    /// its stored value alone.
    /// </summary>
    internal IReadOnlyList<MarketDataTickDto> Apply(ProtoOASpotEvent spot) => Apply(
        spot.HasBid ? spot.Bid : null,
        spot.HasAsk ? spot.Ask : null,
        spot.HasSessionClose ? spot.SessionClose : null,
        spot.HasTimestamp ? spot.Timestamp : null);

    public IReadOnlyList<MarketDataTickDto> Apply(ulong? bid, ulong? ask, ulong? sessionClose, long? timestampMs)
    {
        var result = new List<MarketDataTickDto>(3);

        if (timestampMs is { } milliseconds)
        {
            Time = CtraderUnits.FromMilliseconds(milliseconds);
        }

        // A zero bid is treated like a missing one, so it brings no update and no tick.
        if (bid is { } b && b > 0)
        {
            Bid = CtraderUnits.ToPrice(b);
            result.Add(new MarketDataTickDto { Field = QuoteField.Bid, Price = Bid });
        }

        if (ask is { } a && a > 0)
        {
            Ask = CtraderUnits.ToPrice(a);
            result.Add(new MarketDataTickDto { Field = QuoteField.Ask, Price = Ask });
        }

        // The session's close, reported as the Close field whenever the event carries it.
        if (sessionClose is { } c && c > 0)
        {
            result.Add(new MarketDataTickDto { Field = QuoteField.Close, Price = CtraderUnits.ToPrice(c) });
        }

        return result;
    }

    /// <summary>
    /// Returns zero, one or two ticks, and stays empty until a positive bid or ask has arrived.
    /// </summary>
    public IReadOnlyList<MarketDataTickDto> GetSnapshot()
    {
        var result = new List<MarketDataTickDto>(2);
        if (Bid is { } bid)
        {
            result.Add(new MarketDataTickDto { Field = QuoteField.Bid, Price = bid });
        }
        if (Ask is { } ask)
        {
            result.Add(new MarketDataTickDto { Field = QuoteField.Ask, Price = ask });
        }
        return result;
    }
}
