/*
 * Owns the life cycle of an IB Gateway process and publishes its state through Status, which logs
 * each transition and raises StatusChanged. StartAsync first tries to adopt a Gateway already
 * listening on an API port. Otherwise it launches the install found under the requested path and
 * polls the candidate ports until one opens, the process exits, the caller cancels or a timeout
 * passes; it then saves the trading mode and connects the connection manager. An attached external
 * Gateway is never stopped, only disconnected. StopAsync disconnects before stopping its own
 * process, and a constructor handler turns an unexpected exit of a running, owned Gateway into
 * Failed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Gateway;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Contracts.Requests.Gateway;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;

namespace CYRINO.Domain.Managers
{
    public class GatewayManager : IGatewayManager
    {
        private readonly IGatewayProcess _gatewayProcess;
        private readonly IIbInstallProbe _installProbe;
        private readonly IConnectionManager _connectionManager;
        private readonly ISettingsRepository _settingsRepository;
        private readonly TimeProvider _timeProvider;
        private readonly ILogger<GatewayManager> _logger;

        /// <summary>
        /// Starts as Stopped; every later change goes through the Status setter.
        /// </summary>
        private GatewayStatusDto _status = new() { State = GatewayState.Stopped };

        public GatewayManager(
            IGatewayProcess gatewayProcess,
            IIbInstallProbe installProbe,
            IConnectionManager connectionManager,
            ISettingsRepository settingsRepository,
            TimeProvider timeProvider,
            ILogger<GatewayManager> logger)
        {
            _logger = logger;
            _gatewayProcess = gatewayProcess;
            _installProbe = installProbe;
            _connectionManager = connectionManager;
            _settingsRepository = settingsRepository;
            _timeProvider = timeProvider;

            // Runs on every exit of the process. While StartAsync is waiting, the state is
            // Starting or AwaitingLogin, so this handler returns early and the start loop sees the
            // exit through its own onExited handler.
            _gatewayProcess.Exited += exitCode =>
            {
                // only an unexpected death of the running Gateway, not the deliberate shutdowns
                if (Status.State != GatewayState.Running || Status.IsExternal)
                    return;

                _logger.LogWarning("IB Gateway exited after login (code {ExitCode}): closing the connection", exitCode);
                // Failed is set before the shutdown call, so listeners see the reason before the
                // connection drops.
                Status = new GatewayStatusDto
                {
                    State = GatewayState.Failed,
                    Error = ValidationCodes.GatewayValidationCodes.ExitedAfterLogin.GetValidationMessage(exitCode)
                };

                // no session left to drop: just tell the UI the link is down
                _ = _connectionManager.ShutdownAsync();
            };
        }

        #region Events

        public event Action<GatewayStatusDto>? StatusChanged;
        #endregion

        #region Properties

        /// <summary>
        /// The setter is private. Each assignment logs the transition (Warning for Failed,
        /// Information otherwise), stores the value, then raises StatusChanged synchronously.
        /// </summary>
        public GatewayStatusDto Status
        {
            get => _status;
            private set
            {
                _logger.Log(value.State == GatewayState.Failed ? LogLevel.Warning : LogLevel.Information,
                    "Gateway {State} (was {Previous}){Mode}{Port}{External}{Error}",
                    value.State, _status?.State,
                    value.TradingMode is { } mode ? $", {mode}" : "",
                    value.ApiPort is { } port ? $", API port {port}" : "",
                    value.IsExternal ? ", already running (not started by this app)" : "",
                    value.Error is null ? "" : ": " + value.Error);
                _status = value;
                // Raised after storing, so a handler that reads Status sees the new value.
                StatusChanged?.Invoke(value);
            }
        }
        #endregion

        #region Functions

        public StartGatewayRequest GetLastStartRequest()
        {
            // Returns the saved path and version as they are; nothing is validated here.
            var settings = _settingsRepository.Get().Gateway;
            return new StartGatewayRequest { GatewayPath = settings.GatewayPath, GatewayVersion = settings.GatewayVersion };
        }

        public async Task StartAsync(StartGatewayRequest request, CancellationToken cancellationToken = default)
        {
            request.Validate();

            // Rejects a second start while this app's process runs or an external Gateway is
            // attached.
            if (_gatewayProcess.IsRunning || Status.IsExternal)
                throw new DrabeTiaBadRequestException(ValidationCodes.GatewayValidationCodes.AlreadyRunning.GetValidationMessage());

            // Gateway already running (probably via IBC scripts, or a previous LT alive)
            if (await AttachRunningAsync(cancellationToken))
                return;

            // a folder of Gateway/TWS installs holds several versions: the selected one or the only one
            var launcher = GatewayInstallHelpers.FindLauncher(_installProbe, request.GatewayPath, request.GatewayVersion,
                    OperatingSystem.IsWindows())
                ?? throw new DrabeTiaBadRequestException(ValidationCodes.GatewayValidationCodes.NoInstallFound.GetValidationMessage(request.GatewayPath, request.GatewayVersion));
            _logger.LogInformation("Start IB Gateway {Version} from {Path}: launcher {Launcher}", request.GatewayVersion, request.GatewayPath, launcher);

            // remember the location for the next launches
            var settings = _settingsRepository.Get();
            // Path and version are saved before launching, so they persist even when the start
            // then fails.
            settings.Gateway.GatewayPath = request.GatewayPath;
            settings.Gateway.GatewayVersion = request.GatewayVersion;
            _settingsRepository.Save(settings);

            // Pairs of trading mode and API port, ordered by GetApiPorts from the saved trading
            // mode; any of them may open depending on the login.
            var ports = GatewayHelpers.GetApiPorts(settings.Gateway.TradingMode);
            Status = new GatewayStatusDto { State = GatewayState.Starting };

            // The local handler captures the exit code, and ??= keeps the first one reported.
            int? exitCode = null;
            void onExited(int code) => exitCode ??= code;

            (TradingMode Mode, int Port)? opened = null;
            string? error = null;
            var cancelled = false;

            // Subscribed before Start so an immediate exit is not missed; the finally block
            // unsubscribes on every path.
            _gatewayProcess.Exited += onExited;
            try
            {
                _gatewayProcess.Start(launcher);
                Status = new GatewayStatusDto { State = GatewayState.AwaitingLogin };

                var deadline = _timeProvider.GetUtcNow() + GatewayConstants.StartTimeout;
                // Loops while the process is alive and the state is still AwaitingLogin; a
                // concurrent StopAsync setting Stopping ends the wait.
                while (exitCode is null && Status.State == GatewayState.AwaitingLogin)
                {
                    foreach (var port in ports)
                        if (await _gatewayProcess.IsPortOpenAsync(port.Port, cancellationToken))
                        {
                            // The first open port wins. The break leaves only the foreach, so the
                            // check below also leaves the while loop.
                            opened = port;
                            break;
                        }

                    if (opened is not null)
                        break;

                    // The deadline is checked after the port scan, so a port that opens on the
                    // last poll is still taken.
                    if (_timeProvider.GetUtcNow() > deadline)
                    {
                        error = ValidationCodes.GatewayValidationCodes.NoLogin.GetValidationMessage(GatewayConstants.StartTimeout.TotalMinutes);
                        break;
                    }

                    // The delay runs on the same _timeProvider clock that the deadline uses.
                    await Task.Delay(GatewayConstants.StartPollInterval, _timeProvider, cancellationToken);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                _logger.LogInformation("IB Gateway start cancelled while waiting for the login");
                // Counts as cancelled only when the caller's token asked for it; any other
                // OperationCanceledException falls to the general catch and becomes an error.
                cancelled = true;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "IB Gateway start failed");
                // Any other failure, including Start throwing, is kept as the error message and
                // ends in Failed.
                error = exception.Message;
            }
            finally
            {
                _gatewayProcess.Exited -= onExited;
            }

            // If StopAsync ran meanwhile, it owns the shutdown; returning here avoids overwriting
            // its state.
            if (Status.State is GatewayState.Stopped or GatewayState.Stopping)
                return;

            if (opened is null)
            {
                // gave up (cancelled, exited, no login): Gateway off
                _logger.LogInformation("No API port opened (exit code {ExitCode}, cancelled {Cancelled}, error {Error})", exitCode, cancelled, error);
                // The process is stopped on every give-up path, even if it has already exited.
                await _gatewayProcess.StopAsync();
                // Timeout gives Failed with the NoLogin message; cancellation gives Stopped
                // without an error; exit code 0 gives Stopped; exit code 1 gives Stopped carrying
                // the ExitedBeforeLogin message, since only a non-null error selects Failed.
                Status = new GatewayStatusDto
                {
                    State = error is not null ? GatewayState.Failed : GatewayState.Stopped,
                    Error = error ?? (cancelled || exitCode is null or 0
                        ? null
                        : ValidationCodes.GatewayValidationCodes.ExitedBeforeLogin.GetValidationMessage(exitCode))
                };
                return;
            }

            // hop to the port the user logged on (paper or live)
            settings = _settingsRepository.Get();
            // Settings are reloaded, so this write starts from the currently saved values; the
            // port that opened tells which mode the user logged into.
            settings.Gateway.TradingMode = opened.Value.Mode;
            _settingsRepository.Save(settings);
            // Once the state is Running, the constructor's exit handler treats any later exit of
            // the process as a failure.
            Status = new GatewayStatusDto { State = GatewayState.Running, TradingMode = opened.Value.Mode, ApiPort = opened.Value.Port };

            // connect automatically, unless a session is already open
            if (_connectionManager.Status.State != ConnectionState.Connected)
                await _connectionManager.ConnectAsync(new ConnectRequest
                {
                    Host = "127.0.0.1",
                    Port = opened.Value.Port,
                    ClientId = _connectionManager.GetLastConnectRequest().ClientId
                }, cancellationToken);
        }

        /// <summary>
        /// Returns false when this app's process runs or a Gateway is already attached; otherwise
        /// it adopts the first open port, in GetApiPorts order, as an external Gateway.
        /// </summary>
        public async Task<bool> AttachRunningAsync(CancellationToken cancellationToken = default)
        {
            if (_gatewayProcess.IsRunning || Status.IsExternal)
                return false;

            // the mode saved by the last login comes first
            var mode = _settingsRepository.Get().Gateway.TradingMode;
            foreach (var (openMode, port) in GatewayHelpers.GetApiPorts(mode))
                if (await _gatewayProcess.IsPortOpenAsync(port, cancellationToken))
                {
                    _logger.LogInformation("A Gateway is already listening on {Port} ({Mode}): using it", port, openMode);
                    // IsExternal makes StopAsync and the exit handler leave this process alone.
                    Status = new GatewayStatusDto { State = GatewayState.Running, TradingMode = openMode, ApiPort = port, IsExternal = true };

                    // connect automatically, unless a session is already open
                    if (_connectionManager.Status.State != ConnectionState.Connected)
                        await _connectionManager.ConnectAsync(new ConnectRequest
                        {
                            Host = "127.0.0.1",
                            Port = port,
                            ClientId = _connectionManager.GetLastConnectRequest().ClientId
                        }, cancellationToken);

                    // Returns true even when ConnectAsync was skipped because a session was
                    // already connected.
                    return true;
                }

            return false;
        }

        public async Task StopAsync()
        {
            // external Gateway: not ours to stop
            if (Status.IsExternal)
            {
                // External Gateway: only the session is closed before reporting Stopped.
                if (_connectionManager.Status.State != ConnectionState.Disconnected)
                    await _connectionManager.DisconnectAsync();
                Status = new GatewayStatusDto { State = GatewayState.Stopped };
                return;
            }

            // No owned process (never started or already gone): the state is just reset to
            // Stopped.
            if (!_gatewayProcess.IsRunning)
            {
                Status = new GatewayStatusDto { State = GatewayState.Stopped };
                return;
            }

            // Stopping keeps mode and port for listeners, and it makes a StartAsync still waiting
            // for login leave its loop and return without touching the state.
            Status = new GatewayStatusDto { State = GatewayState.Stopping, TradingMode = Status.TradingMode, ApiPort = Status.ApiPort };

            // close the TWS session first, clean logout
            if (_connectionManager.Status.State != ConnectionState.Disconnected)
                await _connectionManager.DisconnectAsync();

            // The process is stopped only after the disconnect has finished.
            await _gatewayProcess.StopAsync();
            Status = new GatewayStatusDto { State = GatewayState.Stopped };
        }

        public GatewayInstallDto LocateInstall()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Candidates are derived from the user profile folder; when none holds a Gateway, an
            // empty dto is returned instead of null.
            return GatewayInstallHelpers.FindGateway(_installProbe, GatewayInstallHelpers.GetGatewayCandidates(home, OperatingSystem.IsWindows()))
                ?? new GatewayInstallDto();
        }

        public GatewayInstallDto ResolveGatewayPath(string selected)
        {
            // A folder that doesn't resolve to a Gateway install is rejected as a bad request
            // naming the selected path.
            return GatewayInstallHelpers.ResolveGatewayPath(_installProbe, selected)
                ?? throw new DrabeTiaBadRequestException(ValidationCodes.GatewayValidationCodes.NotGatewayFolder.GetValidationMessage(selected));
        }
        #endregion
    }
}
