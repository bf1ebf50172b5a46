using System.Globalization;
using System.Text.RegularExpressions;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Options;
using CYRINO.Contracts.Requests.Orders;
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Helpers for option chain contracts: cache keys, strike shaping, window math,
/// and ATM/moneyness calculations.
/// </summary>
public static partial class OptionChainHelpers
{
    /// <summary>Matches IB option expiry values in <c>yyyyMM</c> or <c>yyyyMMdd</c> format.</summary>
    [GeneratedRegex(@"^\d{6}(\d{2})?$")]
    public static partial Regex ExpiryRegex();

    /// <summary>
    /// Builds the Redis key for option expirations from the underlying's instrument id.
    /// </summary>
    /// <param name="underlying">The underlying instrument.</param>
    /// <returns>The cache key.</returns>
    public static string GetExpirationsCacheKey(ContractDto underlying)
    {
        // The key uses only the instrument id, so every lookup of the same instrument shares one
        // entry.
        return $"expirations|{ContractHelpers.GetInstrumentId(underlying)}";
    }

    /// <summary>
    /// Builds the Redis key for strikes scoped to an expiry, including trading class when supplied.
    /// The underlying's symbol and currency are included in the key.
    /// </summary>
    /// <param name="request">The option chain request.</param>
    /// <returns>The cache key.</returns>
    public static string GetStrikesCacheKey(GetOptionChainRequest request)
    {
        // An empty trading class still leaves a trailing separator, so keys with and without a
        // class stay distinct.
        return $"strikes|{request.Underlying.Symbol}|{request.Underlying.Currency}|{request.Expiry}|{request.TradingClass}";
    }

    /// <summary>
    /// Picks the <c>SMART</c> exchange entries and prefers the underlying's own trading class and
    /// its weekly (<c>W</c>-suffixed) class, the own class first. Falls back to every other
    /// trading class on <c>SMART</c> when neither is present. Underlyings with no <c>SMART</c>
    /// entry get no expirations.
    /// </summary>
    /// <param name="symbol">The underlying symbol.</param>
    /// <param name="parameters">Every chain IB returned for the underlying conId.</param>
    /// <returns>Distinct expirations.</returns>
    public static IReadOnlyList<OptionExpirationDto> SelectExpirations(
        string symbol,
        IEnumerable<OptionChainParametersDto> parameters)
    {
        var cboe = parameters.Where(x => x.Exchange == "SMART").ToList();
        var preferred = cboe.Where(x => x.TradingClass == symbol || x.TradingClass == symbol + "W").ToList();
        // When neither the own class nor its weekly class is on SMART, every SMART trading class
        // is used. If there are no SMART rows at all, the result is empty.
        return (preferred.Count > 0 ? preferred : cboe)
            .OrderBy(x => x.TradingClass != symbol)
            .SelectMany(x => x.Expirations.Select(e => new OptionExpirationDto
            {
                Expiration = e,
                TradingClass = x.TradingClass
            }))
            .DistinctBy(x => x.Expiration)
            .OrderBy(x => x.Expiration)
            .ToList();
    }

