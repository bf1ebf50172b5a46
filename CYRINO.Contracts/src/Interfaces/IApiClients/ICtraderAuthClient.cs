using CYRINO.Contracts.Dtos.Ctrader;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// cTrader OAuth2 authorization-code flow: listens for the browser's
/// <c>http://localhost:{port}/?code=…</c> redirect, exchanges the code for tokens, refreshes them.
/// </summary>
public interface ICtraderAuthClient
{
    /// <summary>Listens on <c>localhost:{port}</c> for the browser's redirect and returns its <c>code</c>, or null when none arrives. <paramref name="onListening"/> fires once the listener is up, so the caller can open the browser only after this server is already listening.</summary>
    Task<string?> ReceiveCodeAsync(int port, Func<Task>? onListening, CancellationToken cancellationToken = default);
    /// <summary>
    /// Trades the one-time code from the redirect for access and refresh tokens of this app.
    /// </summary>
    Task<CtraderTokenDto> ExchangeCodeAsync(CtraderAppDto app, string code, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets a fresh token pair from a stored refresh token, without the browser step.
    /// </summary>
    Task<CtraderTokenDto> RefreshAsync(CtraderAppDto app, string refreshToken, CancellationToken cancellationToken = default);
}
