using System.Runtime.CompilerServices;
using Avalonia.Headless;

[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace CYRINO.Tests;

/// <summary>
/// One headless UI thread for the whole run, set up before any test. The stores and clients post to
/// Dispatcher.UIThread from background threads; with a per-test reset such a post could claim the UI thread.
/// </summary>
internal static class UiThread
{
    [ModuleInitializer]
    internal static void Start() =>
        HeadlessUnitTestSession.GetOrStartForAssembly(typeof(UiThread).Assembly).Dispatch(() => { }, CancellationToken.None).Wait();
}
