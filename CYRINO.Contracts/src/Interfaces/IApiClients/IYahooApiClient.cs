using CYRINO.Contracts.Dtos.Calendar;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>HTTP client for Yahoo Finance's earnings calendar and earnings history.</summary>
public interface IYahooApiClient
{
    /// <summary>One page of the Yahoo earnings rows for <paramref name="day"/>; <see cref="YahooEarningsPageDto.HasMore"/> tells whether more pages follow.</summary>
    Task<YahooEarningsPageDto> GetEarningsPageAsync(DateOnly day, int offset, CancellationToken cancellationToken = default);

    /// <summary>
    /// The symbol's Yahoo earnings-date history. Returns
    /// empty when the symbol has no earnings history at all.
    /// </summary>
    Task<IReadOnlyList<EarningsReportDto>> GetEarningsHistoryAsync(string symbol, CancellationToken cancellationToken = default);
}
