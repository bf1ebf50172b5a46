using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CYRINO.App.Shell;
using CYRINO.App.Widgets.License;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CYRINO.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && Program.Services is { } services)
        {
            var guard = AppExitGuard.For(desktop, services.GetRequiredService<ILogger<AppExitGuard>>());
            services.GetService<IHostApplicationLifetime>()?.ApplicationStopping.Register(guard.OnHostStopping);

            if (services.GetRequiredService<ILicenseManager>().IsRequired)
                ShowLicenseGate(desktop, services, guard);
            else
                ShowMainWindow(desktop, services, guard);
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>The gate comes first; the main window opens once it reports a licence, and closing it without one ends the app.</summary>
    private static void ShowLicenseGate(IClassicDesktopStyleApplicationLifetime desktop, IServiceProvider services, AppExitGuard guard)
    {
        var licensed = false;
        var viewModel = services.GetRequiredService<LicenseGateViewModel>();
        var gate = new LicenseGateWindow { DataContext = viewModel };
        viewModel.Licensed += () =>
        {
            licensed = true;
            ShowMainWindow(desktop, services, guard);
            gate.Close();
        };
        gate.Closed += (_, _) =>
        {
            if (!licensed) desktop.Shutdown();
        };
        desktop.MainWindow = gate;
    }

    private static void ShowMainWindow(IClassicDesktopStyleApplicationLifetime desktop, IServiceProvider services, AppExitGuard guard)
    {
        var main = new MainWindow { DataContext = services.GetRequiredService<MainWindowViewModel>() };
        desktop.MainWindow = main;
        guard.Watch(main);
        main.Show();
    }
}
