/*
 * Drives App.Start through FakeDesktop, which records the main window and any shutdown, with a
 * provider that swaps in a scripted licence manager and a gate view model built on it. One test
 * closes the gate with no licence and expects shutdown; the other has the gate report Ready and
 * expects a MainWindow in its place without shutdown.
 */
using CYRINO.App.Shell;
using CYRINO.App.Widgets.License;
using CYRINO.Contracts.Dtos.License;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Tests.Domain;
using CYRINO.Tests.Repository;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.App;

[Collection(nameof(AppDataCollection))]
public sealed class StartupTests
{
    [Fact]
    public Task LicenceGateComesFirstAndClosingItWithoutLicenceEndsTheApp() => AppHost.RunAsync(async () =>
    {
        using var app = new AppHost();
        // The program's own licence manager asks for a licence in this build.
        Assert.True(app.Host.Services.GetRequiredService<ILicenseManager>().IsRequired);
        var desktop = new FakeDesktop();

        desktop.Start(Gate(app, LicenseStartStep.NoLicense));

        var gate = Assert.IsType<LicenseGateWindow>(desktop.MainWindow);
        gate.Show();
        // Closing the gate without a licence must reach the shutdown callback, which may happen
        // later on the UI thread, hence the wait.
        gate.Close();
        await AppHost.WaitForAsync(() => desktop.ShutdownCalled);
    });

    [Fact]
    public Task MainWindowOpensOnceTheGateReportsALicence() => AppHost.RunAsync(async () =>
    {
        using var app = new AppHost();
        var desktop = new FakeDesktop();
        desktop.Start(Gate(app, LicenseStartStep.Ready));
        var gate = desktop.MainWindow!;

        gate.Show();

        await AppHost.WaitForAsync(() => desktop.MainWindow is MainWindow);
        Assert.False(gate.IsVisible);
        Assert.False(desktop.ShutdownCalled);
        desktop.MainWindow!.Close();
    });

    /// <summary>The program's services, with a licence manager that requires a licence and answers the gate's check with the given step.</summary>
    private static IServiceProvider Gate(AppHost app, LicenseStartStep step)
    {
        // Answers are keyed by member name: get_IsRequired is the property getter, and StartAsync
        // returns a result carrying the given step.
        var (license, fake) = Fake<ILicenseManager>.Create();
        fake.Answers["get_IsRequired"] = _ => true;
        fake.Answers[nameof(ILicenseManager.StartAsync)] = _ => Task.FromResult(new LicenseStartResultDto { Step = step });
        return new Services(app.Host.Services, license);
    }

    /// <summary>
    /// Answers ILicenseManager and LicenseGateViewModel itself and passes every other type to the
    /// program's provider, so the rest of startup uses the program's own services.
    /// </summary>
    private sealed class Services(IServiceProvider inner, ILicenseManager license) : IServiceProvider
    {
        public object? GetService(Type type) =>
            type == typeof(ILicenseManager) ? license
            : type == typeof(LicenseGateViewModel) ? new LicenseGateViewModel(license, inner.GetRequiredService<IAppAccountManager>(), NullLogger<LicenseGateViewModel>.Instance)
            : inner.GetService(type);
    }
}
