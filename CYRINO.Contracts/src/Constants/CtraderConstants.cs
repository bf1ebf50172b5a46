/*
 * Holds eight read-only time spans, from a 5-second interval up to seven days; HttpTimeout and
 * RequestTimeout share the same 30 seconds.
 */
namespace CYRINO.Contracts.Constants;

public static class CtraderConstants
{
    public static readonly TimeSpan MaxTickWindow = TimeSpan.FromDays(7);
    public static readonly TimeSpan PositionPnlInterval = TimeSpan.FromSeconds(5);
    public static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(10);
    /// <summary>
    /// One day, a seventh of MaxTickWindow.
    /// </summary>
    public static readonly TimeSpan RefreshBefore = TimeSpan.FromDays(1);
    public static readonly TimeSpan SignInTimeout = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan HttpTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Half of HttpTimeout and RequestTimeout.
    /// </summary>
    public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(15);
    public static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);
}
