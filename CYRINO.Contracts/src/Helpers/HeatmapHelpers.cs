/*
 * Helpers for building a stock heatmap. They cover the symbol list and title for a universe,
 * conversion of symbols and contract listings into heatmap stocks, budgeting of market-data lines
 * against a maximum, reading one usable quote with time limits, and turning prices into a change
 * percentage and a colour scale. Layout places the stocks in a two-level squarified treemap:
 * sectors sized by total weight, with stock tiles inside each sector.
 */
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Heatmap;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.Contracts.Helpers;

public static class HeatmapHelpers
{
    public static IReadOnlyList<string> GetSymbols(HeatmapUniverse universe)
    {
        return universe == HeatmapUniverse.Sp500
            ? HeatmapUniverseConstants.Sp500
            : [];
    }

    public static string GetTitle(HeatmapUniverse universe)
    {
        return universe == HeatmapUniverse.Sp500
            ? "S&P 500"
            : universe.ToString();
    }

    public static string ToIbSymbol(string symbol)
    {
        // Dots and hyphens become spaces, so "brk.b" becomes "BRK B".
        return symbol.Trim().ToUpperInvariant().Replace('.', ' ').Replace('-', ' ');
    }

    public static ContractDetailsDto? PickListing(IReadOnlyList<ContractDetailsDto> listings, string ibSymbol)
    {
        // Returns the first listing that has a positive ConId and is a USD stock with a
        // case-insensitive symbol match, or null when none matches.
        return listings.FirstOrDefault(x => x.Contract.ConId > 0
                                            && x.Contract.SecurityType == "STK"
                                            && x.Contract.Currency == "USD"
                                            && string.Equals(x.Contract.Symbol, ibSymbol, StringComparison.OrdinalIgnoreCase));
    }

    public static HeatmapStockDto ToStock(ContractDetailsDto details)
    {
        return new HeatmapStockDto
        {
            Contract = new ContractDto
            {
                ConId = details.Contract.ConId,
                Symbol = details.Contract.Symbol,
                LocalSymbol = details.Contract.LocalSymbol,
                SecurityType = details.Contract.SecurityType,
                Exchange = "SMART",
                PrimaryExchange = details.Contract.PrimaryExchange,
                Currency = details.Contract.Currency,
                TradingClass = details.Contract.TradingClass
            },
            LongName = details.LongName,
            Sector = string.IsNullOrWhiteSpace(details.Industry) ? "Other" : details.Industry.Trim()
        };
    }

    public static bool HasFreeLine(int activeLines, int maxLines)
    {
        // Requires strictly more than 20 spare lines: with max 100 and 80 active, 20 remain and
        // the result is false.
        return maxLines - activeLines > 20;
    }

    public static int GetStreamBudget(int activeLines, int streamedNow, int maxLines)
    {
        // Example: max 100, active 60, already streaming 10 gives 100-60+10-20-15 = 15, which is
        // then clamped into 0..25.
        return Math.Clamp(maxLines - activeLines + streamedNow - 20 - 15, 0, 25);
    }

    public static IReadOnlyList<int> PickLargest(IEnumerable<(int Index, double? MarketCap)> stocks, int count)
    {
        return count <= 0
            ? []
            : stocks.Where(x => x.MarketCap is > 0)
                .OrderByDescending(x => x.MarketCap)
                .Take(count)
                .Select(x => x.Index)
                .ToList();
    }

    public static bool IsNoFreeLine(Exception exception, int maxLines)
    {
        // Broker exceptions are matched by kind. Any other exception matches only if its message
        // equals the validation message formatted with maxLines.
        return exception is BrokerRequestException brokerException
            ? brokerException.Kind == BrokerErrorKind.NoFreeLine
            : exception.Message == MarketDataValidationCodes.MDVC_001.GetValidationMessage(maxLines);
    }

    public static bool IsComplete(QuoteDto quote)
    {
        return quote.Last.HasValue && quote.Close.HasValue;
    }

