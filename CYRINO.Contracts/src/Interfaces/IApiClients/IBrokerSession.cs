using CYRINO.Contracts.Dtos.Brokers;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Connection;

namespace CYRINO.Contracts.Interfaces.IApiClients;

// The connection and the broker's clock - the part of the client that isn't a market data walk
// (IBrokerClient). A session is always one broker; Broker and Capabilities say which (CLAUDE.md:
// intersect with Capabilities before calling, so no branch here reads the backend's identity -
// the whole point is that LT.Ib stays behind the same interface). Calls on a broker without a
// session (mock) throw UnsupportedCapabilityException.

public interface IBrokerSession
{
    // What this session is: IB for both its hosts, and whichever backend the selector picked.
    BrokerKind Broker { get; }

    /// <summary>
    /// Check this before calling optional features. Calls the broker can't serve throw
    /// UnsupportedCapabilityException.
    /// </summary>
    BrokerCapabilities Capabilities { get; }

    // The backend's capacity limits for this environment (see BrokerLimitsDto).
    BrokerLimitsDto Limits { get; }

    /// <summary>
    /// Accounts stays empty until the handshake arrives, so being connected doesn't mean an account
    /// is known yet.
    /// </summary>
    bool IsConnected { get; }

    // Accounts behind the configured login (IB only): a single one for an individual login, one
    // per master-group member for an advisor login. Empty until the connection's handshake has
    // arrived.
    IReadOnlyList<string> Accounts { get; }

    // IB: connects to the bridge and waits for the handshake (up to 10s). cTrader: opens the
    // session and completes the account login (the SDK launches its own handshakes). Mock: no-op.
    Task ConnectAsync(BrokerConnectRequest request, CancellationToken cancellationToken = default);

    // Ends the session. If live streams are still running they're completed first, so no consumer
    // is left waiting on data that can't arrive anymore.
    Task DisconnectAsync();

    // The broker's own clock (see IbSession for IB). Used for trade execution sanity, never for
    // candle timestamps, which stay native broker time.
    Task<DateTimeOffset> GetServerTimeAsync(CancellationToken cancellationToken = default);
}
