/*
 * Holds seven read-only timings ranging from 250 ms to 30 seconds.
 */
namespace CYRINO.Contracts.Constants;

public static class HeatmapConstants
{
    public static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan CloseOnlyWait = TimeSpan.FromSeconds(3);
    public static readonly TimeSpan RedrawInterval = TimeSpan.FromMilliseconds(500);
    /// <summary>
    /// Fifteen seconds, longer than ReadTimeout's ten.
    /// </summary>
    public static readonly TimeSpan LookupTimeout = TimeSpan.FromSeconds(15);
    public static readonly TimeSpan MinPassInterval = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan LineWait = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// Five seconds, twenty times LineWait.
    /// </summary>
    public static readonly TimeSpan RefusedLineBackoff = TimeSpan.FromSeconds(5);
}