    public static async Task<QuoteDto?> ReadQuoteAsync(IMarketDataManager marketDataManager, ContractDto contract, TimeProvider timeProvider, CancellationToken cancellationToken)
    {
        // A cached quote that already has a close is returned without opening a subscription.
        if (marketDataManager.GetLatestQuote(contract) is { Close: not null } cached)
        {
            return cached;
        }
        // QuoteBox is shared between the enumeration loop and the timer callback below, so its
        // value is read and written with volatile access.
        QuoteBox box = new();
        using CancellationTokenSource deadline = new(HeatmapConstants.ReadTimeout, timeProvider);
        using CancellationTokenSource read = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, deadline.Token);
        using CancellationTokenSource closeOnly = new(HeatmapConstants.CloseOnlyWait, timeProvider);
        using CancellationTokenRegistration closeOnlyDue = closeOnly.Token.Register(() =>
        {
            // After the close-only wait, a quote that has a close but no last price is accepted.
            // Cancelling read ends the stream early instead of waiting out the full read timeout.
            if (box.Latest?.Close.HasValue == true)
            {
                read.Cancel();
            }
        });
        try
        {
            await foreach (QuoteDto quote in marketDataManager.SubscribeQuotesAsync(contract, read.Token, QuoteExtras.None, "Heatmap").ConfigureAwait(false))
            {
                box.Latest = quote;
                // The loop stops on a quote with both last and close. It also stops on a
                // close-only quote once the close-only window has passed.
                if (IsComplete(quote) || quote.Close.HasValue && closeOnly.IsCancellationRequested)
                {
                    break;
                }
            }
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
        }
        QuoteDto? observed = box.Latest;
        // The last quote seen is returned if it has either a last or a close. Null means nothing
        // useful arrived before the deadline.
        return observed is { Last: not null } or { Close: not null } ? observed : null;
    }

    public static double? GetChangePercent(double? last, double? close)
    {
        // Last 102 and close 100 give 2; a missing value or a non-positive close gives null.
        return last.HasValue && close.HasValue && close.Value > 0
            ? (last.Value - close.Value) / close.Value * 100
            : null;
    }

    public static double GetColorScale(double changePercent)
    {
        // A move of 3% maps to full intensity: 1.5 gives 0.5, and -6 clamps to -1. NaN or infinity
        // gives 0.
        return double.IsFinite(changePercent)
            ? Math.Clamp(changePercent / 3, -1, 1)
            : 0;
    }

    public static HeatmapLayoutDto Layout(IReadOnlyList<(string Group, double Weight)> items, TreemapRectDto bounds, double headerHeight)
    {
        TreemapRectDto?[] tiles = new TreemapRectDto?[items.Count];
        // Items with non-positive or non-finite weight are left out, so their tile stays null.
        // Sectors are ordered by total weight, with ties broken by ordinal name.
        List<(string Group, List<int> Items, double Weight)> sectors = Enumerable.Range(0, items.Count)
            .Where(i => items[i].Weight > 0 && double.IsFinite(items[i].Weight))
            .GroupBy(i => items[i].Group)
            .Select(g => (g.Key, g.ToList(), g.Sum(i => items[i].Weight)))
            .OrderByDescending(x => x.Item3)
            .ThenBy(x => x.Key, StringComparer.Ordinal)
            .ToList();
        List<HeatmapSectorLayoutDto> outputs = new(sectors.Count);
        // rows[i] is used as the rectangle of sectors[i].
        IReadOnlyList<TreemapRectDto> rows = TreemapHelpers.Squarify(sectors.Select(x => x.Item3).ToList(), bounds);
        for (int i = 0; i < sectors.Count; i++)
        {
            TreemapRectDto rect = rows[i];
            // A header is reserved only when the sector is at least three header heights in each
            // direction, for example 60 by 60 for a header of 20. The stock tiles then fill the
            // area below it.
            bool labelled = rect.Height >= headerHeight * 3 && rect.Width >= headerHeight * 3;
            outputs.Add(new HeatmapSectorLayoutDto(sectors[i].Group, rect, labelled));
            TreemapRectDto inner = labelled
                ? rect with
                {
                    Y = rect.Y + headerHeight,
                    Height = rect.Height - headerHeight
                }
                : rect;
            List<int> members = sectors[i].Items;
            IReadOnlyList<TreemapRectDto> leaves = TreemapHelpers.Squarify(members.Select(x => items[x].Weight).ToList(), inner);
            for (int f = 0; f < members.Count; f++)
            {
                // Tiles are stored at each item's original index, so callers can match tiles to
                // their input list.
                tiles[members[f]] = leaves[f];
            }
        }
        return new HeatmapLayoutDto { Sectors = outputs, Tiles = tiles };
    }

    private sealed class QuoteBox
    {
        private QuoteDto? _latest;

        public QuoteDto? Latest
        {
            get => Volatile.Read(ref _latest);
            set => Volatile.Write(ref _latest, value);
        }
    }
}
