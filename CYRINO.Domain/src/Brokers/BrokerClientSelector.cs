/*
 * Holds the registered broker clients and tracks which one is active: the constructor picks the
 * broker saved in settings, falling back to the first client when none matches, and Select swaps
 * the choice at runtime.
 */
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IRepositories;

namespace CYRINO.Domain.Brokers;

public class BrokerClientSelector : IBrokerClientSelector
{
    private readonly IReadOnlyList<IBrokerClient> _clients;
    /// <summary>
    /// Volatile so that a Select made on one thread is seen by readers of Active on other threads.
    /// </summary>
    private volatile IBrokerClient _active;

    public BrokerClientSelector(IReadOnlyList<IBrokerClient> clients
        , ISettingsRepository settingsRepository)
    {
        if (clients.Count == 0)
        {
            throw new ArgumentException("At least one broker's client is needed.", nameof(clients));
        }

        _clients = clients;
        BrokerKind saved = settingsRepository.Get().ActiveBroker;
        _active = clients.FirstOrDefault(x => x.Broker == saved) ?? clients[0];
        Available = [.. clients.Select(x => x.Broker)];
    }

    // ── IBrokerClientSelector ────────────────────────────────────────────
    public BrokerKind ActiveBroker => _active.Broker;

    public IBrokerClient Active => _active;

    public IReadOnlyList<BrokerKind> Available { get; }

    public bool IsAvailable(BrokerKind broker) 
        => _clients.Any(x => x.Broker == broker);

    public void Select(BrokerKind broker)
    {
        // An unknown broker throws before assignment, so the previous active client stays
        // selected.
        _active = _clients.FirstOrDefault(x => x.Broker == broker)
                     ?? throw new InvalidOperationException($"The app has no {broker} client.");
    }
}
