using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Folds a market-data tick into a <see cref="QuoteDto"/> slot.
/// </summary>
public static class TickTypeHelpers
{
    /// <summary>
    /// Applies <paramref name="tick"/> to <paramref name="quote"/>, returning false when its field
    /// is not one a quote holds, or model greeks come without values.
    /// </summary>
    public static bool Apply(this QuoteDto quote, MarketDataTickDto tick)
    {
        // Delayed is sticky: a later live tick never clears it.
        if (tick.IsDelayed)
        {
            quote.IsDelayed = true;
        }

        // Zero or negative prices become null, so price slots are cleared rather than set to 0.
        double? price = tick.Price > 0 ? tick.Price : null;
        switch (tick.Field)
        {
            case QuoteField.Bid:
                quote.Bid = price;
                return true;
            case QuoteField.Ask:
                quote.Ask = price;
                return true;
            case QuoteField.Last:
                quote.Last = price;
                return true;
            case QuoteField.High:
                quote.High = price;
                return true;
            case QuoteField.Low:
                quote.Low = price;
                return true;
            case QuoteField.Close:
                quote.Close = price;
                return true;
            case QuoteField.Open:
                quote.Open = price;
                return true;
            case QuoteField.BidSize:
                // Sizes are taken as sent, with no filtering, unlike average volume and open
                // interest.
                quote.BidSize = tick.Size;
                return true;
            case QuoteField.AskSize:
                quote.AskSize = tick.Size;
                return true;
            case QuoteField.LastSize:
                quote.LastSize = tick.Size;
                return true;
            case QuoteField.Volume:
                quote.Volume = tick.Size;
                return true;
            case QuoteField.Week52Low:
                quote.Week52Low = price;
                return true;
            case QuoteField.Week52High:
                quote.Week52High = price;
                return true;
            case QuoteField.AverageVolume:
                // Zero average volume is stored as null, which also makes the per-minute value
                // null.
                quote.AverageVolume = tick.Size is > 0 ? tick.Size : null;
                return true;
            case QuoteField.LastTime:
                // A LastTime tick without a time keeps the previous time but still counts as
                // applied.
                if (tick.Time is { } time)
                {
                    quote.LastTime = time;
                }

                return true;
            case QuoteField.VolumeRate:
                // Zero is a valid rate here; only negatives become null.
                quote.VolumeRate = tick.Value is >= 0 ? tick.Value : null;
                return true;
            case QuoteField.Halted:
                // Any positive value means halted; null or zero clears it.
                quote.IsHalted = tick.Value is > 0;
                return true;
            case QuoteField.OptionImpliedVolatility:
                quote.ImpliedVolatility = tick.Value is > 0 ? tick.Value : null;
                return true;
            case QuoteField.ModelGreeks:
                if (tick.Option is { } greeks)
                {
                    quote.ModelGreeks = greeks;
                    return true;
                }

                // Greeks without values fall through to false and leave the quote unchanged.
                break;
            case QuoteField.CallOpenInterest:
                quote.CallOpenInterest = tick.Size is >= 0 ? tick.Size : null;
                return true;
            case QuoteField.PutOpenInterest:
                quote.PutOpenInterest = tick.Size is >= 0 ? tick.Size : null;
                return true;
        }

        // Fields not handled above are reported as not applied.
        return false;
    }

    /// <summary>Whether the quote holds any price the display can show.</summary>
    public static bool HasPrice(QuoteDto quote) =>
        quote.Last is not null || quote.Close is not null || quote.Bid is not null || quote.Ask is not null;

    /// <summary>The displayed last price; the previous close stands in before the first trade of the day.</summary>
    public static double? GetDisplayPrice(this QuoteDto quote) => quote.Last ?? quote.Close;

    /// <summary>Change against the previous close, when both are held.</summary>
    public static double? GetChange(QuoteDto quote) =>
        quote.Last is { } last && quote.Close is { } close ? last - close : null;

    /// <summary>
    /// What one minute of average trading volume is worth: the daily average spread over the
    /// 390 minutes of the regular session, 9:30 to 16:00. Null when no average is held.
    /// </summary>
    public static decimal? GetAverageVolumePerMinute(QuoteDto quote) =>
        quote.AverageVolume is { } average ? average / 390m : null;

    /// <summary>Change in percent, null when there is no previous close to divide by.</summary>
    public static double? GetChangePercent(QuoteDto quote) =>
        quote.Last is { } last && quote.Close is { } close and not 0
            ? (last - close) / close * 100
            : null;
}
