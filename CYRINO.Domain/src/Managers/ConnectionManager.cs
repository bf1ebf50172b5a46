using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Connection;
using DrabeTia.Validation.Domain;

namespace CYRINO.Domain.Managers
{
    /// <summary>
    /// The one broker session of the app, through the broker the selector has active. A session that drops is
    /// reconnected by <see cref="CheckHealthAsync"/> with the saved settings, waiting
    /// <see cref="ConnectionHelpers.GetReconnectDelay"/> between attempts; a deliberate disconnect ends that.
    /// </summary>
    public class ConnectionManager : IConnectionManager
    {
        private readonly IBrokerClientSelector _selector;
        private readonly ICtraderLoginManager _ctraderLoginManager;
        private readonly ISettingsRepository _settingsRepository;
        private readonly TimeProvider _timeProvider;
        private readonly ILogger<ConnectionManager> _logger;

        /// <summary>Connects, disconnects and health checks run one at a time.</summary>
        private readonly SemaphoreSlim _gate = new(1, 1);

        private ConnectionStatusDto _status = new() { State = ConnectionState.Disconnected, Broker = BrokerKind.None };

        public ConnectionManager(
            IBrokerClientSelector selector,
            ICtraderLoginManager ctraderLoginManager,
            ISettingsRepository settingsRepository,
            TimeProvider timeProvider,
            ILogger<ConnectionManager> logger)
        {
            _selector = selector;
            _ctraderLoginManager = ctraderLoginManager;
            _settingsRepository = settingsRepository;
            _timeProvider = timeProvider;
            _logger = logger;
        }

        #region Events

        public event Action<ConnectionStatusDto>? StatusChanged;
        #endregion

        #region Properties

        public ConnectionStatusDto Status
        {
            get => _status;
            private set
            {
                // The level is picked from the new state, and the previous state is read here
                // because _status is only overwritten on the next line.
                _logger.Log(value.State is ConnectionState.Failed or ConnectionState.Reconnecting ? LogLevel.Warning : LogLevel.Information,
                    "Connection {State} (was {Previous}) {Endpoint}{Error}", value.State, _status.State, value.Endpoint,
                    value.Error is null ? "" : ": " + value.Error);
                _status = value;
                // The event fires after _status is updated, so handlers reading Status see the new
                // value. Handlers run inside the caller's hold on _gate, which is not reentrant,
                // so a handler that blocks on ConnectAsync, DisconnectAsync or SwitchBrokerAsync
                // would never get the gate.
                StatusChanged?.Invoke(value);
            }
        }

        public BrokerKind ActiveBroker => _selector.ActiveBroker;

        /// <summary>
        /// Capabilities are reported only while Connected. Every other state, Reconnecting
        /// included, yields None.
        /// </summary>
        public BrokerCapabilities Capabilities => Status.State == ConnectionState.Connected ? _selector.Active.Capabilities : BrokerCapabilities.None;
        #endregion

        #region Functions

        public ConnectRequest? GetLastConnectRequest() => ConnectionHelpers.GetIbkrConnectRequest(_settingsRepository.Get());

        public Task ConnectAsync(ConnectRequest request, CancellationToken cancellationToken = default)
        {
            request.Validate();
            // The IBKR request is validated on its own, then wrapped and validated again as a
            // broker request.
            return ConnectAsync(BrokerConnectRequest.ForIbkr(request), cancellationToken);
        }

