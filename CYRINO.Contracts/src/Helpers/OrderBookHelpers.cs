using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure, Avalonia-agnostic order book primitives: snapshot/delta application, aggregation,
/// and SMART-vs-direct depth contract selection. Kept free of UI types.
/// </summary>
public static class OrderBookHelpers
{
    /// <summary>Apply one incoming change to the given bid/ask book state.</summary>
    public static bool Apply(List<OrderBookLevelDto> bids, List<OrderBookLevelDto> asks,
        MarketDepthUpdateDto update, int maxRows)
    {
        // Any side value other than Bid is routed to the asks list.
        var side = update.Side == MarketDepthSide.Bid ? bids : asks;
        // A negative position is invalid for every operation and is rejected before the side is
        // touched.
        if (update.Position < 0) return false;

        switch (update.Operation)
        {
            case MarketDepthOperation.Insert:
                if (update.Position >= maxRows) return false; // beyond our window; ignore
                // A position past the end appends rather than throws. A sparse insert lands at the
                // tail, not at its stated index.
                side.Insert(Math.Min(update.Position, side.Count), ToLevel(update));
                // Trims back to the window after an insert shifts rows down. The last row drops
                // off once the side already held maxRows levels.
                if (side.Count > maxRows) side.RemoveRange(maxRows, side.Count - maxRows);
                return true;
            case MarketDepthOperation.Update:
                // Update and Delete need an existing row. Out-of-range positions are rejected, not
                // appended, so a stale index leaves the book unchanged.
                if (update.Position >= side.Count) return false;
                side[update.Position] = ToLevel(update);
                return true;
            case MarketDepthOperation.Delete:
                if (update.Position >= side.Count) return false;
                side.RemoveAt(update.Position);
                return true;
            default:
                return false;
        }
    }

    /// <summary>Build an immutable snapshot from the current book state.</summary>
    public static OrderBookDto Snapshot(IEnumerable<OrderBookLevelDto> bids, IEnumerable<OrderBookLevelDto> asks,
        bool isSmartDepth)
        => new()
        {
            Bids = [.. bids],
            Asks = [.. asks],
            IsSmartDepth = isSmartDepth
        };

    /// <summary>
    /// Running cumulative size per level for one side: <c>cum[i] = Σ sizes[0..i]</c>. Used to size
    /// the Cum meter and depth shading. O(n), single pass.
    /// </summary>
    public static IReadOnlyList<decimal> GetCumulativeSizes(IReadOnlyList<OrderBookLevelDto> side)
    {
        // An empty side yields an empty array.
        var cumulative = new decimal[side.Count];
        var running = 0m;
        for (var i = 0; i < side.Count; i++)
            cumulative[i] = running += side[i].Size;
        return cumulative;
    }

    /// <summary>
    /// Aggregate bid/ask size totals and the bid share of total size ([0,1]; null when both sides
    /// are empty so the caller can skip updating bound state).
    /// </summary>
    public static (decimal bidSizeTotal, decimal askSizeTotal, double? bidFraction) GetSideTotals(OrderBookDto book)
    {
        var bidSizeTotal = book.Bids.Sum(x => x.Size);
        var askSizeTotal = book.Asks.Sum(x => x.Size);
        // The bid fraction is null only when the total is not positive. That covers empty books
        // and books whose sizes sum to zero.
        var constructorTotal = bidSizeTotal + askSizeTotal;
        return (bidSizeTotal, askSizeTotal,
            constructorTotal > 0 ? (double)(bidSizeTotal / constructorTotal) : null);
    }

    /// <summary>
    /// Per-row shade for each side: a level's strength is 1 when the level price sits exactly at
    /// the current mid and decays linearly to floor at one daily-volatility (σ) away. When the
    /// volatility is unknown every level gets 1. Returns parallel lists per side (index == level).
    /// </summary>
    public static (IReadOnlyList<double> bids, IReadOnlyList<double> asks) GetRowShades(
        OrderBookDto book, double? dailyVolatility, double floor)
    {
        // With one side empty, its best price stands in for the mid, so shading still works on a
        // one-sided book.
        var mid = book.Bids.Count > 0 && book.Asks.Count > 0
            ? (book.Bids[0].Price + book.Asks[0].Price) / 2
            : book.Bids.Count > 0 ? book.Bids[0].Price
            : book.Asks.Count > 0 ? book.Asks[0].Price
            : (double?)null;
        // An empty book returns empty lists. This keeps the per-side lists parallel to the level
        // lists.
        if (mid is null) return (Array.Empty<double>(), Array.Empty<double>());

        var sigmaDollars = (dailyVolatility ?? 0d) * Math.Abs(mid.Value); // daily σ in dollars
        // A floor outside [0,1] is clamped, so shades always stay within [floor, 1].
        var lowest = Math.Clamp(floor, 0d, 1d);
        double Shade(OrderBookLevelDto level)
        {
            // Guards against a zero, negative, NaN or infinite σ. With no volatility, or a mid of
            // 0, every level shades 1. NaN fails the "> 0" test, so it is caught there too.
            if (!(sigmaDollars > 0) || double.IsNaN(sigmaDollars) || double.IsInfinity(sigmaDollars))
                return 1d;
            var dollarDistance = Math.Abs(level.Price - mid.Value);
            // Worked example: mid 100, daily volatility 0.02 gives σ of 2 dollars. A level at 99
            // is 1 dollar away, so frac is 0.5. With floor 0.2 the shade is 1 - 0.8 * 0.5 = 0.6.
            // Levels 2 or more dollars away all get the floor.
            var frac = Math.Clamp(dollarDistance / sigmaDollars, 0d, 1d);
            return 1d - (1d - lowest) * frac;
        }
        return (book.Bids.Select(Shade).ToList(), book.Asks.Select(Shade).ToList());
    }

