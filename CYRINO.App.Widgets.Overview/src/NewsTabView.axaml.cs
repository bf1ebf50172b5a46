using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace CYRINO.App.Widgets.Overview;

/// <summary>
/// The News tab: a list of headlines with a "Refresh" button and a "Load older" button for older
/// pages, and a reader pane below the list for the selected article.
/// </summary>
public partial class NewsTabView : UserControl
{
  public NewsTabView()
  {
    InitializeComponent();
  }

  /// <summary>Opens the selected article's link in the system browser.</summary>
  private async void OnOpenInBrowserClick(object? sender, RoutedEventArgs e)
  {
    // Only absolute http and https URIs are launched; a missing, relative or other-scheme ArticleUrl
    // does nothing and shows no error.
    if (DataContext is not NewsTabViewModel viewModel ||
        !Uri.TryCreate(viewModel.ArticleUrl, UriKind.Absolute, out var uri) ||
        (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
    {
      return;
    }

    try
    {
      var launcher = TopLevel.GetTopLevel(this)?.Launcher;
      // The launcher is null when the view isn't attached to a TopLevel, and LaunchUriAsync
      // returns false when nothing opens the link; both show the link so it can be copied.
      if (launcher is null || !await launcher.LaunchUriAsync(uri))
      {
        viewModel.ShowArticleError($"Couldn't open the browser; the link is {uri}.");
      }
    }
    catch (Exception ex)
    {
      // This is an async void handler, so an exception that escaped here would go unobserved; it
      // goes to the article error instead.
      viewModel.ShowArticleError(ex.Message, ex);
    }
  }
}
