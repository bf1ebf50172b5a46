using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IApiClients;

// Which backend serves market data, and where those calls go: a direct in-process session, or
// one of the solutions' HTTP servers. LT.Ib sits behind both, so the choice is made here.

public interface IBrokerClientSelector
{
    /// <summary>
    /// This changes on Select, so read Active again after switching rather than caching it.
    /// </summary>
    BrokerKind ActiveBroker { get; }

    // The client to call. Disconnected until ConnectAsync has succeeded.
    IBrokerClient Active { get; }

    // What can be selected on this installation, in the order the picker lists them: mock and
    // IB are always there; cTrader only when its API library is beside the app
    // (BrokerCapabilities.Selectable).
    IReadOnlyList<BrokerKind> Available { get; }

    /// <summary>
    /// Check this before Select. The list leaves out kinds whose library isn't present.
    /// </summary>
    bool IsAvailable(BrokerKind broker);

    // Switching while connected disconnects the old client first.
    void Select(BrokerKind broker);
}
