/*
 * Code-behind for a settings dialog that closes with true after a successful save and false on
 * cancel. Saving is handed to the SettingsViewModel, whose confirmation callback is pointed at
 * dialogs owned by this window, and the view model is disposed on close. Guide rows copy values to
 * the clipboard or open links, and a failed link is reported through the view model's error
 * message.
 */
using System;
using Avalonia.Input.Platform;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CYRINO.App.Controls;
namespace CYRINO.App.Widgets.Settings;
public partial class SettingsWindow : AppWindow
{
    public SettingsWindow()
    {
        InitializeComponent();
        // Land on the search box. Ctrl+F / Cmd+F re-focuses it from anywhere
        // in the dialog.
        Opened += (_, _) => SearchBox.Focus();
        // Tunnel routing lets the window see Ctrl+F before the focused child control can handle
        // it.
        AddHandler(InputElement.KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel);
        // Dispose the view model when the dialog closes.
        Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
    }
    private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
    {
        // Meta covers Cmd on macOS.
        var cmd = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        if (e.Key != Key.F || !cmd)
            return;
        SearchBox.Focus();
        SearchBox.SelectAll();
        e.Handled = true;
    }
    private async void OnSaveClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SettingsViewModel vm)
            return;
        // Show confirmations as a child dialog of this window so they paint
        // on top of it and dismiss back to it.
        vm.Confirm ??= (title, message, detail, confirmText) => ConfirmDialog.ShowAsync(this, title, message, detail, confirmText);
        // A false result leaves the dialog open.
        if (await vm.SaveAsync())
            Close(true);
    }
    private void OnCancelClick(object? sender, RoutedEventArgs e)
        => Close(false);
    private async void OnCopyClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Control { DataContext: GuideValueViewModel value } && Clipboard is { } clipboard)
            await clipboard.SetTextAsync(value.Value);
    }
    private async void OnOpenLinkClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control { DataContext: GuideStepViewModel { Url: { } url } })
            return;
        try
        {
            // A malformed url makes new Uri throw, which the catch below turns into the same
            // message.
            if (!await Launcher.LaunchUriAsync(new Uri(url)) && DataContext is SettingsViewModel vm)
                vm.ErrorMessage = $"Couldn't open the browser; open {url} yourself.";
        }
        catch (Exception ex) when (DataContext is SettingsViewModel vm)
        {
            // If DataContext is not a SettingsViewModel, the filter fails and the exception is not
            // caught here.
            vm.ErrorMessage = $"Couldn't open the browser ({ex.Message}); open {url} yourself.";
        }
    }
}
