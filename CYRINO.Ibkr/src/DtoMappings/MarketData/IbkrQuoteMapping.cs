using IBKR.Net;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ibkr.DtoMappings.MarketData;

/// <summary>
/// Maps between the byte-oriented IBKR wire model and the channel DTOs. The numeric field codes and
/// generic-tick values mirror the IBKR API's tick-type and generic-tick conventions.
/// </summary>
public static class IbkrQuoteMapping
{
    /// <summary>
    /// Real-time bid size tick-type code.
    /// </summary>
    public const int BidSize = 0;

    /// <summary>
    /// Real-time bid price tick-type code.
    /// </summary>
    public const int Bid = 1;

    /// <summary>
    /// Real-time ask price tick-type code.
    /// </summary>
    public const int Ask = 2;

    /// <summary>
    /// Real-time ask size tick-type code.
    /// </summary>
    public const int AskSize = 3;

    /// <summary>
    /// Real-time last price tick-type code.
    /// </summary>
    public const int Last = 4;

    /// <summary>
    /// Real-time last size tick-type code.
    /// </summary>
    public const int LastSize = 5;

    /// <summary>
    /// Real-time session high price tick-type code.
    /// </summary>
    public const int High = 6;

    /// <summary>
    /// Real-time session low price tick-type code.
    /// </summary>
    public const int Low = 7;

    /// <summary>
    /// Real-time session volume tick-type code.
    /// </summary>
    public const int Volume = 8;

    /// <summary>
    /// Real-time close price tick-type code.
    /// </summary>
    public const int Close = 9;

    /// <summary>
    /// 52-week low price tick-type code.
    /// </summary>
    public const int Week52Low = 19;

    /// <summary>
    /// 52-week high price tick-type code.
    /// </summary>
    public const int Week52High = 20;

    /// <summary>
    /// Average daily volume tick-type code.
    /// </summary>
    public const int AverageVolume = 21;

    /// <summary>
    /// Option implied-volatility tick-type code.
    /// </summary>
    public const int OptionImpliedVolatility = 24;

    /// <summary>
    /// Model option computation block code.
    /// </summary>
    public const int ModelOptionComputation = 13;

    /// <summary>
    /// Real-time session open price tick-type code.
    /// </summary>
    public const int Open = 14;

    /// <summary>
    /// Call open-interest tick-type code.
    /// </summary>
    public const int CallOpenInterest = 27;

    /// <summary>
    /// Put open-interest tick-type code.
    /// </summary>
    public const int PutOpenInterest = 28;

    /// <summary>
    /// Last-trade timestamp tick-type code.
    /// </summary>
    public const int LastTimestamp = 45;

    /// <summary>
    /// Trading-halted tick-type code.
    /// </summary>
    public const int Halted = 49;

    /// <summary>
    /// Rate of change of session volume tick-type code.
    /// </summary>
    public const int VolumeRate = 56;

    /// <summary>
    /// Delayed bid price tick-type code.
    /// </summary>
    public const int DelayedBid = 66;

    /// <summary>
    /// Delayed ask price tick-type code.
    /// </summary>
    public const int DelayedAsk = 67;

    /// <summary>
    /// Delayed last price tick-type code.
    /// </summary>
    public const int DelayedLast = 68;

    /// <summary>
    /// Delayed bid size tick-type code.
    /// </summary>
    public const int DelayedBidSize = 69;

    /// <summary>
    /// Delayed ask size tick-type code.
    /// </summary>
    public const int DelayedAskSize = 70;

    /// <summary>
    /// Delayed last size tick-type code.
    /// </summary>
    public const int DelayedLastSize = 71;

    /// <summary>
    /// Delayed session high tick-type code.
    /// </summary>
    public const int DelayedHigh = 72;

    /// <summary>
    /// Delayed session low tick-type code.
    /// </summary>
    public const int DelayedLow = 73;

    /// <summary>
    /// Delayed session volume tick-type code.
    /// </summary>
    public const int DelayedVolume = 74;

    /// <summary>
    /// Delayed close price tick-type code.
    /// </summary>
    public const int DelayedClose = 75;

    /// <summary>
    /// Delayed session open tick-type code.
    /// </summary>
    public const int DelayedOpen = 76;

    /// <summary>
    /// Delayed last-trade timestamp tick-type code.
    /// </summary>
    public const int DelayedLastTimestamp = 88;

    /// <summary>
    /// Generic-tick code that surfaces option implied volatility.
    /// </summary>
    public const string OptionImpliedVolatilityGenericTick = "106";

    /// <summary>
    /// Generic-tick code that surfaces average daily volume.
    /// </summary>
    public const string AverageVolumeGenericTick = "165";

    /// <summary>
    /// Generic-tick code that surfaces option-chain open interest.
    /// </summary>
    public const string OpenInterestGenericTick = "101";

    /// <summary>
    /// Generic-tick code that surfaces the rate of change of session volume.
    /// </summary>
    public const string VolumeRateGenericTick = "295";

