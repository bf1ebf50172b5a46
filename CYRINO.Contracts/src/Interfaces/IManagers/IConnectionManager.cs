using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Connection;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Broker connection lifecycle. Status is the current snapshot and StatusChanged pushes each new
/// one.
/// </summary>
public interface IConnectionManager
{
    /// <summary>
    /// Status can be read at any time. StatusChanged passes the same DTO shape, so handlers need
    /// not read Status again.
    /// </summary>
    ConnectionStatusDto Status { get; }
    event Action<ConnectionStatusDto> StatusChanged;

    /// <summary>
    /// The chosen broker, connected or not — the page that prompts the login flow logs in to it.
    /// </summary>
    BrokerKind ActiveBroker { get; }

    /// <summary>
    /// What the live adapter can honor, or <see cref="BrokerCapabilities.None"/> while disconnected.
    /// Pages grey out what the broker can't serve under the live backend rather than hiding it —
    /// the page opens under outage and backend switches alike, and greyed gives them both.
    /// </summary>
    BrokerCapabilities Capabilities { get; }

    /// <summary>
    /// The last successfully connected profile (key excluded — it goes through
    /// the login manager's input immediately and never leaves that boundary).
    /// Null until the first successful connect, or after a deliberate disconnect.
    /// </summary>
    ConnectRequest? GetLastConnectRequest();

    /// <summary>
    /// Connects the account the saved cTrader login is signed in to. The live OAuth session
    /// does it alone, and one without an account comes back as a clean failure.
    /// </summary>
    Task ConnectAsync(BrokerConnectRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The overload for a plain ConnectRequest profile; the BrokerConnectRequest overload above
    /// covers the cloud login.
    /// </summary>
    Task ConnectAsync(ConnectRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// SwitchBrokerAsync, DisconnectAsync and ShutdownAsync take no cancellation token, so a caller
    /// cannot abandon them part way.
    /// </summary>
    Task SwitchBrokerAsync(SwitchBrokerRequest request);
    Task DisconnectAsync();
    Task ShutdownAsync();
    /// <summary>
    /// CheckHealthAsync returns no value; any result it produces can only surface through Status
    /// and StatusChanged.
    /// </summary>
    Task CheckHealthAsync(CancellationToken cancellationToken = default);
}
