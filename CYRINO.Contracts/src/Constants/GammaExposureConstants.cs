/*
 * Holds one ten-second read timeout, set once at type initialization.
 */
namespace CYRINO.Contracts.Constants;

public static class GammaExposureConstants
{
    public static readonly TimeSpan OptionReadTimeout = TimeSpan.FromSeconds(10);
}