    /// <summary>
    /// Gets the exchange-local trading date (America/New_York) for an instant.
    /// Used for expiration cutoff decisions so the rule holds regardless of server timezone.
    /// </summary>
    /// <param name="now">The instant to convert.</param>
    /// <returns>The exchange-local calendar date.</returns>
    public static DateOnly GetExchangeDate(DateTimeOffset now)
    {
        var zone = IbTimeHelpers.FindTimeZone("America/New_York");
        // The instant is converted first, so the date is the New York calendar day, not the
        // server's.
        return DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, zone).DateTime);
    }

    /// <summary>
    /// Reports whether an expiration can no longer be traded on the given exchange-local date.
    /// Handles both <c>yyyyMMdd</c> day-precise expirations and <c>yyyyMM</c> month-level entries
    /// (IB sometimes returns just the contract month for monthly options).
    /// Day-precise expirations roll off the day after their date, and a month-level entry is
    /// expired as soon as its month is over.
    /// Unparseable values are treated as not expired so they are never silently dropped.
    /// </summary>
    /// <param name="expiry">The IB expiration value.</param>
    /// <param name="today">The exchange-local date.</param>
    /// <returns><c>true</c> if the expiration is already past.</returns>
    public static bool IsExpired(string expiry, DateOnly today)
    {
        if (DateOnly.TryParseExact(expiry, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiryDate))
        {
            // A strict less-than keeps an expiration tradable for its whole own exchange-local day
            // and removes it only from the next day onward.
            return expiryDate < today;
        }

        if (DateOnly.TryParseExact(expiry, "yyyyMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiryMonth))
        {
            // A month-level value parses to the 1st of its month, so it is only expired
            // once the current month is later.
            return expiryMonth < new DateOnly(today.Year, today.Month, 1);
        }

        // Any value neither format accepts reaches this line and stays in the list rather than
        // vanishing silently.
        return false;
    }

    /// <summary>
    /// Filters expired entries out of an expirations list.
    /// </summary>
    /// <param name="expirations">The expirations to filter.</param>
    /// <param name="now">The current instant.</param>
    /// <returns>Expirations that can still be traded.</returns>
    public static IReadOnlyList<OptionExpirationDto> RemoveExpired(IEnumerable<OptionExpirationDto> expirations, DateTimeOffset now)
    {
        // The exchange date is computed once, so every entry is judged against the same day.
        var today = GetExchangeDate(now);
        return expirations.Where(x => !IsExpired(x.Expiration, today)).ToList();
    }

    /// <summary>
    /// Computes how long the expirations cache may live so it never carries an expiration past its
    /// own exchange-local day. Without this an expiration listed today can drop off the grid while
    /// its cache key is still fresh.
    /// </summary>
    /// <param name="now">The instant the snapshot was taken.</param>
    /// <returns>The capped TTL, never exceeding <see cref="CacheConstants.OptionChainTtl"/>.</returns>
    public static TimeSpan GetCacheTtl(DateTimeOffset now)
    {
        var zone = IbTimeHelpers.FindTimeZone("America/New_York");
        // .Date keeps the exchange-local wall-clock date with an unspecified kind, which is what
        // the offset lookup below expects.
        var exchangeDate = TimeZoneInfo.ConvertTime(now, zone).Date;
        var nextDate = exchangeDate.AddDays(1);
        // The offset is taken for the next exchange-local midnight itself, so a day that changes
        // between EST and EDT still ends at the true local midnight. For example, at 23:00 New
        // York time the remaining TTL is one hour even if the constant is longer.
        var remaining = new DateTimeOffset(nextDate, zone.GetUtcOffset(nextDate)) - now;
        // Cap at the configured TTL, so the cache never outlives the exchange day and never
        // exceeds the constant.
        return remaining < CacheConstants.OptionChainTtl ? remaining : CacheConstants.OptionChainTtl;
    }

    /// <summary>
    /// Shapes a flat list of option contracts into strikes, merging call and put by expiration and strike.
    /// </summary>
    /// <param name="options">The option contracts.</param>
    /// <returns>Strikes ordered by expiration then strike. Within a strike, the call is what IB
    /// listed as a call and the put what IB listed as a put.</returns>
    public static IReadOnlyList<OptionStrikeDto> BuildStrikes(IEnumerable<ContractDto> options)
    {
        return options
            .Where(x => x.SecurityType == "OPT")
            .GroupBy(x => (Expiration: x.LastTradeDateOrContractMonth, x.Strike))
            .Select(g => new OptionStrikeDto
            {
                Expiration = g.Key.Expiration,
                Strike = g.Key.Strike,
                Call = g.FirstOrDefault(x => x.Right == "C"),
                Put = g.FirstOrDefault(x => x.Right == "P")
            })
            .OrderBy(x => x.Expiration)
            .ThenBy(x => x.Strike)
            .ToList();
    }

    /// <summary>
    /// Selects a window of strikes centered on the strike nearest the given price.
    /// When no price is available the window is centered on the middle of the list.
    /// </summary>
    /// <param name="strikes">The ordered strikes.</param>
    /// <param name="price">The reference price (usually the underlying's last/close).</param>
    /// <param name="count">Strikes on each side of the center.</param>
    /// <returns>The selected strikes.</returns>
    public static IReadOnlyList<OptionStrikeDto> AroundPrice(IReadOnlyList<OptionStrikeDto> strikes, double? price, int count)
    {
        if (strikes.Count == 0)
        {
            return [];
        }

        // With no price, the middle index is used, so an even-length list centers on the upper of
        // the two middle strikes. For example, 10 strikes give index 5.
        var center = price is null
            ? strikes.Count / 2
            : strikes.Select((x, i) => (diff: Math.Abs(x.Strike - price.Value), i))
                .MinBy(x => x.diff).i;
        var (start, end) = GetWindow(strikes.Count, center, count);

        // Take uses an inclusive count. For example, center 2 with count 3 in 10 strikes gives
        // window (0, 5), which is six strikes.
        return strikes.Skip(start).Take(end - start + 1).ToList();
    }

    /// <summary>
    /// Computes the start/end indices of a window of strikes centered on an index, clamped to the list.
    /// </summary>
    /// <param name="strikeCount">The total number of strikes.</param>
    /// <param name="center">The center index.</param>
    /// <param name="count">Strikes on each side of the center.</param>
    /// <returns>The start and end indices (inclusive).</returns>
    public static (int start, int end) GetWindow(int strikeCount, int center, int count)
    {
        // The window is clamped at each edge without shifting, so a center near an edge yields
        // fewer strikes rather than a shifted window.
        var start = Math.Max(0, center - count);
        var end = Math.Min(strikeCount - 1, center + count);
        return (start, end);
    }

    /// <summary>
    /// Finds the index of the strike nearest the underlying's price.
    /// </summary>
    /// <param name="strikes">The ordered strikes.</param>
    /// <param name="underlyingPrice">The underlying price, or <c>null</c>.</param>
    /// <returns>The nearest strike index, or <c>null</c> when there are no strikes or no price.</returns>
    public static int? GetNearestStrikeIndex(IReadOnlyList<OptionStrikeDto> strikes, double? underlyingPrice)
    {
        // A price of zero or below is treated like a missing price, so no ATM strike or
        // re-centering is produced from a placeholder quote.
        if (strikes.Count == 0 || underlyingPrice is null or <= 0)
        {
            return null;
        }

        var price = underlyingPrice.Value;
        // Ties go to the first, lower-indexed strike, because MinBy keeps the earliest minimum.
        return strikes.Select((x, i) => (diff: Math.Abs(x.Strike - price), i)).MinBy(x => x.diff).i;
    }

    /// <summary>
    /// Gets the index to re-center the window on when the underlying has drifted.
    /// Returns <c>null</c> when the nearest strike is still within <paramref name="threshold"/>
    /// of the current center or produces the identical window (so the caller avoids churn).
    /// </summary>
    /// <param name="strikes">The ordered strikes.</param>
    /// <param name="center">The current center index.</param>
    /// <param name="underlyingPrice">The underlying price, or <c>null</c>.</param>
    /// <param name="count">Strikes on each side of the center.</param>
    /// <param name="threshold">The minimum index drift before re-centering.</param>
    /// <returns>The new center index, or <c>null</c> when no change is needed.</returns>
    public static int? GetRecenterTarget(IReadOnlyList<OptionStrikeDto> strikes, int center, double? underlyingPrice, int count, int threshold)
    {
        if (GetNearestStrikeIndex(strikes, underlyingPrice) is not { } target)
        {
            return null;
        }

        // A drift of up to threshold indexes is ignored. For example, with threshold 2 a center of
        // 10 stays until the nearest strike reaches index 13 or 7.
        if (Math.Abs(target - center) <= threshold)
        {
            return null;
        }

        var (targetStart, targetEnd) = GetWindow(strikes.Count, target, count);
        var (currentStart, currentEnd) = GetWindow(strikes.Count, center, count);

        // Near a list edge, two different centers can clamp to the same window. Returning null
        // then avoids a re-render that would change nothing.
        return targetStart != currentStart || targetEnd != currentEnd ? target : null;
    }

    /// <summary>
    /// Determines whether an option is in the money.
    /// A call is in the money when the strike is below the underlying price; a put when above.
    /// </summary>
    /// <param name="strike">The option strike.</param>
    /// <param name="right"><c>C</c> or <c>P</c>.</param>
    /// <param name="underlyingPrice">The underlying price, or <c>null</c>.</param>
    /// <returns><c>true</c> when in the money; otherwise <c>false</c>.</returns>
    public static bool IsInTheMoney(double strike, string right, double? underlyingPrice)
    {
        if (underlyingPrice is null or <= 0)
        {
            return false;
        }

        // A right other than C or P is never in the money. A strike equal to the price is in the
        // money for neither side.
        return right switch
        {
            "C" => strike < underlyingPrice.Value,
            "P" => strike > underlyingPrice.Value,
            _ => false
        };
    }

    /// <summary>
    /// Gets the strike nearest the underlying's price (the at-the-money strike).
    /// </summary>
    /// <param name="strikes">The ordered strikes.</param>
    /// <param name="underlyingPrice">The underlying price, or <c>null</c>.</param>
    /// <returns>The ATM strike, or <c>null</c> when unavailable.</returns>
    public static double? GetAtmStrike(IReadOnlyList<OptionStrikeDto> strikes, double? underlyingPrice)
    {
        if (GetNearestStrikeIndex(strikes, underlyingPrice) is not { } index)
        {
            return null;
        }

        // The index comes from the same list, so it is always in range here.
        return strikes[index].Strike;
    }

    /// <summary>
    /// Gets the order action implied by a quick-order click: bid = sell, ask = buy.
    /// Last and other columns have no quick-order action.
    /// </summary>
    /// <param name="column">The clicked column.</param>
    /// <returns>The order action, or <c>null</c> when the column has no quick-order behavior.</returns>
    public static OrderAction? GetQuickOrderAction(OptionQuoteColumn column)
    {
        // This mapping decides the trade direction: clicking the bid sells into it and clicking
        // the ask buys from it.
        return column switch
        {
            OptionQuoteColumn.Bid => OrderAction.Sell,
            OptionQuoteColumn.Ask => OrderAction.Buy,
            _ => null
        };
    }

    /// <summary>
    /// Reports whether a quick order can be sent for a strike, option right, and clicked column:
    /// bid needs a bid price, ask needs an ask price, and the option leg must exist.
    /// </summary>
    /// <param name="strike">The strike row.</param>
    /// <param name="right"><c>C</c> or <c>P</c>.</param>
    /// <param name="column">The clicked column.</param>
    /// <param name="quote">The option quote, or <c>null</c>.</param>
    /// <returns><c>true</c> when both the contract and the matching side's price exist.</returns>
    public static bool CanQuickTrade(OptionStrikeDto strike, string right, OptionQuoteColumn column, QuoteDto? quote)
    {
        if (GetOption(strike, right) is null)
        {
            return false;
        }

        // Only bid and ask clicks can trade, and each needs its own side's price. A quote with
        // only a last price cannot trade.
        return column switch
        {
            OptionQuoteColumn.Bid => quote?.Bid is not null,
            OptionQuoteColumn.Ask => quote?.Ask is not null,
            _ => false
        };
    }

    /// <summary>
    /// Validates an option order quantity (whole contracts from 1 to 100).
    /// </summary>
    /// <param name="quantity">The quantity, or <c>null</c>.</param>
    /// <returns><c>true</c> when the quantity is a whole number between 1 and 100 inclusive.</returns>
    public static bool IsValidQuickOrderQuantity(decimal? quantity)
    {
        // The range test also rejects null. The truncate check rejects fractions, so 2.5 fails
        // while 3.0 passes.
        return quantity is >= 1 and <= 100 && quantity == decimal.Truncate(quantity.Value);
    }

    /// <summary>
    /// Gets the price a quick order would use for the clicked bid/ask side.
    /// </summary>
    /// <param name="quote">The option quote, or <c>null</c>.</param>
    /// <param name="column">The clicked column.</param>
    /// <returns>The bid or ask price, or <c>null</c> for non-quick-order columns.</returns>
    public static double? GetQuickOrderPrice(QuoteDto? quote, OptionQuoteColumn column)
    {
        return column switch
        {
            OptionQuoteColumn.Bid => quote?.Bid,
            OptionQuoteColumn.Ask => quote?.Ask,
            _ => null
        };
    }

    /// <summary>
    /// Estimates the premium for a quick order (contracts x price x the contract multiplier),
    /// so the confirm button can show the cost before the dialog opens.
    /// </summary>
    /// <param name="quantity">The contract count, or <c>null</c>.</param>
    /// <param name="price">The bid or ask price, or <c>null</c>.</param>
    /// <param name="multiplier">The contract multiplier, or <c>null</c>.</param>
    /// <returns>The estimated premium, or <c>null</c> when an input is unavailable.</returns>
    public static double? GetQuickOrderCost(decimal? quantity, double? price, double? multiplier)
    {
        if (!IsValidQuickOrderQuantity(quantity) || price is null || multiplier is null)
        {
            return null;
        }

        // Worked example: 2 contracts at 1.25 with multiplier 100 give 250. A quantity that fails
        // validation yields null, not a partial cost.
        return (double)quantity.Value * price.Value * multiplier.Value;
    }

    /// <summary>
    /// Gets a validation message for an invalid quick-order quantity.
    /// </summary>
    /// <param name="quantity">The quantity, or <c>null</c>.</param>
    /// <returns>The message, or <c>null</c> when the quantity is valid.</returns>
    public static string? GetQuickOrderQuantityError(decimal? quantity)
    {
        // The bounds passed here must stay in step with the 1 and 100 in
        // IsValidQuickOrderQuantity.
        return IsValidQuickOrderQuantity(quantity) ? null : ValidationCodes.OrderValidationCodes.OVC_012.GetValidationMessage(1, 100);
    }

    /// <summary>
    /// Gets a usable quick-order quantity, falling back to one for missing or out-of-range values.
    /// </summary>
    /// <param name="saved">The saved value.</param>
    /// <returns>The usable quantity.</returns>
    public static int GetQuickOrderQuantityOrDefault(int? saved)
    {
        // The int converts to decimal implicitly, so the same 1 to 100 rule applies. Anything
        // outside it becomes a single contract.
        return saved.HasValue && IsValidQuickOrderQuantity(saved.Value) ? saved.Value : 1;
    }

    /// <summary>
    /// Validates how many strikes to show on each side of the ATM strike.
    /// </summary>
    /// <param name="count">The value, or <c>null</c>.</param>
    /// <returns><c>true</c> when the value is a whole number between 1 and 20 inclusive.</returns>
    public static bool IsValidStrikesAroundAtm(decimal? count)
    {
        return count is >= 1 and <= 20 && count == decimal.Truncate(count.Value);
    }

    /// <summary>
    /// Gets the saved strikes-around-ATM radius, falling back to 8 (17 strikes) for missing or out-of-range values.
    /// </summary>
    /// <param name="saved">The saved value.</param>
    /// <returns>The usable count.</returns>
    public static int GetStrikesAroundAtmOrDefault(int? saved)
    {
        // 8 on each side plus the ATM strike itself gives 17 strikes.
        return saved.HasValue && IsValidStrikesAroundAtm(saved.Value) ? saved.Value : 8;
    }

    /// <summary>
    /// Builds the draft order for a quick bid/ask click: sell at the bid, buy at the ask, market
    /// order, Day. Returns <c>null</c> when the column has no quick-order action, the contract is
    /// missing, or the quantity is invalid.
    /// </summary>
    /// <param name="strike">The strike row.</param>
    /// <param name="right"><c>C</c> or <c>P</c>.</param>
    /// <param name="column">The clicked bid/ask column.</param>
    /// <param name="account">The selected account.</param>
    /// <param name="quantity">The quantity, or <c>null</c>.</param>
    /// <returns>The order draft, or <c>null</c> when unavailable.</returns>
    public static PlaceOrderRequest? BuildQuickOrder(OptionStrikeDto strike, string right, OptionQuoteColumn column, string? account, decimal? quantity)
    {
        if (GetQuickOrderAction(column) is not { } action)
        {
            return null;
        }

        // The contract must exist and the quantity must be valid. The column was already checked
        // above, so a non-bid/ask click never reaches here.
        if (GetOption(strike, right) is not { } contract ||
            !IsValidQuickOrderQuantity(quantity))
        {
            return null;
        }

        // This is a market order, so no price is carried. The bid or ask shown is only used for
        // display and the cost estimate.
        return new PlaceOrderRequest
        {
            Contract = contract,
            Account = account ?? string.Empty,
            Action = action,
            OrderType = OrderType.Market,
            Quantity = quantity,
            TimeInForce = TimeInForce.Day
        };
    }

    /// <summary>
    /// Gets a stable key identifying a quick-order request, for double-click suppression.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns>The dedupe key.</returns>
    public static string GetQuickOrderKey(PlaceOrderRequest request)
    {
        // The key ignores quantity and time, so repeat detection relies on the key together with
        // IsRepeatClick.
        return $"{request.Contract?.ConId}|{request.Contract?.LocalSymbol}|{request.Action}";
    }

    /// <summary>
    /// Reports whether a click landed close enough to the previous one to treat it as a repeat.
    /// </summary>
    /// <param name="lastClick">The previous click time, or <c>null</c>.</param>
    /// <param name="now">The current click time.</param>
    /// <returns><c>true</c> when within the repeat window.</returns>
    public static bool IsRepeatClick(this DateTimeOffset? lastClick, DateTimeOffset now)
    {
        // A null previous click is never a repeat. The strict less-than means a click exactly at
        // the window length counts as new.
        return lastClick is { } previous && now - previous < OrderConstants.QuickOrderRepeatWindow;
    }

    /// <summary>
    /// Gets the call or put leg of a strike.
    /// </summary>
    /// <param name="strike">The strike.</param>
    /// <param name="right"><c>C</c> or <c>P</c>.</param>
    /// <returns>The option, or <c>null</c> for an unknown right or missing leg.</returns>
    public static ContractDto? GetOption(OptionStrikeDto strike, string right)
    {
        return right switch
        {
            "C" => strike.Call,
            "P" => strike.Put,
            _ => null
        };
    }

    /// <summary>
    /// Converts an IB expiration (<c>yyyyMMdd</c>) plus the configured expiration close time in
    /// America/New_York into the absolute expiration instant.
    /// </summary>
    /// <param name="expiry">The expiration date.</param>
    /// <returns>The expiration instant, or <c>null</c> when the date or timezone cannot be resolved.</returns>
    public static DateTimeOffset? GetExpirationTime(string expiry)
    {
        if (!DateTime.TryParseExact(expiry, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return null;
        }

        // Returns null instead of throwing when the host has no time zone data for this id.
        if (!TimeZoneInfo.TryFindSystemTimeZoneById("America/New_York", out var zone))
        {
            return null;
        }

        // Offset is resolved on the expiration date so it is correct in both EDT and EST.
        var local = date.Add(MarketDataConstants.OptionExpirationClose);
        // The UTC offset is looked up on the local close instant itself. The parsed DateTime has
        // an unspecified kind, as the DateTimeOffset constructor requires for a non-local offset.
        return new DateTimeOffset(local, zone.GetUtcOffset(local));
    }

    /// <summary>
    /// Fraction of a year from now until expiration (floored at zero), the T in the move math.
    /// </summary>
    /// <param name="expiration">The expiration instant.</param>
    /// <param name="now">The evaluation instant.</param>
    /// <returns>Years to expiration, at least zero.</returns>
    public static double GetYearsToExpiration(DateTimeOffset expiration, DateTimeOffset now)
    {
        // Uses a 365-day year from exact elapsed time. For example, 7 days give about 0.0192. The
        // result is never negative after expiry.
        return Math.Max(0, (expiration - now).TotalDays / 365d);
    }

    /// <summary>
    /// 1-sigma expected move S x sigma x sqrt(T) in dollars, assuming IV is annualized lognormal
    /// vol; a standard deviation, not a hard boundary price will not exceed.
    /// </summary>
    /// <param name="underlyingPrice">The underlying price.</param>
    /// <param name="impliedVolatility">The implied volatility fraction.</param>
    /// <param name="yearsToExpiration">Years to expiration, same basis as in the move.</param>
    /// <returns>The expected move, or <c>null</c> when an input is unavailable.</returns>
    public static double? GetExpectedMove(double? underlyingPrice, double? impliedVolatility, double yearsToExpiration)
    {
        // "is not > 0" rejects null and non-positive values in one test, so a missing IV or an
        // expired option yields null.
        if (underlyingPrice is not > 0 || impliedVolatility is not > 0 || yearsToExpiration <= 0)
        {
            return null;
        }

        // Worked example: price 100, IV 0.20 and T 0.25 give 100 × 0.20 × 0.5 = 10 dollars.
        return underlyingPrice.Value * impliedVolatility.Value * Math.Sqrt(yearsToExpiration);
    }

    /// <summary>
    /// How many expected moves a strike sits from the underlying price: (K - S) / sigma.
    /// Negative below, positive above.
    /// </summary>
    /// <param name="strike">The strike price.</param>
    /// <param name="underlyingPrice">The underlying price.</param>
    /// <param name="sigma">The expected move in dollars.</param>
    /// <returns>The distance, or <c>null</c> when an input is unavailable.</returns>
    public static double? GetSigmaDistance(double strike, double? underlyingPrice, double? sigma)
    {
        if (underlyingPrice is not > 0 || sigma is not > 0)
        {
            return null;
        }

        // Worked example: strike 110, price 100 and sigma 10 give +1.0. Strike 85 gives -1.5.
        return (strike - underlyingPrice.Value) / sigma.Value;
    }

    /// <summary>
    /// Bands a distance so UI can tint headroom: inside 1 sigma warning, 1-2 sigma safer, 2-3 sigma
    /// headroom, beyond 3 sigma the farthest headroom.
    /// </summary>
    /// <param name="sigmaDistance">The distance, or <c>null</c> for no data.</param>
    /// <returns>The band.</returns>
    public static SigmaBand GetSigmaBand(double? sigmaDistance)
    {
        if (sigmaDistance is not { } distance)
        {
            return SigmaBand.None;
        }

        var magnitude = Math.Abs(distance);
        // Boundaries are inclusive, so exactly 1.0 is WithinOne and exactly 3.0 is WithinThree.
        return magnitude switch
        {
            <= 1 => SigmaBand.WithinOne,
            <= 2 => SigmaBand.WithinTwo,
            <= 3 => SigmaBand.WithinThree,
            _ => SigmaBand.BeyondThree
        };
    }

    /// <summary>
    /// Formats a distance as <c>+1.0&#963;</c> / <c>-2.4&#963;</c>; <c>null</c> when unavailable.
    /// </summary>
    /// <param name="sigmaDistance">The distance.</param>
    /// <returns>The label, or <c>null</c>.</returns>
    public static string? FormatSigma(double? sigmaDistance)
    {
        return sigmaDistance is not { } value
            ? null
            : string.Concat(value.ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture), "\u03c3");
    }

    /// <summary>
    /// Seeds an order draft from any option leg: buy, the given quantity (one contract when
    /// invalid), and the quote's mid price as the limit price. Returns <c>null</c> when the leg
    /// has no contract.
    /// </summary>
    /// <param name="strike">The strike row.</param>
    /// <param name="right"><c>C</c> or <c>P</c>.</param>
    /// <param name="account">The selected account.</param>
    /// <param name="quantity">The quantity, or <c>null</c>.</param>
    /// <param name="quote">The option quote used for the limit price, or <c>null</c>.</param>
    /// <returns>The draft, or <c>null</c> when unavailable.</returns>
    public static Dtos.Orders.OrderDraftDto? GetOrderDraft(OptionStrikeDto strike, string right, string account, decimal? quantity, QuoteDto? quote)
    {
        // Only the leg must exist. A missing quote still yields a draft, with a null limit price.
        if (GetOption(strike, right) is not { } contract)
        {
            return null;
        }

        return new Dtos.Orders.OrderDraftDto
        {
            Contract = contract,
            Account = account ?? string.Empty,
            Action = OrderAction.Buy,
            Quantity = IsValidQuickOrderQuantity(quantity) ? quantity!.Value : 1,
            LimitPrice = GetMidPrice(quote),
            Note = $"{ContractHelpers.GetDisplayName(contract)} from the option chain. Pick market or limit, review, then send."
        };
    }

    /// <summary>
    /// Fair value estimate from the quote: (bid + ask) / 2 when both exist and form a real market
    /// (positive bid, ask not below bid), otherwise the last trade. <c>null</c> when the quote has
    /// no usable price, for example off-hours with no last and a stale book.
    /// </summary>
    /// <param name="quote">The option quote.</param>
    /// <returns>The mid price rounded to cents, or <c>null</c>.</returns>
    public static decimal? GetMidPrice(QuoteDto? quote)
    {
        // Both sides must be present, the bid must be positive and the ask must not be below the
        // bid. A crossed or one-sided book falls through to the last trade.
        if (quote?.Bid is { } bid && quote.Ask is { } ask && bid > 0 && ask >= bid)
        {
            // The sum is converted to decimal before halving and rounded half away from zero. For
            // example, bid 1.20 and ask 1.25 give 1.225, which rounds to 1.23.
            return Math.Round(((decimal)bid + (decimal)ask) / 2m, 2, MidpointRounding.AwayFromZero);
        }

        // A last price of zero or below is treated as no price, so the draft gets no limit.
        return quote?.Last is { } last && last > 0 ? Math.Round((decimal)last, 2, MidpointRounding.AwayFromZero) : null;
    }

    /// <summary>
    /// Gets the display label for an option quote column.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <returns>The abbreviated label.</returns>
    public static string GetColumnName(OptionQuoteColumn column) => column switch
    {
        OptionQuoteColumn.Volume => "Vol",
        OptionQuoteColumn.Last => "Last",
        OptionQuoteColumn.Ask => "Ask",
        OptionQuoteColumn.Bid => "Bid",
        _ => column.ToString()
    };

    /// <summary>
    /// The option columns in render order (volume, last, ask, bid), shared by both option sides.
    /// </summary>
    public static IReadOnlyList<OptionQuoteColumn> QuoteColumns { get; } =
    [
        OptionQuoteColumn.Volume,
        OptionQuoteColumn.Last,
        OptionQuoteColumn.Ask,
        OptionQuoteColumn.Bid
    ];

    /// <summary>
    /// Lists the hidden columns in the stable <see cref="QuoteColumns"/> order so the saved
    /// preferences do not churn on every visibility toggle.
    /// </summary>
    /// <param name="hidden">The hidden-column set.</param>
    /// <returns>The hidden columns in order, or <c>null</c> when none are hidden.</returns>
    public static HashSet<OptionQuoteColumn> ResolveHiddenColumns(IEnumerable<OptionQuoteColumn>? saved) =>
        [.. (saved ?? []).Where(QuoteColumns.Contains)];

    public static List<OptionQuoteColumn>? ToSavedHiddenColumns(IReadOnlySet<OptionQuoteColumn> hidden)
    {
        // The result is filtered through QuoteColumns, so a hidden value not in that list is
        // dropped. An empty set is saved as null rather than as an empty list.
        return hidden.Count > 0 ? QuoteColumns.Where(hidden.Contains).ToList() : null;
    }
}
