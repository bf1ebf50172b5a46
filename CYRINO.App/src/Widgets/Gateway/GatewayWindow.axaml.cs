using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CYRINO.App.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.App.Widgets.Gateway;

/// <summary>The IB Gateway panel. It owns no state: it shows
/// <see cref="GatewayViewModel"/> and follows its buttons.</summary>
public partial class GatewayWindow : AppWindow
{
	public GatewayWindow() => InitializeComponent();

	/// <summary>Opens the panel on top of <paramref name="owner"/>.</summary>
	public static Task ShowAsync(Window? owner)
		=> new GatewayWindow { DataContext = Program.Services.GetRequiredService<GatewayViewModel>() }
			.ShowDialog(owner);

	private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();

	/// <summary>Lets the user point the app at their own IB Gateway folder (a
	/// non-default location, or an unrecognised release). Password-free: we only
	/// hold a path.</summary>
	private async void OnBrowseGatewayClick(object? sender, RoutedEventArgs e)
	{
		// A window opened without a GatewayViewModel ignores Browse.
		if (DataContext is not GatewayViewModel vm) return;
		if (await PickFolderAsync("IB Gateway folder (e.g. Jts)", vm.GatewayPath) is { } chosen)
			vm.UseGatewayFolder(chosen);
	}

	private async Task<string?> PickFolderAsync(string title, string current)
	{
		// Only an existing folder is offered as the picker's start; an unset or stale path opens
		// the picker at its own default instead.
		var start = Directory.Exists(current) ? await StorageProvider.TryGetFolderFromPathAsync(current) : null;
		var result = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
		{
			Title = title,
			AllowMultiple = false,
			SuggestedStartLocation = start
		});
		// A cancelled picker or a folder with no local path yields null, so the caller leaves the
		// view model's path unchanged.
		return result is { Count: > 0 } ? result[0].TryGetLocalPath() : null;
	}
}