    /// <summary>
    /// Builds the IBKR generic-tick string for the extras that need it, comma-joined.
    /// </summary>
    /// <param name="extras">The opt-in extras to request.</param>
    /// <returns>The generic tick string, empty when no generic tick is required.</returns>
    public static string GetGenericTicks(QuoteExtras extras)
    {
        // The list capacity of four matches the four extras checked below. The order of the checks
        // fixes the order of the codes, so all four flags give "106,165,295,101".
        List<string> ticks = new(4);

        if (extras.HasFlag(QuoteExtras.OptionImpliedVolatility))
            ticks.Add(OptionImpliedVolatilityGenericTick);

        if (extras.HasFlag(QuoteExtras.AverageVolume))
            ticks.Add(AverageVolumeGenericTick);

        if (extras.HasFlag(QuoteExtras.VolumeRate))
            ticks.Add(VolumeRateGenericTick);

        if (extras.HasFlag(QuoteExtras.OpenInterest))
            ticks.Add(OpenInterestGenericTick);

        // With no flags set, the list is empty and Join returns an empty string, so the request
        // carries no generic ticks.
        return string.Join(',', ticks);
    }

    /// <summary>
    /// Returns the bridge-routed feed key for a market-data type, so realtime and delayed consumers
    /// stay isolated.
    /// </summary>
    /// <param name="marketDataType">Requested market-data family.</param>
    /// <returns>The bridge route key, or empty when omitted.</returns>
    public static string GetFeedKey(MarketDataType? marketDataType)
    {
        // A missing type gives an empty key, a route kept apart from every numbered feed.
        if (!marketDataType.HasValue)
            return "";

        // The key is the enum's numeric value, formatted with the invariant culture so the route
        // string does not depend on the machine's locale.
        return ((int)marketDataType.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Maps one IBKR wire tick to the broker-neutral DTO, or <see langword="null"/> for tick codes
    /// the catalog does not surface.
    /// </summary>
    /// <param name="source">The wire tick.</param>
    /// <returns>The DTO, or <see langword="null"/> to skip the tick.</returns>
    public static MarketDataTickDto? ToTick(MarketDataTick source)
    {
        // The delayed codes 66 to 76 run as one block, and the delayed timestamp 88 stands apart
        // from them, so it is matched on its own. Any code outside these counts as realtime.
        bool isDelayed = source.Field is >= DelayedBid and <= DelayedOpen
            or DelayedLastTimestamp;

        // Realtime and delayed codes fold into the same field, so consumers tell them apart only
        // through IsDelayed. The 52-week, average-volume, implied-volatility, option, halted,
        // volume-rate and open-interest codes have no delayed form here.
        QuoteField? field = source.Field switch
        {
            Bid or DelayedBid => QuoteField.Bid,
            Ask or DelayedAsk => QuoteField.Ask,
            Last or DelayedLast => QuoteField.Last,
            High or DelayedHigh => QuoteField.High,
            Low or DelayedLow => QuoteField.Low,
            Close or DelayedClose => QuoteField.Close,
            Open or DelayedOpen => QuoteField.Open,
            BidSize or DelayedBidSize => QuoteField.BidSize,
            AskSize or DelayedAskSize => QuoteField.AskSize,
            LastSize or DelayedLastSize => QuoteField.LastSize,
            Volume or DelayedVolume => QuoteField.Volume,
            Week52Low => QuoteField.Week52Low,
            Week52High => QuoteField.Week52High,
            AverageVolume => QuoteField.AverageVolume,
            OptionImpliedVolatility => QuoteField.OptionImpliedVolatility,
            ModelOptionComputation => QuoteField.ModelGreeks,
            LastTimestamp or DelayedLastTimestamp => QuoteField.LastTime,
            Halted => QuoteField.Halted,
            VolumeRate => QuoteField.VolumeRate,
            CallOpenInterest => QuoteField.CallOpenInterest,
            PutOpenInterest => QuoteField.PutOpenInterest,
            _ => null
        };

        // Codes that are not listed, such as 10 to 12, are dropped here rather than passed on as
        // an unknown field.
        if (field == null)
            return null;

        // All three value slots are copied whatever the field is, so a consumer reads the slot
        // that fits the field.
        MarketDataTickDto tick = new()
        {
            Field = field.Value,
            IsDelayed = isDelayed,
            Price = source.Price,
            Size = source.Size,
            Value = source.Value
        };

        // Last-trade timestamps arrive as epoch-seconds text on the value slot.
        tick.Time = field.Value == QuoteField.LastTime
                    && long.TryParse(source.StringValue, System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out long epochSeconds)
            ? DateTimeOffset.FromUnixTimeSeconds(epochSeconds)
            : null;

        // Only model-computation ticks are expected to carry an option block; when it is absent,
        // Option stays null.
        OptionComputation? option = source.Option;
        tick.Option = option == null
            ? null
            : new OptionComputationDto
            {
                ImpliedVolatility = option.ImpliedVolatility,
                Delta = option.Delta,
                OptionPrice = option.OptionPrice,
                PresentValueDividend = option.PresentValueDividend,
                Gamma = option.Gamma,
                Vega = option.Vega,
                Theta = option.Theta,
                UnderlyingPrice = option.UnderlyingPrice
            };

        // Time is set only for last-trade timestamps whose text parses as an integer, for example
        // "1700000000" gives that many seconds after the Unix epoch. Any other field, or text that
        // does not parse, leaves Time null.
        return tick;
    }
}
