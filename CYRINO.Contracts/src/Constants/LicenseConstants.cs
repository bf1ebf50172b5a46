/*
 * Holds six read-only time spans, from one minute to seven days.
 */
namespace CYRINO.Contracts.Constants;

public static class LicenseConstants
{
    public static readonly TimeSpan GracePeriod = TimeSpan.FromDays(7);
    public static readonly TimeSpan HttpTimeout = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Three days, under the seven-day GracePeriod.
    /// </summary>
    public static readonly TimeSpan ExpiryWarningLead = TimeSpan.FromDays(3);
    public static readonly TimeSpan ExpiryCheckMargin = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Six hours, 72 times RetryInterval.
    /// </summary>
    public static readonly TimeSpan RevalidateInterval = TimeSpan.FromHours(6);
}
