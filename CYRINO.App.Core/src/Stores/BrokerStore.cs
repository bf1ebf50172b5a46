/*
 * Copies the connection manager's active broker and capabilities into notifying properties. The
 * constructor seeds both, and every later status change re-reads them on the UI thread. Supports
 * and GetUnavailableText answer from these copies, so they follow the last refresh rather than the
 * manager itself.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Stores;

// Application-level view of the active broker and its supported protocol
// capabilities, for consumers that live outside ConnectedViewModelBase.
public class BrokerStore : ObservableObject
{
    private BrokerKind _activeBroker;

    private BrokerCapabilities _capabilities;

    private readonly IConnectionManager _connectionManager;

    public BrokerStore(IConnectionManager connectionManager)
    {
        _connectionManager = connectionManager;

        ActiveBroker = connectionManager.ActiveBroker;
        Capabilities = connectionManager.Capabilities;

        // The status payload is ignored; Refresh reads the manager's properties, so any status
        // change re-syncs both values.
        connectionManager.StatusChanged += _
            => Dispatcher.UIThread.Post(Refresh);
    }

    public BrokerKind ActiveBroker
    {
        get => _activeBroker;
        // SetProperty raises change notifications only when the value actually differs.
        private set => SetProperty(ref _activeBroker, value);
    }

    public BrokerCapabilities Capabilities
    {
        get => _capabilities;
        private set => SetProperty(ref _capabilities, value);
    }

    public bool Supports(BrokerCapabilities required)
        => BrokerCapabilityHelpers.Supports(Capabilities, required);

    public string GetUnavailableText(BrokerCapabilities required)
        => BrokerCapabilityHelpers.GetUnavailableText(ActiveBroker, Capabilities, required);

    public void Refresh()
    {
        ActiveBroker = _connectionManager.ActiveBroker;
        Capabilities = _connectionManager.Capabilities;
    }
}
