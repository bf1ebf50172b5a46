using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Runs telemetry as the settings say, follows setting changes, and stops the UI latency probe that App starts once the UI is up.
/// </summary>
public class TelemetryService : IHostedService
{
    private readonly ITelemetryManager _telemetryManager;
    private readonly ISettingsManager _settingsManager;
    private readonly UiLatencyProbe _probe;

    public TelemetryService(ITelemetryManager telemetryManager, ISettingsManager settingsManager, UiLatencyProbe probe)
    {
        _telemetryManager = telemetryManager;
        _settingsManager = settingsManager;
        _probe = probe;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        Configure(_settingsManager.GetAppSettings());
        _settingsManager.AppSettingsChanged += Configure;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _settingsManager.AppSettingsChanged -= Configure;
        _probe.Dispose();
        _telemetryManager.Stop();
        return Task.CompletedTask;
    }

    private void Configure(AppSettingsDto settings) => _telemetryManager.Configure(settings.Telemetry, settings.DetailedTelemetry);
}
