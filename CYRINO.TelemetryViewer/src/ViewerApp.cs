/*
 * Under a classic desktop lifetime, picks a path to open, shows a main window bound to a new view
 * model, then opens that path.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CYRINO.Contracts.Helpers;

namespace CYRINO.TelemetryViewer;

public class ViewerApp : Application
{
	public override void Initialize() => AvaloniaXamlLoader.Load(this);

	public override void OnFrameworkInitializationCompleted()
	{
		if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
		{
			// The first argument not starting with '-' is the path; null Args or only
			// dash-prefixed arguments fall back to the telemetry directory.
			var arg = desktop.Args?.FirstOrDefault(x => !x.StartsWith('-')) ??
				AppPathHelpers.GetTelemetryDirectory();

			var viewModel = new ViewerViewModel();
			desktop.MainWindow = new ViewerWindow { DataContext = viewModel };
			viewModel.Open(arg);
		}

		base.OnFrameworkInitializationCompleted();
	}
}
