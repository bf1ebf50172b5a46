using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Fundamentals;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// HTTP client for SEC EDGAR data: the ticker map, XBRL facts and current filings.
/// </summary>
public interface ISecApiClient
{
    /// <summary>
    /// Ticker → CIK from SEC's <c>company_tickers.json</c>.
    /// </summary>
    Task<IReadOnlyDictionary<string, int>> GetTickerCiksAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Every <c>EntityCommonStockSharesOutstanding</c> fact in the filer's XBRL history.
    /// </summary>
    Task<IReadOnlyList<SecFactDto>> GetSharesOutstandingFactsAsync(int cik, CancellationToken cancellationToken = default);

    /// <summary>
    /// Share count facts read from the filer's <c>companyfacts</c> data.
    /// </summary>
    Task<IReadOnlyList<SecFactDto>> GetCompanyShareFactsAsync(int cik, CancellationToken cancellationToken = default);

    /// <summary>
    /// Share count facts from the filer's most recent 10-K or 10-Q report.
    /// </summary>
    Task<IReadOnlyList<SecFactDto>> GetLatestFilingShareFactsAsync(int cik, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recent filings of <paramref name="form"/> from SEC's current-filings index, starting at <paramref name="start"/>.
    /// </summary>
    Task<IReadOnlyList<SecCurrentFilingDto>> GetCurrentFilingsAsync(string form, int start, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every fact for <paramref name="concepts"/> in the filer's XBRL data.
    /// </summary>
    Task<SecCompanyFactsDto> GetCompanyFinancialFactsAsync(int cik, IReadOnlyCollection<string> concepts, CancellationToken cancellationToken = default);
}
