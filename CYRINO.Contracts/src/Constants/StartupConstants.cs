/*
 * Holds a single startup setting: a ten-second idle timeout.
 */
namespace CYRINO.Contracts.Constants;

public static class StartupConstants
{
    public static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(10);
}
