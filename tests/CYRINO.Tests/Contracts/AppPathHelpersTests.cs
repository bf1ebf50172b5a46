/*
 * Checks that the app data folder is the LimitlessWorkstation folder under XDG_CONFIG_HOME, using
 * a fresh temporary home whose .config folder is never created.
 */
using CYRINO.Contracts.Helpers;
using CYRINO.Tests.Repository;

namespace CYRINO.Tests.Contracts;

[Collection(nameof(AppDataCollection))]
public sealed class AppPathHelpersTests
{
    [Fact]
    public void The_data_folder_is_under_the_config_folder_even_before_that_folder_exists()
    {
        var home = Directory.CreateTempSubdirectory("cyrino-home-").FullName;
        var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
        try
        {
            Assert.Equal(Path.Combine(home, ".config", "LimitlessWorkstation"), AppPathHelpers.GetAppDataDirectory());
        }
        finally
        {
            // The previous value may be null, which unsets the variable, so later tests in
            // AppDataCollection see the environment as it was.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            Directory.Delete(home, true);
        }
    }
}
