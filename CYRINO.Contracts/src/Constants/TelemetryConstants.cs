/*
 * Holds telemetry timing: sampling and UI probing each second, a ten-times-faster detailed probe,
 * and a one-minute spike-log cooldown.
 */
namespace CYRINO.Contracts.Constants;

public static class TelemetryConstants
{
    public static readonly TimeSpan SampleInterval = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan UiProbeInterval = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan DetailedUiProbeInterval = TimeSpan.FromMilliseconds(100);
    public static readonly TimeSpan SpikeLogCooldown = TimeSpan.FromMinutes(1);
}
