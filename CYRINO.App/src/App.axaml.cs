using Avalonia;
using Avalonia.Controls;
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
            Start(desktop, services);

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>The first window: the licence gate when a licence is required, else the main window.</summary>
    public static void Start(IClassicDesktopStyleApplicationLifetime desktop, IServiceProvider services)
    {
        var guard = AppExitGuard.For(desktop, services.GetRequiredService<ILogger<AppExitGuard>>());
        services.GetService<IHostApplicationLifetime>()?.ApplicationStopping.Register(guard.OnHostStopping);
        // The probe posts to Dispatcher.UIThread, so it starts only now that Avalonia owns that thread.
        services.GetRequiredService<Services.UiLatencyProbe>().Start();
        Start(services, guard, window => desktop.MainWindow = window, () => desktop.Shutdown());
    }

    internal static void Start(IServiceProvider services, AppExitGuard guard, Action<Window> setMainWindow, Action shutdown)
    {
        if (services.GetRequiredService<ILicenseManager>().IsRequired)
            ShowLicenseGate(services, guard, setMainWindow, shutdown);
        else
            ShowMainWindow(services, guard, setMainWindow);
    }

    /// <summary>The gate comes first; the main window opens once it reports a licence, and closing it without one ends the app.</summary>
    private static void ShowLicenseGate(IServiceProvider services, AppExitGuard guard, Action<Window> setMainWindow, Action shutdown)
    {
        var licensed = false;
        var viewModel = services.GetRequiredService<LicenseGateViewModel>();
        var gate = new LicenseGateWindow { DataContext = viewModel };
        viewModel.Licensed += () =>
        {
            licensed = true;
            ShowMainWindow(services, guard, setMainWindow);
            gate.Close();
        };
        gate.Closed += (_, _) =>
        {
            if (!licensed) shutdown();
        };
        setMainWindow(gate);
    }

    private static void ShowMainWindow(IServiceProvider services, AppExitGuard guard, Action<Window> setMainWindow)
    {
        var main = new MainWindow { DataContext = services.GetRequiredService<MainWindowViewModel>() };
        setMainWindow(main);
        guard.Watch(main);
        main.Show();
    }
}