        public async Task ConnectAsync(BrokerConnectRequest request, CancellationToken cancellationToken = default)
        {
            request.Validate();

            // The wait sits outside the try, so Release runs only once the gate was actually
            // taken. A cancellation while waiting throws without releasing.
            await _gate.WaitAsync(cancellationToken);
            try
            {
                // Switching broker here goes through SelectAsync, which closes the old broker's
                // session before the new one connects.
                if (request.Broker != _selector.ActiveBroker)
                    await SelectAsync(request.Broker);

                Status = new ConnectionStatusDto { State = ConnectionState.Connecting, Broker = request.Broker, Endpoint = ConnectionHelpers.GetEndpoint(request) };
                try
                {
                    await OpenAsync(request, cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
                {
                    _logger.LogWarning(ex, "Connecting to {Endpoint} failed", ConnectionHelpers.GetEndpoint(request));
                    // Failed does not start reconnects, because CheckHealthAsync acts only on
                    // Connected or Reconnecting.
                    Status = new ConnectionStatusDto { State = ConnectionState.Failed, Broker = request.Broker, Endpoint = ConnectionHelpers.GetEndpoint(request), Error = ex.Message };
                }
            }
            finally
            {
                _gate.Release();
            }
        }

        public async Task SwitchBrokerAsync(SwitchBrokerRequest request)
        {
            request.Validate();

            await _gate.WaitAsync();
            try
            {
                await SelectAsync(request.Broker);
                // After a switch the new broker starts Disconnected; the caller has to connect it.
                Status = new ConnectionStatusDto { State = ConnectionState.Disconnected, Broker = request.Broker };
            }
            finally
            {
                _gate.Release();
            }
        }

        public async Task DisconnectAsync()
        {
            await _gate.WaitAsync();
            try
            {
                await _selector.Active.DisconnectAsync();
                // Disconnected ends any reconnect loop, since CheckHealthAsync ignores that state.
                Status = new ConnectionStatusDto { State = ConnectionState.Disconnected, Broker = _selector.ActiveBroker };
            }
            finally
            {
                _gate.Release();
            }
        }

        public async Task ShutdownAsync()
        {
            try
            {
                await DisconnectAsync();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that shutdown carries on.
                _logger.LogWarning(ex, "Closing the broker session failed");
            }
        }

        /// <summary>
        /// Notices a session that has dropped and turns it into a reconnect, then makes each attempt once its time has
        /// come. Skipped while a connect or disconnect is running.
        /// </summary>
        public async Task CheckHealthAsync(CancellationToken cancellationToken = default)
        {
            // A zero timeout returns false at once when the gate is held, so a busy check is
            // skipped rather than queued.
            if (!await _gate.WaitAsync(0, cancellationToken))
                return;
            try
            {
                var status = Status;
                if (status.State == ConnectionState.Connected && !_selector.Active.IsConnected)
                {
                    // Noticing the drop only schedules attempt 0, after GetReconnectDelay(0). No
                    // attempt is made in the same call.
                    Status = Reconnecting(status, 0, "The connection to the broker was lost.");
                    return;
                }

                if (status.State != ConnectionState.Reconnecting || _timeProvider.GetUtcNow() < status.NextAttemptAt)
                    return;

                var request = ConnectionHelpers.GetReconnectRequest(_settingsRepository.Get());
                // With no saved request, or one saved for another broker, reconnecting stops and
                // the session goes Disconnected.
                if (request is null || request.Broker != _selector.ActiveBroker)
                {
                    Status = new ConnectionStatusDto { State = ConnectionState.Disconnected, Broker = _selector.ActiveBroker };
                    return;
                }

                try
                {
                    await OpenAsync(request, cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
                {
                    _logger.LogInformation(ex, "Reconnect attempt {Attempt} failed", status.ReconnectAttempt + 1);
                    // Each failure raises the count by one. After the first failed attempt
                    // ReconnectAttempt is 1 and the next wait is GetReconnectDelay(1).
                    Status = Reconnecting(status, status.ReconnectAttempt + 1, ex.Message);
                }
            }
            finally
            {
                _gate.Release();
            }
        }

        /// <summary>
        /// NextAttemptAt counts from now, not from the previous schedule. Broker and Endpoint are
        /// carried over from the previous status.
        /// </summary>
        private ConnectionStatusDto Reconnecting(ConnectionStatusDto previous, int attempt, string error) => new()
        {
            State = ConnectionState.Reconnecting,
            Broker = previous.Broker,
            Endpoint = previous.Endpoint,
            Error = error,
            ReconnectAttempt = attempt,
            NextAttemptAt = _timeProvider.GetUtcNow() + ConnectionHelpers.GetReconnectDelay(attempt),
        };

        /// <summary>Connects the active client and, once connected, saves the request as the one reconnects use.</summary>
        private async Task OpenAsync(BrokerConnectRequest request, CancellationToken cancellationToken)
        {
            var settings = _settingsRepository.Get();
            if (request.Broker == BrokerKind.CTrader)
                request = await _ctraderLoginManager.CompleteConnectRequestAsync(request, cancellationToken);
            else if (request.Ibkr is { } ibkr)
                ibkr.MarketDataType ??= settings.General.MarketDataType;

            var client = _selector.Active;
            await client.ConnectAsync(request, cancellationToken);

            // Settings are read again after the await so the save starts from their current state.
            // This runs only after a successful ConnectAsync, so a failed connect leaves the saved
            // reconnect request as it was.
            settings = _settingsRepository.Get();
            settings.ActiveBroker = request.Broker;
            if (request.Ibkr is { } connected)
            {
                settings.Connection.Host = connected.Host;
                settings.Connection.Port = connected.Port;
                settings.Connection.ClientId = connected.ClientId;
            }
            if (request.CTrader is { } ctrader)
            {
                settings.CTrader.AccountId = ctrader.AccountId;
                settings.CTrader.IsLive = ctrader.IsLive;
            }
            _settingsRepository.Save(settings);

            DateTimeOffset? serverTime = null;
            try
            {
                // The server time is optional. A failure is logged at debug level and the connect
                // still counts, but cancellation propagates.
                serverTime = await client.GetServerTimeAsync(cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogDebug(ex, "The broker's clock could not be read");
            }

            // Connected is set last, after the settings save, so a Connected status always has its
            // request saved.
            Status = new ConnectionStatusDto
            {
                State = ConnectionState.Connected,
                Broker = request.Broker,
                Endpoint = ConnectionHelpers.GetEndpoint(request),
                ServerTime = serverTime,
                Accounts = client.Accounts,
            };
        }

        /// <summary>Closes the session of the broker that was active and makes the other one active, remembered in settings.</summary>
        private async Task SelectAsync(BrokerKind broker)
        {
            // Any state but Disconnected, Failed included, closes the old client before Select.
            if (Status.State != ConnectionState.Disconnected)
                await _selector.Active.DisconnectAsync();
            _selector.Select(broker);

            var settings = _settingsRepository.Get();
            settings.ActiveBroker = broker;
            _settingsRepository.Save(settings);
        }
        #endregion
    }
}
