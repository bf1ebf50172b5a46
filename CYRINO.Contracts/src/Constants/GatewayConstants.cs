/*
 * Holds a three-minute limit and a two-second step, so 90 steps fit.
 */
namespace CYRINO.Contracts.Constants;

public static class GatewayConstants
{
    public static readonly TimeSpan StartTimeout = TimeSpan.FromMinutes(3);
    public static readonly TimeSpan StartPollInterval = TimeSpan.FromSeconds(2);
}