    /// <summary>
    /// Price-axis decimal precision: grows while a level price isn't exactly represented at the
    /// current precision. Scans every level (bids and asks — best bid 0.99999 next to
    /// ask 1.00001 must read 5 decimals, not 2), starting at 2 up to a cap of 6.
    /// </summary>
    public static int GetPriceDecimals(OrderBookDto book)
    {
        const int minDecimals = 2, maxDecimals = 6;
        var decimals = minDecimals;
        foreach (var level in book.Bids.Concat(book.Asks))
        {
            // The decimal conversion keeps only a limited number of significant digits. That is
            // what lets a double such as 0.1 compare equal to its rounding at 2 decimals.
            var price = (decimal)level.Price;
            // Precision only ever grows across levels, so one fine-grained price sets the scale
            // for the whole axis. The cap of 6 stops long binary fractions from pushing it
            // further.
            while (decimals < maxDecimals && price != Math.Round(price, decimals))
                decimals++;
        }
        return decimals;
    }

    /// <summary>
    /// Choose the contract to open a depth subscription against, given the alert's contract and its
    /// preference for SMART, assuming the broker supports <see cref="BrokerCapabilities.SmartDepth"/>.
    /// </summary>
    public static (ContractDto contract, bool isSmartDepth) GetDepthContract(this ContractDto contract, bool preferSmartDepth)
        => GetDepthContract(contract, preferSmartDepth, BrokerCapabilities.SmartDepth);

    /// <summary>
    /// Capability-aware overload. SMART depth is used only when the broker advertises
    /// <see cref="BrokerCapabilities.SmartDepth"/>, the contract is SMART-routed and SMART depth is
    /// preferred; otherwise the contract's listing exchange is the subscription target.
    /// </summary>
    public static (ContractDto contract, bool isSmartDepth) GetDepthContract(this ContractDto contract, bool preferSmartDepth, BrokerCapabilities capabilities)
    {
        // SMART needs all three conditions. A SMART-routed contract without the capability falls
        // back to its listing exchange.
        var smart = capabilities.HasFlag(BrokerCapabilities.SmartDepth) && IsSmartRouted(contract) && preferSmartDepth;
        // Only Exchange is retargeted. Every other field is copied, so the input contract is never
        // modified.
        var targetExchange = smart ? "SMART" : ContractHelpers.GetListingExchange(contract);
        return (new ContractDto
        {
            Broker = contract.Broker,
            InstrumentKey = contract.InstrumentKey,
            ConId = contract.ConId,
            Symbol = contract.Symbol,
            LocalSymbol = contract.LocalSymbol,
            SecurityType = contract.SecurityType,
            Exchange = targetExchange,
            PrimaryExchange = contract.PrimaryExchange,
            Currency = contract.Currency,
            LastTradeDateOrContractMonth = contract.LastTradeDateOrContractMonth,
            Strike = contract.Strike,
            Right = contract.Right,
            Multiplier = contract.Multiplier,
            TradingClass = contract.TradingClass
        }, smart);
    }

    /// <summary>
    /// Whether a given contract can use SMART market depth at all under the broker's advertised
    /// <see cref="BrokerCapabilities.SmartDepth"/> capability. Mirrors the gating that
    /// <see cref="GetDepthContract(ContractDto, bool, BrokerCapabilities)"/> applies before choosing
    /// SMART. Treats an absent Exchange as SMART-routed.
    /// </summary>
    public static bool CanUseSmartDepth(ContractDto contract, BrokerCapabilities capabilities)
        => capabilities.HasFlag(BrokerCapabilities.SmartDepth) && IsSmartRouted(contract);

    /// <summary>Short provenance text for the depth panel's status row, derived from the contract
    /// actually used to open the depth subscription.</summary>
    public static string GetSourceText(ContractDto depthContract, bool isSmartDepth)
        => isSmartDepth
            ? "SMART depth · exchanges you have depth for"
            : (string.IsNullOrWhiteSpace(depthContract.Exchange) ? "Order book" : $"{depthContract.Exchange} depth");

    /// <summary>True when the contract's routing is SMART (also covers an absent Exchange).</summary>
    public static bool IsSmartRouted(ContractDto contract)
        => string.IsNullOrEmpty(contract.Exchange) || contract.Exchange == "SMART";

    /// <summary>
    /// Map a depth-subscription failure into a friendly, levelled message. Returns null for
    /// failures that shouldn't surface to the user.
    /// </summary>
    public static string? GetErrorMessage(BrokerRequestException error, ContractDto depthContract, int maxSubscriptions)
        => error.Kind switch
        {
            BrokerErrorKind.NotSubscribed =>
                ValidationCodes.MarketDepthValidationCodes.MDPVC_003
                    .GetValidationMessage(
                        $"{ContractHelpers.GetDisplayName(depthContract)} on {depthContract.Exchange}",
                        error.ErrorCode ?? string.Empty),
            BrokerErrorKind.LimitReached =>
                ValidationCodes.MarketDepthValidationCodes.MDPVC_002
                    .GetValidationMessage(maxSubscriptions),
            _ => null
        };

    /// <summary>
    /// An empty market-maker string is stored as null, so an empty value and an absent one look the
    /// same downstream.
    /// </summary>
    private static OrderBookLevelDto ToLevel(MarketDepthUpdateDto update)
        => new()
        {
            Price = update.Price,
            Size = update.Size,
            MarketMaker = string.IsNullOrEmpty(update.MarketMaker) ? null : update.MarketMaker
        };
}
