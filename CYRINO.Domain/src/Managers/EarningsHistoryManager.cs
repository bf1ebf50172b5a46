/*
 * Serves a symbol's earnings report history and measures how the stock price moved around each
 * report. GetReportsAsync fetches reports from the external source and caches them in memory per
 * symbol for a fixed time. MeasureAsync picks a contract for the ticker, loads five years of daily
 * regular-hours bars, pages further back when the earliest report needs older data, and hands the
 * reports and bars to EarningsHistoryHelpers.BuildRows.
 */
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Calendar;
using CYRINO.Contracts.Requests.Charts;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class EarningsHistoryManager(IYahooApiClient yahooApiClient, IContractManager contractManager,
    IChartManager chartManager, TimeProvider timeProvider, ILogger<EarningsHistoryManager> logger)
    : IEarningsHistoryManager {

    private readonly Lock _lock = new();
    /// <summary>
    /// Cache of report lists per converted symbol with the time they were fetched; keys ignore
    /// case, so "aapl" and "AAPL" share an entry.
    /// </summary>
    private readonly Dictionary<string, (IReadOnlyList<EarningsReportDto> Reports, DateTimeOffset Fetched)>
        _reports = new(StringComparer.OrdinalIgnoreCase);

    public async Task<IReadOnlyList<EarningsReportDto>> GetReportsAsync(
        GetEarningsHistoryRequest request,
        CancellationToken cancellationToken = default) {

        request.Validate();

        var symbol = EarningsHistoryHelpers.ToYahooSymbol(request.Symbol);
        var now = timeProvider.GetUtcNow();

        // The lock is taken only around cache access because it cannot be held across an await;
        // two misses at the same time both fetch, and the later write wins.
        lock (_lock) {
            // Refresh skips the cache read, but its result is still stored below.
            if (!request.Refresh && _reports.TryGetValue(symbol, out var cached)
                                 && now - cached.Fetched < EarningsHistoryConstants.ReportsTtl) {
                return cached.Reports;
            }
        }

        // Only the 40 newest reports are kept, newest first.
        var reports = (await yahooApiClient.GetEarningsHistoryAsync(symbol, cancellationToken))
            .OrderByDescending(x => x.Date)
            .Take(40)
            .ToList();

        logger.LogDebug("Earnings history of {Symbol}: {Count} reports", symbol, reports.Count);

        lock (_lock) {
            _reports[symbol] = (reports, now);
        }

        return reports;
    }

    public async Task<IReadOnlyList<EarningsHistoryRowDto>> MeasureAsync(
        MeasureEarningsHistoryRequest request,
        CancellationToken cancellationToken = default) {

        request.Validate();

        // An empty report list returns at once, without a contract search or bar load.
        if (request.Reports.Count == 0) {
            return [];
        }

        var ticker = request.Symbol.Trim().ToUpperInvariant();

        var details = await contractManager.SearchSymbolAsync(ticker, cancellationToken);

        // Contract choice order: the one matching the given ConId when it is positive, else the
        // first stock, else the first result of any type.
        var contract = (details.FirstOrDefault(x => request.ConId > 0 && x.Contract.ConId == request.ConId)
                        ?? details.FirstOrDefault(x => x.Contract.SecurityType == "STK")
                        ?? details.FirstOrDefault())?.Contract;

        if (contract is null) {
            throw new DrabeTiaBadRequestException(ValidationCodes.CalendarValidationCodes.NoStockFound.GetValidationMessage(ticker));
        }

        var bars = await chartManager.GetBarsAsync(
            new GetBarsRequest {
                Contract = contract,
                Timeframe = ChartTimeframe.OneDay,
                Period = ChartPeriod.FiveYears,
                TimeZone = TradeJournalHelpers.GetTradeDayTimeZone(),
                UseRegularTradingHours = true
            },
            cancellationToken);

        var barList = bars.Bars;

        // A bar error fails the call only when no bars came back; partial data is still measured.
        if (barList.Count == 0 && bars.Error is { } barError) {
            throw new DrabeTiaBadRequestException(barError);
        }

        var earliestDate = request.Reports.Min(x => x.Date);
        // Ten days of margin before the earliest report, so the first report has bars before it.
        var needBefore = earliestDate.AddDays(-10);

        var pages = 0;
        // At most three older pages are loaded (pages goes 0, 1, 2), and the loop stops early once
        // the first bar is on or before needBefore or a page comes back empty.
        while (pages++ < 3 && barList.Count > 0 && CalendarStatsHelpers.GetBarDay(barList[0]) > needBefore) {
            var older = await chartManager.GetOlderBarsAsync(
                new GetOlderBarsRequest {
                    Contract = contract,
                    Timeframe = ChartTimeframe.OneDay,
                    UseRegularTradingHours = true,
                    Before = barList[0].Time
                },
                cancellationToken);

            if (older.Count == 0) {
                break;
            }

            barList = BarHelpers.Prepend(older, barList);
        }

        return EarningsHistoryHelpers.BuildRows(request.Reports, barList);
    }
}
