using CYRINO.Contracts.Dtos.Ctrader;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// cTrader Open API client: app authorization plus the <see cref="IBrokerClient"/> surface.
/// Reports app errors (invalid <see cref="CtraderAppDto"/> / rejected token) by throwing <c>CtraderApiException</c>.
/// </summary>
public interface ICtraderApiClient : IBrokerClient, IBrokerSession, IInstrumentClient, IQuoteClient, IDepthClient, IHistoryClient, IAccountClient, ITradingClient
{
    /// <summary>Lists the trading accounts the token's owner authorized.</summary>
    Task<IReadOnlyList<CtraderAccountDto>> GetAccountsAsync(CtraderAppDto app, string accessToken, CancellationToken cancellationToken = default);
}
