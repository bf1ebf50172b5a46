using IBKR.Net;

namespace CYRINO.Ibkr;

/// <summary>The IBKR.Net library the app runs on, for the startup log.</summary>
public static class IbkrNetInfo
{
    public static string Version { get; } = typeof(IbkrClient).Assembly.GetName().Version?.ToString() ?? "unknown";
}
