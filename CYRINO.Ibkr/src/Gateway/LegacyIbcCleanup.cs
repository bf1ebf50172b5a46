using CYRINO.Contracts.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Ibkr.Gateway;

/// <summary>
/// Removes the folder of the IBC auto-login the app used before logging in through IB Gateway's own window. Best
/// effort: a failure is logged, never thrown.
/// </summary>
public static class LegacyIbcCleanup
{
    public static void Run(ILogger logger)
    {
        string folder = Path.Combine(AppPathHelpers.GetAppDataDirectory(), "ibc");
        try
        {
            if (!Directory.Exists(folder))
                return;
            Directory.Delete(folder, recursive: true);
            logger.LogInformation("Removed the legacy IBC folder {Folder}", folder);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "The legacy IBC folder {Folder} could not be removed", folder);
        }
    }
}
