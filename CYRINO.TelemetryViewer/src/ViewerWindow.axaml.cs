/*
 * Connects the telemetry viewer window's buttons and keyboard to its view model and the clipboard.
 * The button handlers pass a picked .jsonl file or the telemetry directory to the view model's
 * Open, or copy the report or the JSON lines as text. A tunnelling key handler catches Ctrl or
 * Cmd+C before the focused control sees it, and the list that holds focus decides what gets
 * copied. The view model is read from DataContext each time it is used, and it is disposed when
 * the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CYRINO.Contracts.Helpers;

namespace CYRINO.TelemetryViewer;

/// <summary>
/// The window: buttons, and keys (<c>Ctrl+C</c> copies the selected source
/// rows as text, or, in the spike list, the report, so the numbers leave legible).
/// </summary>
public partial class ViewerWindow : Window
{
    public ViewerWindow()
    {
        InitializeComponent();
        // Tunnel routing lets the window see the key first, before the focused list handles it.
        AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
    }

    private ViewerViewModel? ViewModel => DataContext as ViewerViewModel;

    protected override void OnClosed(EventArgs e)
    {
        ViewModel?.Dispose();
        base.OnClosed(e);
    }

    private async void OnOpenFileClick(object? sender, RoutedEventArgs e)
    {
        // If the telemetry directory does not resolve to a folder, this is null and no start
        // location is suggested.
        IStorageFolder? folder =
            await StorageProvider.TryGetFolderFromPathAsync(
                AppPathHelpers.GetTelemetryDirectory());
        IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(
            new FilePickerOpenOptions
            {
                Title = "Open a telemetry file",
                AllowMultiple = false,
                SuggestedStartLocation = folder,
                FileTypeFilter =
                [
                    new FilePickerFileType("Telemetry")
                    {
                        Patterns = ["*.jsonl"]
                    },
                    FilePickerFileTypes.All
                ]
            });
        // A cancelled picker returns an empty list, and only a file with a local path is opened.
        if (files.Count > 0 && files[0].TryGetLocalPath() is string path)
            ViewModel?.Open(path);
    }

    private void OnOpenFolderClick(object? sender, RoutedEventArgs e) =>
        ViewModel?.Open(AppPathHelpers.GetTelemetryDirectory());

    private void OnCopyReportClick(object? sender, RoutedEventArgs e) =>
        CopyAsync(ViewModel?.GetReport());

    private void OnCopyJsonClick(object? sender, RoutedEventArgs e) =>
        CopyAsync(ViewModel?.GetJsonLines());

    // Ctrl+C: selected source rows as text, or, in the spike list, the
    // report — the numbers leave legible.
    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Control or Meta both count, so Cmd+C works on macOS too; without a view model the key is
        // ignored.
        if (e.Key != Key.C || (e.KeyModifiers & (KeyModifiers.Control | KeyModifiers.Meta)) == 0 ||
            ViewModel is not { } viewModel)
        {
            return;
        }

        Control? focused = FocusManager?.GetFocusedElement() as Control;
        // The source list is checked before the spike list. The key is marked handled only when
        // one of these branches runs, so otherwise Ctrl+C reaches the focused control as usual.
        if (IsWithin(focused, SourceList) && SourceList.SelectedItems?.Count > 0)
        {
            CopyAsync(ViewerViewModel.FormatRows(
                SourceList.SelectedItems!.OfType<SourceRowViewModel>()));
            e.Handled = true;
        }
        else if (IsWithin(focused, SpikeList) && viewModel.SelectedEpisode is not null)
        {
            CopyAsync(viewModel.GetReport());
            e.Handled = true;
        }
    }

    private static bool IsWithin(Control? control, Control? list)
    {
        // Walks up the parent chain, so focus on a row or cell inside the list still counts as
        // within it.
        for (Control? c = control; c is not null; c = c.Parent as Control)
        {
            if (ReferenceEquals(c, list))
                return true;
        }
        return false;
    }

    private async Task CopyAsync(string? text)
    {
        var clipboard = Clipboard;
        // A missing clipboard or null or empty text leaves the clipboard unchanged.
        if (clipboard is not null && !string.IsNullOrEmpty(text))
            await clipboard.SetTextAsync(text);
    }
}
