using CYRINO.Contracts.Dtos.Gateway;
using CYRINO.Contracts.Requests.Gateway;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Gateway process control, with status snapshots and a change event.
/// </summary>
public interface IGatewayManager
{
    /// <summary>
    /// Status and StatusChanged follow the same snapshot-and-push pattern as the connection
    /// manager.
    /// </summary>
    GatewayStatusDto Status { get; }
    event Action<GatewayStatusDto> StatusChanged;

    /// <summary>
    /// The request the gateway last started with, password kept — the password is read
    /// fresh from the gateway's own settings file at startup and never persisted by
    /// OpEra, so a quick start that flips the read-only toggle relaunches against the
    /// account's same settings. Null when none was left.
    /// </summary>
    StartGatewayRequest? GetLastStartRequest();

    /// <summary>
    /// Starts the gateway with the given request, whose copy GetLastStartRequest returns
    /// afterwards.
    /// </summary>
    Task StartAsync(StartGatewayRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adopts a gateway the server launched minutes before this process started — reads the path
    /// back off the process's command line and goes straight to the running state,
    /// so the page doesn't spend its wait on a relaunch of something already up. False (and
    /// nothing changes) when none is found.
    /// </summary>
    Task<bool> AttachRunningAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// StopAsync takes no token, so stopping cannot be cancelled part way.
    /// </summary>
    Task StopAsync();

    /// <summary>
    /// LocateInstall is synchronous, so it only looks locally and never asks the broker.
    /// </summary>
    GatewayInstallDto LocateInstall();

    /// <summary>
    /// The executable a save means: an executable as given, or the fixed install
    /// file name inside a directory (or an IBCPFE-style install root) as given.
    /// </summary>
    GatewayInstallDto ResolveGatewayPath(string selected);
}
