using Avalonia.Controls;
using Avalonia.Headless;
using DrabeTia.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace CYRINO.Tests.App;

/// <summary>The program's own host (Program.BuildHost) over a temporary app data folder, and a desktop lifetime that only records.</summary>
public sealed class AppHost : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrino-app-").FullName;
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly IServiceProvider? _previousContainer = Container.ServiceProvider;

    public AppHost()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
        Host = CYRINO.App.Program.BuildHost([]);
    }

    public IHost Host { get; }

    public void Dispose()
    {
        // BuildHost points the validators' static container at this host; other tests get theirs back.
        if (Container.ServiceProvider == Host.Services) Container.ServiceProvider = _previousContainer;
        Host.Dispose();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
        Directory.Delete(_dir, true);
    }

    public static Task RunAsync(Func<Task> body) =>
        HeadlessUnitTestSession.GetOrStartForAssembly(typeof(AppHost).Assembly).Dispatch(async () => { await body(); return true; }, CancellationToken.None);

    /// <summary>Lets the UI thread run until the condition holds or 10 s pass.</summary>
    public static async Task WaitForAsync(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }
}

/// <summary>Stands for the desktop lifetime in App.Start: records the main window and a shutdown.</summary>
public sealed class FakeDesktop
{
    public bool ShutdownCalled { get; private set; }
    public Window? MainWindow { get; private set; }

    public void Start(IServiceProvider services) =>
        CYRINO.App.App.Start(services, new CYRINO.App.Shell.AppExitGuard(() => MainWindow, () => [], () => ShutdownCalled = true,
            Microsoft.Extensions.Logging.Abstractions.NullLogger<CYRINO.App.Shell.AppExitGuard>.Instance), w => MainWindow = w, () => ShutdownCalled = true);
}
