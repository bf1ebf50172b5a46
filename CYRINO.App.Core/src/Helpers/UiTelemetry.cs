using Avalonia.Threading;
using CYRINO.Contracts.Telemetry;

namespace CYRINO.App.Helpers;

/// <summary>
/// Times UI actions in the process-wide telemetry registry (CYRINO.Contracts.Telemetry.TelemetryCounters.Shared).
/// Posting a UI action through this helper times it under its source name.
/// </summary>
public static class UiTelemetry
{
    public static void Post(string source, System.Action action)
        => Dispatcher.UIThread.Post(Wrap(source, action));

    public static void Post(string source, System.Action action, DispatcherPriority priority)
        => Dispatcher.UIThread.Post(Wrap(source, action), priority);

    /// <summary>Times a callback that is not posted through the dispatcher.</summary>
    public static TelemetryScope Measure(string source) => TelemetryCounters.Shared.Time(source);

    /// <summary>
    /// The scope is disposed even if the action throws, so the time is still recorded before the
    /// exception propagates.
    /// </summary>
    public static System.Action Wrap(string source, System.Action action)
        => () => { using var t = Measure(source); action(); };
}
