/*
 * Builds every per-user data path under the roaming ApplicationData folder. GetAppDataDirectory
 * uses the renamed directory unless only the legacy one exists, and every subdirectory getter
 * inherits that choice. The check hits the file system on every call, so paths change once
 * MigrateLegacyAppDataDirectory moves the legacy folder into place. These getters only build paths
 * and do not create the subdirectories.
 */
#region

using CYRINO.Contracts.Enums;

#endregion

namespace CYRINO.Contracts.Helpers;

public static class AppPathHelpers
{
    public static string GetAppDataDirectory()
    {
        return ResolveAppDataDirectory(GetRenamedAppDataDirectory(), GetLegacyAppDataDirectory());
    }

    public static string GetLegacyAppDataDirectory()
    {
        return Path.Combine(GetUserAppDataRoot(), "LimitlessTrading");
    }

    public static string GetRenamedAppDataDirectory()
    {
        return Path.Combine(GetUserAppDataRoot(), "LimitlessWorkstation");
    }

    public static string ResolveAppDataDirectory(string directory, string legacyDirectory)
    {
        // Falls back to the legacy path only when the new directory is missing and the legacy one
        // exists. When neither exists, the new path is returned.
        return !Directory.Exists(directory) && Directory.Exists(legacyDirectory) ? legacyDirectory : directory;
    }

    public static (AppDataMigrationResult Result, Exception? Exception) MigrateLegacyAppDataDirectory(string directory, string legacyDirectory)
    {
        // Does nothing when the target already exists or there is no legacy folder, so repeated
        // calls are harmless.
        if (Directory.Exists(directory) || !Directory.Exists(legacyDirectory)) return (AppDataMigrationResult.NotNeeded, null);

        try
        {
            Directory.Move(legacyDirectory, directory);
            return (AppDataMigrationResult.Moved, null);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return (AppDataMigrationResult.Failed, exception);
        }
    }

    static string GetUserAppDataRoot()
    {
        // The Create option makes the ApplicationData root exist if it does not already.
        return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
    }

    public static string GetSettingsFilePath()
    {
        return Path.Combine(GetAppDataDirectory(), "settings.json");
    }

    public static string GetCacheDirectory()
    {
        return Path.Combine(GetAppDataDirectory(), "cache");
    }

    public static string GetLegacyBarCacheDirectory()
    {
        return Path.Combine(GetAppDataDirectory(), "bar-cache");
    }

    public static string GetFootprintTapeDirectory()
    {
        return Path.Combine(GetAppDataDirectory(), "footprint-trades");
    }

    public static string GetAccountHistoryDirectory()
    {
        return Path.Combine(GetAppDataDirectory(), "account-history");
    }

    public static string GetIndicatorsDirectory()
    {
        return Path.Combine(GetAppDataDirectory(), "indicators");
    }

    public static string GetSoundsDirectory()
    {
        return Path.Combine(GetAppDataDirectory(), "sounds");
    }

    public static string GetBrowserDirectory()
    {
        return Path.Combine(GetAppDataDirectory(), "browser");
    }

    public static string GetLogsDirectory()
    {
        return Path.Combine(GetAppDataDirectory(), "logs");
    }

    public static string GetTelemetryDirectory()
    {
        return Path.Combine(GetAppDataDirectory(), "telemetry");
    }
}
