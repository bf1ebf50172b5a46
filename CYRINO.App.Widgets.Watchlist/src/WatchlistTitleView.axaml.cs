/*
 * Exports the bound watchlist to a JSON file and imports a watchlist or symbol list through the
 * platform storage provider. It also turns row clicks and inline rename keystrokes into commands
 * on the owning view models. The export and import buttons start async work without awaiting it.
 * Each run first hides the picker flyout, then stops quietly when there is no WatchlistViewModel
 * data context or no storage provider. Import reads the file text here and passes it, with the
 * file name, to the view model's ImportAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace CYRINO.App.Widgets.Watchlist;

public partial class WatchlistTitleView : UserControl
{
    /// <summary>
    /// Used as the only save type on export and the first open filter on import.
    /// </summary>
    private static readonly FilePickerFileType WatchlistFileType = new("Watchlist")
    {
        Patterns = ["*.json"],
        MimeTypes = ["application/json"],
    };

    /// <summary>
    /// Offered only on import, so plain-text or CSV symbol lists can be picked alongside JSON
    /// watchlists.
    /// </summary>
    private static readonly FilePickerFileType SymbolListFileType = new("Symbol list")
    {
        Patterns = ["*.txt", "*.csv"],
        MimeTypes = ["text/plain", "text/csv"],
    };

    public WatchlistTitleView()
    {
        InitializeComponent();
    }

    private WatchlistViewModel? ViewModel => DataContext as WatchlistViewModel;

    #region Titlebar file actions (export / import)

    /// <summary>
    /// The returned task is discarded; ExportAsync reports write errors itself through OnExported.
    /// </summary>
    private void OnExportClick(object? sender, RoutedEventArgs e) => _ = ExportAsync();

    private void OnImportClick(object? sender, RoutedEventArgs e) => _ = ImportAsync();

    private async Task ExportAsync()
    {
        // Runs before the early returns, so the flyout closes even when nothing is exported.
        PickerButton.Flyout?.Hide();

        if (ViewModel is not { } viewModel)
        {
            return;
        }

        if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storageProvider)
        {
            return;
        }

        using var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export watchlist",
            SuggestedFileName = viewModel.GetExportFileName(),
            DefaultExtension = "json",
            FileTypeChoices = [WatchlistFileType],
            ShowOverwritePrompt = true,
        });

        // A null result means the save dialog was dismissed.
        if (file is null)
        {
            return;
        }

        try
        {
            var json = viewModel.ExportWatchlist();

            await using var stream = await file.OpenWriteAsync();
            // Truncates an existing file when overwriting, so a shorter export leaves no tail of
            // the old content; non-seekable streams skip this.
            if (stream.CanSeek)
            {
                stream.SetLength(0);
            }
            await using var writer = new System.IO.StreamWriter(stream);
            await writer.WriteAsync(json);

            // Reached only after the write succeeds. Because the writer and stream are disposed
            // inside the try, flush failures also land in the catch and reach OnExported as the
            // error.
            viewModel.OnExported(file.Name, error: null);
        }
        catch (Exception ex)
        {
            viewModel.OnExported(file.Name, ex);
        }
    }

    private async Task ImportAsync()
    {
        PickerButton.Flyout?.Hide();

        if (ViewModel is not { } viewModel)
        {
            return;
        }

        if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storageProvider)
        {
            return;
        }

        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Import watchlist",
            AllowMultiple = false,
            FileTypeFilter =
            [
                WatchlistFileType,
                SymbolListFileType,
                FilePickerFileTypes.All,
            ],
        });

        // A dismissed dialog gives an empty list; anything other than exactly one file is ignored.
        if (files is not { Count: 1 } || files[0] is not { } file)
        {
            return;
        }

        string? text;
        // Read before the finally block disposes the file.
        var fileName = file.Name;
        try
        {
            const int maxImportCharacters = 1024 * 1024; // a watchlist is a few KB; this bounds a mis-picked binary
            // Sized at 1,048,577 chars. ReadBlockAsync stops when the buffer is full or the stream
            // ends, so a 5,000-char file gives read = 5,000, and any characters past the buffer
            // are never read.
            var buffer = new char[maxImportCharacters + 1];
            await using var stream = await file.OpenReadAsync();
            using (var reader = new System.IO.StreamReader(stream))
            {
                var read = await reader.ReadBlockAsync(buffer, CancellationToken.None);
                text = new string(buffer, 0, read);
            }
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
            // Only I/O and access errors are shown this way, and the import is abandoned.
            viewModel.ShowFileError(ex.Message, ex);
            return;
        }
        finally
        {
            // Disposes the file whether or not reading succeeded.
            file.Dispose();
        }

        await viewModel.ImportAsync(text, fileName);
    }
    #endregion

    #region Rows & renaming

    private void OnRowPicked(object? sender, RoutedEventArgs e)
    {
        if (sender is Control { DataContext: WatchlistItemViewModel item })
        {
            // Selection is delegated to the row's owner; the flyout still closes if the sender is
            // not a watchlist row.
            item.Owner.SelectWatchlistCommand.Execute(item);
        }

        PickerButton.Flyout?.Hide();
    }

    private void OnRenameBoxPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property != Visual.IsVisibleProperty ||
            sender is not TextBox { IsVisible: true } box)
        {
            return;
        }

        // Focus the text box once it's laid out in its new (visible) state.
        Dispatcher.UIThread.Post(() =>
        {
            box.Focus();
            // Selecting the whole name lets typing replace it outright.
            box.SelectAll();
        }, DispatcherPriority.Loaded);
    }

    private void OnRenameBoxKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key is not (Key.Enter or Key.Escape))
        {
            return;
        }

        if (sender is not TextBox { DataContext: object rowContext })
        {
            return;
        }

        // Enter commits and Escape cancels, using the owner's row or column rename commands.
        var accept = e.Key == Key.Enter;
        switch (rowContext)
        {
            case WatchlistItemViewModel item when accept:
                item.Owner.CommitRenameCommand.Execute(item);
                break;
            case WatchlistItemViewModel item:
                item.Owner.CancelRenameCommand.Execute(item);
                break;
            case WatchlistColumnItemViewModel column when accept:
                column.Owner.CommitRenameColumnCommand.Execute(column);
                break;
            case WatchlistColumnItemViewModel column:
                column.Owner.CancelRenameColumnCommand.Execute(column);
                break;
            default:
                // Other data contexts leave the key unhandled.
                return;
        }

        // Stops the key from routing on to parent controls.
        e.Handled = true;
    }

    private void OnRenameBoxLostFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is not TextBox { DataContext: object rowContext })
        {
            return;
        }

        // Losing focus commits the edit rather than cancelling it.
        switch (rowContext)
        {
            case WatchlistItemViewModel item:
                item.Owner.CommitRenameCommand.Execute(item);
                break;
            case WatchlistColumnItemViewModel column:
                column.Owner.CommitRenameColumnCommand.Execute(column);
                break;
        }
    }
    #endregion
}
