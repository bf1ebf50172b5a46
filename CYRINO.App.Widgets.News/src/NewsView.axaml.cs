/*
 * Shows a news list beside a reader pane in a three-column grid and passes user actions to a
 * NewsViewModel. When the DataContext changes, it moves its property-change subscription to the
 * new view model and re-applies the reader state, so the grid collapses or restores as
 * IsReaderOpen changes. Double-clicking a row opens it, and two buttons pass a saved document or
 * the article link to the launcher, reporting failures through the view model.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
namespace CYRINO.App.Widgets.News;

public partial class NewsView : UserControl
{
    private NewsViewModel? _viewModel;
    /// <summary>
    /// These widths are saved while the reader is collapsed, and a non-null _readerWidth marks that
    /// state.
    /// </summary>
    private GridLength? _listWidth;
    private GridLength? _readerWidth;

    public NewsView() => BuildLayout();

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Detach from the previous view model so it no longer drives this view's layout.
        if (_viewModel is not null) _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _viewModel = DataContext as NewsViewModel;
        if (_viewModel is not null) _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        ApplyReader();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(NewsViewModel.IsReaderOpen)) ApplyReader();
    }

    private void ApplyReader()
    {
        var cols = BodyGrid.ColumnDefinitions;
        // Collapse the reader by giving its column and the splitter's column zero width.
        if (_viewModel?.IsReaderOpen ?? true)
        {
            if (_readerWidth is not null)
            {
                cols[0].Width = _listWidth ?? new GridLength(3, GridUnitType.Star);
                cols[1].Width = new GridLength(6);
                cols[2].Width = _readerWidth.Value;
                _readerWidth = _listWidth = null;
            }
        }
        else if (_readerWidth is null)
        {
            _listWidth = cols[0].Width;
            _readerWidth = cols[2].Width;
            cols[0].Width = new GridLength(1, GridUnitType.Star);
            cols[1].Width = new GridLength(0);
            cols[2].Width = new GridLength(0);
        }
    }

    // Double-clicking a headline opens the article for reading. Clicks that land on a button
    // are ignored.
    private void OnRowDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (_viewModel is null || e.Source is not Visual source || source.FindAncestorOfType<Button>(true) is not null)
            return;
        // The true argument lets the source itself count as the list item, and that item's
        // DataContext supplies the row.
        if (source.FindAncestorOfType<ListBoxItem>(true)?.DataContext is NewsRowViewModel row)
            _viewModel.OpenRow(row);
    }

    private async void OnOpenDocumentClick(object? sender, RoutedEventArgs e)
    {
        // SaveDocument gives the file path, or null, which ends the click without a message.
        if (DataContext is not NewsViewModel { } viewModel || viewModel.SaveDocument() is not { } path)
            return;

        // The handler is async void, so failures are caught here and shown through the view model.
        try
        {
            var launcher = TopLevel.GetTopLevel(this)?.Launcher;
            if (launcher is null || !await launcher.LaunchFileInfoAsync(new(path)))
                viewModel.ShowDocumentError($"Couldn't open the document; it is saved as {path}.");
        }
        catch (Exception ex)
        {
            viewModel.ShowDocumentError(ex.Message, ex);
        }
    }

    private async void OnOpenInBrowserClick(object? sender, RoutedEventArgs e)
    {
        // A missing, relative or non-http(s) link leaves the button doing nothing.
        if (DataContext is not NewsViewModel { } viewModel
            || !Uri.TryCreate(viewModel.ArticleUrl, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return;

        try
        {
            // This branch is taken when there is no top level or it has no launcher.
            if (TopLevel.GetTopLevel(this) is not { Launcher: { } launcher }
                || !await launcher.LaunchUriAsync(uri))
                viewModel.ShowDocumentError($"Couldn't open the browser; the link is {uri}.");
        }
        catch (Exception ex)
        {
            viewModel.ShowDocumentError(ex.Message, ex);
        }
    }
}
