/*
 * Contract for accounts and one session: a status, the account list, a session that can be null,
 * connect and disconnect, and add or remove accounts by screen name. ReportAccount and
 * ReportSource push a state with an optional message and retry time, ReportAccountName pushes a
 * name that can be null, RefreshScreenNameAsync is async, and Changed carries no data.
 */
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.X;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IXAccountManager
{
    event Action? Changed;
    XStatusDto GetStatus();
    IReadOnlyList<XAccountDto> GetAccounts();
    XSessionDto? GetSession();
    Task<XStatusDto> ConnectAsync(ConnectXRequest request, CancellationToken cancellationToken = default);
    void Disconnect();
    Task<XAccountDto> AddAccountAsync(AddXAccountRequest request, CancellationToken cancellationToken = default);
    void RemoveAccount(string screenName);
    void ReportAccount(string screenName, XAccountState state, string? message = null, DateTimeOffset? retryAt = null);
    void ReportAccountName(string screenName, string? name);
    Task RefreshScreenNameAsync(CancellationToken cancellationToken = default);
    void ReportSource(XConnectionState state, string? message = null, DateTimeOffset? retryAt = null);
}
