/*
 * Supplies defaults for reaching a local trading gateway: a platform-specific install folder, the
 * API port for each trading mode, and the order in which the modes' ports should be tried.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class GatewayHelpers
{
    public static string GetDefaultGatewayPath()
    {
        if (OperatingSystem.IsWindows())
        {
            return @"C:\Jts";
        }

        // macOS and Linux use locations under the user's home folder.
        if (OperatingSystem.IsMacOS())
        {
            return Path.Combine(GetHome(),
                                "Applications");
        }

        return Path.Combine(GetHome(),
                            "Jts");
    }

    /// <summary>
    /// Live uses 4001 and every other mode uses 4002.
    /// </summary>
    public static int GetApiPort(TradingMode mode)
    {
        return mode == TradingMode.Live
                   ? 4001
                   : 4002;
    }

    /// <summary>
    /// Returns the preferred mode's port first, then the other mode's port as a fallback.
    /// </summary>
    public static IReadOnlyList<(TradingMode Mode, int Port)> GetApiPorts(
        TradingMode preferred)
    {
        var other = preferred == TradingMode.Live
                        ? TradingMode.Paper
                        : TradingMode.Live;
        return [(preferred, GetApiPort(preferred)), (other, GetApiPort(other))];
    }

    private static string GetHome()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    }
}
