/*
 * Points HOME at an empty temporary folder, builds the program's host, and checks that the gateway
 * view model reports no gateway once it has written some status text.
 */
using CYRINO.App.Widgets.Gateway;
using Microsoft.Extensions.DependencyInjection;
using CYRINO.Tests.Repository;

namespace CYRINO.Tests.App;

[Collection(nameof(AppDataCollection))]
public sealed class GatewayWindowTests
{
    [Fact]
    public Task NoInstallInTheUsualFoldersShowsNotFound() => AppHost.RunAsync(async () =>
    {
        var home = Environment.GetEnvironmentVariable("HOME");
        var empty = Directory.CreateTempSubdirectory("cyrino-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", empty);
        try
        {
            using var app = new AppHost();
            var vm = app.Host.Services.GetRequiredService<GatewayViewModel>();

            // IsGatewayFound is read only after some status text appears, so the assertion does
            // not run before the view model has reported.
            await AppHost.WaitForAsync(() => vm.GatewayStatusText.Length > 0);
            Assert.False(vm.IsGatewayFound);
        }
        finally
        {
            // Runs even when an assertion fails, so later tests get the real HOME back and the
            // temporary folder is removed.
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.Delete(empty, true);
        }
    });
}
