/*
 * Loads per-symbol news headlines for the contract shown in an overview tab, but only once the tab
 * is selected, and loads the article for whichever row the user selects. Show,
 * OnConnectionChanged, OnSourcesChanged and Refresh all go through Reset, which cancels the
 * running feed and clears the rows before LoadIfShown starts at most one LoadAsync. The feed and
 * the article each own a CancellationTokenSource linked to the token last passed to Show. Each
 * async method checks its token after every await, so a superseded request drops its results and
 * leaves the busy flags to the newer one.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.News;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Overview;

public partial class NewsTabViewModel : OverviewTabViewModel
{
  private readonly INewsManager _newsManager;

  private readonly DisplayTimeStore _displayTime;

  private readonly ILogger _logger;

  public NewsTabViewModel(INewsManager newsManager,
                          DisplayTimeStore displayTime,
                          ILogger logger)
  {
    _logger = logger;
    _newsManager = newsManager;
    _displayTime = displayTime;
    // Dispose removes this handler; until then the store's event keeps a reference to this view
    // model.
    displayTime.ZoneChanged += OnZoneChanged;
  }

  public override OverviewTab Kind => OverviewTab.News;

  public override string Header => "News";

  public ObservableCollection<NewsTabRow> Rows { get; } = [];

  [ObservableProperty, NotifyPropertyChangedFor(nameof(HasArticle))]
  public partial NewsTabRow? SelectedRow { get; set; }

  [ObservableProperty] public partial string? StatusText { get; set; }

  [ObservableProperty] public partial bool IsError { get; set; }

  [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RefreshCommand))]
  public partial bool IsLoading { get; set; }

  [ObservableProperty] public partial string? SourceText { get; set; }

  [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoadOlderCommand))]
  public partial bool CanLoadOlder { get; set; }

  [ObservableProperty] public partial bool IsLoadingOlder { get; set; }

  public bool HasArticle => SelectedRow is not null;

  [ObservableProperty] public partial string ArticleTitle { get; set; } = string.Empty;

  [ObservableProperty] public partial string ArticleMeta { get; set; } = string.Empty;

  [ObservableProperty] public partial string ArticleText { get; set; } = string.Empty;

  [ObservableProperty] public partial bool IsArticleLoading { get; set; }

  [ObservableProperty] public partial string? ArticleError { get; set; }

  [ObservableProperty, NotifyPropertyChangedFor(nameof(HasArticleUrl))]
  public partial string? ArticleUrl { get; set; }

  public bool HasArticleUrl => !string.IsNullOrEmpty(ArticleUrl);

  public override void Show(ContractDto? contract,
                            ContractDetailsDto? details,
                            CancellationToken load)
  {
    // The token is stored even when the contract is unchanged, so later feeds and article loads
    // link to the newest one.
    _load = load;

    // The same instrument and symbol keep the current rows and any running load.
    if (ContractHelpers.HasSameInstrumentId(contract, _contract) &&
        contract?.Symbol == _contract?.Symbol)
    {
      return;
    }

    _contract = contract;
    Reset();
  }

  public override void OnSelected(bool selected)
  {
    // Deselecting does not cancel a running feed; LoadIfShown only starts a load, and only the
    // first time after a Reset.
    _selected = selected;
    LoadIfShown();
  }

  public override void OnConnectionChanged(bool connected)
  {
    if (connected == _connected)
    {
      return;
    }

    _connected = connected;

    if (_contract is not null)
    {
      Reset();
    }
  }

  public override void OnSourcesChanged(IReadOnlyCollection<string> sources)
  {
    // Only the ids "lt" and "x" are switchable and others are dropped, so {"lt", "ibkr"} becomes
    // {"lt"}.
    var on = new HashSet<string>(sources.Where(x => x is "lt" or "x"), StringComparer.Ordinal);

    // Re-sending the same switchable sources does not reload.
    if (on.SetEquals(_sourcesOn))
    {
      return;
    }

    _sourcesOn = on;

    if (_contract is not null)
    {
      Reset();
    }
  }

  /// <summary>The article view reports an error it caught from the document.</summary>
  public void ShowArticleError(string message, Exception? error = null)
  {
    if (error is not null)
    {
      LogHelpers.LogCaught(_logger, error, LogLevel.Warning, nameof(ShowArticleError));
    }

    ArticleError = message;
  }

  public override void Dispose()
  {
    _displayTime.ZoneChanged -= OnZoneChanged;
    StopFeed();
    CancelArticle();
    base.Dispose();
  }

  [RelayCommand(CanExecute = nameof(CanRefresh))]
  private void Refresh()
  {
    if (_contract is not null)
    {
      Reset();
    }
  }

  /// <summary>
  /// Refresh is disabled while the first page loads; IsLoading raises CanExecuteChanged for it.
  /// </summary>
  private bool CanRefresh() => !IsLoading;

  [RelayCommand(CanExecute = nameof(CanLoadOlder))]
  private async Task LoadOlderAsync()
  {
    // Paging needs a live feed and at least one row, because the last row's time is the cursor.
    if (_feed is not { } source ||
        _contract is not { } contract ||
        Rows.Count == 0)
    {
      return;
    }

    // The token is taken from the feed now, since StopFeed disposes and clears _feed during a
    // Reset.
    var token = source.Token;

    // Disabling the command first stops a second click from requesting the same page while this
    // one runs.
    CanLoadOlder = false;
    IsLoadingOlder = true;

    try
    {
      var page = await _newsManager.GetHeadlinesAsync(
        new GetNewsHeadlinesRequest
        {
          Contract = contract,
          Before = Rows[^1].Headline.Time,
          Providers = _providers,
        },
        token);

      // A Reset during the await makes this page stale, so it is dropped.
      if (token.IsCancellationRequested)
      {
        return;
      }

      Append(page.Headlines);
      // After an error or a cancel, CanLoadOlder stays false, so paging stops until the next
      // Reset.
      CanLoadOlder = page.HasMore && Rows.Count > 0;
    }
    catch (OperationCanceledException e)
    {
      LogHelpers.LogCancelled(_logger, e, nameof(LoadOlderAsync));
    }
    catch (Exception ex)
    {
      LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(LoadOlderAsync));

      if (!token.IsCancellationRequested)
      {
        ShowError(ex);
      }
    }
    finally
    {
      // On cancel, StopFeed has already cleared the flag and a newer feed may own it.
      if (!token.IsCancellationRequested)
      {
        IsLoadingOlder = false;
      }
    }
  }

  private void Reset()
  {
    // The feed is cancelled before the rows are cleared, so a running load fails its token check
    // instead of appending to the new list.
    StopFeed();
    _requested = false;
    _keys.Clear();
    Rows.Clear();
    // Clearing the selection runs OnSelectedRowChanged, which cancels any article load.
    SelectedRow = null;
    StatusText = SourceText = null;
    IsLoading = CanLoadOlder = IsError = false;
    LoadIfShown();
  }

  private void LoadIfShown()
  {
    if (!_selected || _requested || _contract is not { } contract)
    {
      return;
    }

    _requested = true;
    // Linked to the Show token, so cancelling that token also stops this feed.
    _feed = CancellationTokenSource.CreateLinkedTokenSource(_load);
    // Not awaited; LoadAsync catches its own exceptions.
    _ = LoadAsync(contract, _feed.Token);
  }

  private async Task LoadAsync(ContractDto contract, CancellationToken feed)
  {
    IsLoading = true;
    StatusText = "Loading news…";

    try
    {
      var all = await _newsManager.GetProvidersAsync(feed);

      if (feed.IsCancellationRequested)
      {
        return;
      }

      var symbol = all.GetSymbolNewsProviders();
      // Providers with news per symbol are kept only if IsSourceOn allows them, and the result is
      // reused when paging.
      _providers = [.. symbol.Where(IsSourceOn)];

      if (_providers.Count == 0)
      {
        // Symbol providers that were all filtered out are told apart from there being none with
        // per-symbol news.
        StatusText = symbol.Count > 0
          ? "The news sources left are unticked on the widget's source button."
          : GetNoProvidersText(all.Count > 0);
        return;
      }

      SourceText = _providers.FormatProviders();

      var page = await _newsManager.GetHeadlinesAsync(
        new GetNewsHeadlinesRequest
        {
          Contract = contract,
          Providers = _providers,
        },
        feed);

      if (feed.IsCancellationRequested)
      {
        return;
      }

      Append(page.Headlines);
      // A page with HasMore but no rows leaves paging off, since there is no cursor.
      CanLoadOlder = page.HasMore && Rows.Count > 0;
      StatusText = Rows.Count == 0
        ? $"No recent news for {contract.GetDisplayName()}."
        : null;
    }
    catch (OperationCanceledException e)
    {
      LogHelpers.LogCancelled(_logger, e, nameof(LoadAsync));
    }
    catch (Exception ex)
    {
      LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(LoadAsync));

      if (!feed.IsCancellationRequested)
      {
        ShowError(ex);
      }
    }
    finally
    {
      if (!feed.IsCancellationRequested)
      {
        IsLoading = false;
      }
    }
  }

  /// <summary>
  /// Providers from other sources always pass; "lt" and "x" pass only while switched on.
  /// </summary>
  private bool IsSourceOn(NewsProviderDto provider) =>
    provider.SourceId is not "lt" and not "x" || _sourcesOn.Contains(provider.SourceId);

  private string GetNoProvidersText(bool hasProviders)
  {
    // No providers at all: the message depends on the connection. Providers without per-symbol
    // news get the last message.
    if (!hasProviders)
    {
      return _connected
        ? "No news providers: IB's come with the account's news subscriptions (Client Portal › Settings › Market Data Subscriptions); the app's own feeds can be turned on in Settings › Widgets › News."
        : "Not connected to IB: connect for IB's news, or turn on the app's own feeds in Settings › Widgets › News.";
    }

    return "None of the news providers has news per symbol.";
  }

  private void ShowError(Exception ex)
  {
    StatusText = ex.ToUserMessage();
    IsError = true;
  }

  private void Append(IEnumerable<NewsHeadlineDto> headlines)
  {
    foreach (var headline in headlines)
    {
      var row = new NewsTabRow(headline, _displayTime);

      // _keys is cleared only by Reset, so a headline repeated across pages is added once.
      if (!_keys.Add(row.Key))
      {
        continue;
      }

      // The position comes from the headline time, so paging can rely on the last row.
      Rows.Insert(Rows.GetInsertIndex(x => x.Headline.Time, headline.Time), row);
    }
  }

  private async Task LoadArticleAsync(NewsTabRow row)
  {
    // A new selection cancels the previous article load, so only the latest row fills the article
    // fields.
    CancelArticle();
    _article = CancellationTokenSource.CreateLinkedTokenSource(_load);
    var token = _article.Token;

    // The headline fields are shown at once, before the article arrives.
    ArticleTitle = row.Text;
    ArticleUrl = row.Headline.Url;
    ArticleMeta = FormatMeta(row);
    ArticleText = string.Empty;
    ArticleError = null;
    IsArticleLoading = true;

    try
    {
      var article = await _newsManager.GetArticleAsync(row.Headline, token);

      if (token.IsCancellationRequested)
      {
        return;
      }

      // The provider may know a canonical URL.
      ArticleUrl = article.Url ?? row.Headline.Url;
      // Binary articles are not converted to text.
      ArticleText = article.Kind == NewsArticleKind.Binary
        ? "This article is a document; open it from the News widget to read it."
        : article.ToPlainText();

      // An empty article with a URL gets a pointer to the browser. Without a URL the text stays
      // empty.
      if (ArticleText.Length == 0 && HasArticleUrl)
      {
        ArticleText = "The feed gives only the headline; open it in the browser to read it.";
      }
    }
    catch (OperationCanceledException e)
    {
      LogHelpers.LogCancelled(_logger, e, nameof(LoadArticleAsync));
    }
    catch (Exception ex)
    {
      LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(LoadArticleAsync));

      if (!token.IsCancellationRequested)
      {
        // An "ibkr" article that fails while disconnected gets a connect hint instead of the raw
        // error.
        ArticleError = row.Headline.SourceId == "ibkr" && !_connected
          ? "Connect to IB to read the article."
          : ex.ToUserMessage();
      }
    }
    finally
    {
      if (!token.IsCancellationRequested)
      {
        IsArticleLoading = false;
      }
    }
  }

  private void OnZoneChanged()
  {
    foreach (var row in Rows)
    {
      // Each row re-formats its own time for the new zone.
      row.RefreshTime();
    }

    if (SelectedRow is { } selected)
    {
      // The open article's meta line shows the time too, so it is rebuilt.
      ArticleMeta = FormatMeta(selected);
    }
  }

  private string FormatMeta(NewsTabRow row) =>
    $"{_displayTime.Format(row.Headline.Time, "yyyy-MM-dd HH:mm")} · {row.SourceTip}";

  private void StopFeed()
  {
    _feed?.Cancel();
    _feed?.Dispose();
    _feed = null;
    // The cancelled task's finally skips clearing the flag, so it is cleared here.
    IsLoadingOlder = false;
  }

  private void CancelArticle()
  {
    _article?.Cancel();
    _article?.Dispose();
    _article = null;
    // As in StopFeed, the busy flag is cleared here because the cancelled load leaves it set.
    IsArticleLoading = false;
  }

  partial void OnSelectedRowChanged(NewsTabRow? value)
  {
    if (value is null)
    {
      CancelArticle();
      // The URL is cleared so HasArticleUrl turns false; HasArticle follows SelectedRow.
      ArticleUrl = null;
      return;
    }

    _ = LoadArticleAsync(value);
  }

  /// <summary>
  /// Row keys already added since the last Reset.
  /// </summary>
  private readonly HashSet<string> _keys = [];

  private ContractDto? _contract;

  private CancellationToken _load;

  private CancellationTokenSource? _feed;

  private CancellationTokenSource? _article;

  /// <summary>
  /// Set by LoadAsync and reused by LoadOlderAsync so that older pages ask the same providers.
  /// </summary>
  private IReadOnlyList<NewsProviderDto> _providers = [];

  /// <summary>
  /// Both switchable sources count as on until OnSourcesChanged reports otherwise.
  /// </summary>
  private IReadOnlySet<string> _sourcesOn = new HashSet<string>(["lt", "x"], StringComparer.Ordinal);

  private bool _selected;

  /// <summary>
  /// Set by LoadIfShown and cleared by Reset, so there is one load per Reset.
  /// </summary>
  private bool _requested;

  private bool _connected;
}
