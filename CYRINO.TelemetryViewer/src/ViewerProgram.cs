/*
 * Builds the Avalonia app for ViewerApp and runs it under a classic desktop lifetime with the
 * given arguments.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace CYRINO.TelemetryViewer;

public static class ViewerProgram
{
	public static void Run(string[] args) =>
		BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

	public static AppBuilder BuildAvaloniaApp() =>
		AppBuilder.Configure<ViewerApp>().UsePlatformDetect().WithInterFont();
}
