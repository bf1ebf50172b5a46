using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// The calendar widget: the events of a range (economic, earnings, other) grouped by New York day
/// with a now-marker, or the earnings board when only earnings are shown; earnings results are
/// polled for the latest days, and economic events open their history or go onto the charts.
/// </summary>
public partial class CalendarViewModel : ConnectedViewModelBase, IWidgetState, IWidgetSources
{
    private readonly ICalendarManager _calendarManager;
    private readonly IEarningsResultManager _earningsResultManager;
    private readonly IEconomicHistoryManager _economicHistoryManager;
    private readonly ICalendarStatsManager _calendarStatsManager;
    private readonly IReleaseStatsManager _releaseStatsManager;
    private readonly IEarningsHistoryManager _earningsHistoryManager;
    private readonly IChartManager _chartManager;
    private readonly IContractManager _contractManager;
    private readonly IConnectionManager _connectionManager;
    private readonly ChartEconomicEventStore _chartEvents;
    private readonly DisplayTimeStore _displayTime;
    private readonly SettingsNavigator _settingsNavigator;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// This zone is used to work out when each event counts as passed.
    /// </summary>
    private readonly TimeZoneInfo _zone = TradeJournalHelpers.GetTradeDayTimeZone();
    /// <summary>
    /// Rows whose EPS actual changed while polling, with the time of the change. It is cleared on
    /// every rebuild because the rows are replaced.
    /// </summary>
    private readonly Dictionary<CalendarEventRowViewModel, DateTimeOffset> _actualUpdates = [];
    /// <summary>
    /// This is the token source of the newest load. Starting a load cancels the previous one, so
    /// only the last can apply its result.
    /// </summary>
    private CancellationTokenSource? _load;
    private CalendarResultDto? _result;

    public CalendarViewModel(ICalendarManager calendarManager, IEarningsResultManager earningsResultManager,
        IEconomicHistoryManager economicHistoryManager, ICalendarStatsManager calendarStatsManager,
        IReleaseStatsManager releaseStatsManager, IEarningsHistoryManager earningsHistoryManager,
        IChartManager chartManager, IContractManager contractManager, IConnectionManager connectionManager,
        ChartEconomicEventStore chartEvents, DisplayTimeStore displayTime, SettingsNavigator settingsNavigator,
        TimeProvider timeProvider, ILogger<CalendarViewModel> logger)
        : base(connectionManager, logger)
    {
        _calendarManager = calendarManager;
        _earningsResultManager = earningsResultManager;
        _economicHistoryManager = economicHistoryManager;
        _calendarStatsManager = calendarStatsManager;
        _releaseStatsManager = releaseStatsManager;
        _earningsHistoryManager = earningsHistoryManager;
        _chartManager = chartManager;
        _contractManager = contractManager;
        _connectionManager = connectionManager;
        _chartEvents = chartEvents;
        _displayTime = displayTime;
        _settingsNavigator = settingsNavigator;
        _timeProvider = timeProvider;
        calendarManager.SourcesChanged += OnSourcesChanged;
        calendarManager.EarningsDataSourcesChanged += OnEarningsDataSourcesChanged;
        chartEvents.Changed += OnChartEventsChanged;
        // The first load is posted so it runs after construction returns, on the UI thread.
        Dispatcher.UIThread.Post(() => _ = LoadAsync(false));
    }

    public ObservableCollection<CalendarItemViewModel> Rows { get; } = [];

    public ObservableCollection<EarningsBoardWeekViewModel> BoardWeeks { get; } = [];

    public event Action<CalendarItemViewModel>? ScrollRequested;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTodayRange), nameof(IsThisWeekRange), nameof(IsNextWeekRange), nameof(IsThisMonthRange))]
    public partial CalendarRange Range { get; set; } = CalendarRange.ThisWeek;

    /// <summary>
    /// Setting any of these to true selects that range; setting one to false goes through SetRange.
    /// </summary>
    public bool IsTodayRange { get => Range == CalendarRange.Today; set => SetRange(CalendarRange.Today, value); }

    public bool IsThisWeekRange { get => Range == CalendarRange.ThisWeek; set => SetRange(CalendarRange.ThisWeek, value); }

    public bool IsNextWeekRange { get => Range == CalendarRange.NextWeek; set => SetRange(CalendarRange.NextWeek, value); }

    public bool IsThisMonthRange { get => Range == CalendarRange.ThisMonth; set => SetRange(CalendarRange.ThisMonth, value); }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBoard))]
    public partial bool ShowEarnings { get; set; } = true;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBoard))]
    public partial bool ShowEconomic { get; set; } = true;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBoard))]
    public partial bool ShowOther { get; set; } = true;

    /// <summary>The checked kinds as one filter; none checked asks for everything.</summary>
    public CalendarEventFilter Filter
    {
        get
        {
            // With only Earnings checked the filter is Earnings; with none checked it is all
            // three, so IsBoard is false then.
            var filter = (ShowEconomic ? CalendarEventFilter.Economic : 0) |
                (ShowEarnings ? CalendarEventFilter.Earnings : 0) | (ShowOther ? CalendarEventFilter.Other : 0);
            return filter == 0 ? CalendarEventFilter.Economic | CalendarEventFilter.Earnings | CalendarEventFilter.Other : filter;
        }
    }

    /// <summary>Earnings alone are laid out as the board of days and sessions.</summary>
    public bool IsBoard => Filter == CalendarEventFilter.Earnings;

    /// <summary>
    /// BoardWeeks changes do not raise this, so Rebuild raises it by hand.
    /// </summary>
    public bool IsBoardVisible => IsBoard && BoardWeeks.Count > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsEmpty))]
    public partial bool IsLoading { get; set; }

    [ObservableProperty]
    public partial string? StatusText { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasWarning))]
    public partial string? WarningText { get; set; }

    public bool HasWarning => !string.IsNullOrEmpty(WarningText);

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNotice))]
    public partial string? NoticeTitle { get; set; }

    [ObservableProperty]
    public partial string? NoticeText { get; set; }

    public bool HasNotice => NoticeTitle is not null;

    public string EmptyText => "No events in this range.";

    /// <summary>
    /// This is true only after a successful result with no rows; failed or unsupported results show
    /// their own messages instead.
    /// </summary>
    public bool IsEmpty => !IsLoading && _result is { Status: CalendarStatus.Success } && Rows.Count == 0;

    [ObservableProperty]
    public partial CalendarItemViewModel? SelectedRow { get; set; }

    [ObservableProperty]
    public partial CalendarEventRowViewModel? SelectedItem { get; set; }

    /// <summary>
    /// These two lines keep IsSelected true on at most one row: the one held by SelectedItem.
    /// </summary>
    partial void OnSelectedItemChanged(CalendarEventRowViewModel? oldValue, CalendarEventRowViewModel? newValue)
    {
        if (oldValue is not null) oldValue.IsSelected = false;
        if (newValue is not null) newValue.IsSelected = true;
    }

    partial void OnRangeChanged(CalendarRange value) => _ = LoadAsync(false);

    partial void OnShowEarningsChanged(bool value) => OnFilterChanged();

    partial void OnShowEconomicChanged(bool value) => OnFilterChanged();

    partial void OnShowOtherChanged(bool value) => OnFilterChanged();

    private void OnFilterChanged()
    {
        OnPropertyChanged(nameof(Filter));
        _ = LoadAsync(false);
    }

    /// <summary>Unchecking the checked range keeps it and scrolls back to now.</summary>
    private void SetRange(CalendarRange range, bool value)
    {
        if (value)
        {
            Range = range;
            return;
        }

        if (Range != range)
            return;

        // Re-raising all four makes the toggle that was just unchecked read its getter again and
        // show as checked.
        OnPropertyChanged(nameof(IsTodayRange));
        OnPropertyChanged(nameof(IsThisWeekRange));
        OnPropertyChanged(nameof(IsNextWeekRange));
        OnPropertyChanged(nameof(IsThisMonthRange));
        RequestScroll();
    }

    [RelayCommand]
    private Task RefreshAsync() => LoadAsync(true);

    [RelayCommand]
    private void OpenSettings() => _settingsNavigator.Open("Calendar");

    public IReadOnlyList<WidgetSourceDto> Sources =>
        [.. _calendarManager.GetSources().Select(CalendarHelpers.ToWidgetSource)];

    public IReadOnlyCollection<string> SelectedSources =>
        [.. _calendarManager.GetSources().Where(x => x.IsEnabled).Select(x => CalendarHelpers.ToWidgetSource(x).Id)];

    public event Action? SourcesChanged;

    public void SetSourceSelected(string id, bool selected)
    {
        if (CalendarHelpers.ParseWidgetSourceId(id) is { } source)
            _calendarManager.SetSourceEnabled(source, selected);
    }

    public void LoadState(WidgetPlacementDto placement)
    {
        if (placement.CalendarFilter is { } filter)
        {
            ShowEconomic = filter.HasFlag(CalendarEventFilter.Economic);
            ShowEarnings = filter.HasFlag(CalendarEventFilter.Earnings);
            ShowOther = filter.HasFlag(CalendarEventFilter.Other);
        }

        // Each Show* change above and this range change start a load; each cancels the one before,
        // so only the last finishes.
        Range = placement.CalendarRange ?? CalendarRange.ThisWeek;
    }

    public void SaveState(WidgetPlacementDto placement)
    {
        placement.CalendarRange = Range;
        // All three checked is stored as null, the default. Otherwise the combined flags are
        // stored; none checked stores all three, because Filter returns that.
        placement.CalendarFilter = ShowEarnings && ShowEconomic && ShowOther ? null : Filter;
    }

    /// <summary>The week holding today, else the first one, for the board to scroll to.</summary>
    public EarningsBoardWeekViewModel? GetScrollWeek()
    {
        var today = _timeProvider.GetUtcNow().GetToday();
        // This falls back to the first week when today is not on the board, and returns null when
        // there are no weeks.
        return BoardWeeks.FirstOrDefault(x => x.Days.Any(d => d.Date == today)) ?? BoardWeeks.FirstOrDefault();
    }

    public EconomicHistoryViewModel? CreateHistory(CalendarEventRowViewModel row)
    {
        if (!row.HasHistory)
            return null;

        var chart = new EconomicReleaseChartViewModel(_chartManager, _contractManager, _connectionManager,
            _displayTime, _timeProvider, Logger);
        return new EconomicHistoryViewModel(_economicHistoryManager, _calendarStatsManager, _releaseStatsManager,
            row.Event, chart, _timeProvider, Logger);
    }

    public EarningsHistoryViewModel? CreateEarningsHistory(CalendarEventRowViewModel row) =>
        row.HasEarningsHistory
            ? new EarningsHistoryViewModel(_earningsHistoryManager, _connectionManager, row.Event, _timeProvider, Logger)
            : null;

    public void ToggleOnChart(CalendarEventRowViewModel row)
    {
        if (row.EconomicEvent is not { } key)
            return;

        // The row reads the state back from the store instead of trusting the flipped value, so
        // the two always agree.
        _chartEvents.SetShown(key, !row.IsOnChart);
        row.IsOnChart = _chartEvents.IsShown(key);
    }

    /// <summary>
    /// A (re)connection reloads the current range.
    /// </summary>
    protected override void OnConnected(CancellationToken session) => _ = LoadAsync(false);

    public override void Dispose()
    {
        // Cancelling the load also ends the polling loop that shares its token.
        _load?.Cancel();
        _calendarManager.SourcesChanged -= OnSourcesChanged;
        _calendarManager.EarningsDataSourcesChanged -= OnEarningsDataSourcesChanged;
        _chartEvents.Changed -= OnChartEventsChanged;
        base.Dispose();
    }

    /// <summary>
    /// Shows the cached events first (unless refreshing), then the fresh ones, then polls the
    /// earnings results of the latest days until none is missing.
    /// </summary>
    private async Task LoadAsync(bool refresh)
    {
        _load?.Cancel();
        var load = new CancellationTokenSource();
        _load = load;
        var request = new GetCalendarEventsRequest { Range = Range, Filter = Filter, Refresh = refresh };
        IsLoading = true;
        StatusText = "Loading…";
        try
        {
            // The cache is skipped on refresh, and a cached result is applied only if it succeeded
            // and this load is still current.
            if (!refresh && await _calendarManager.GetCachedEventsAsync(request, load.Token) is { Status: CalendarStatus.Success } cached &&
                !load.IsCancellationRequested)
                Apply(cached);

            var result = await _calendarManager.GetEventsAsync(request, load.Token);
            // A superseded load never applies its result.
            if (load.IsCancellationRequested)
                return;

            Apply(result);
            // IsLoading is cleared before polling, which can run for a long time.
            IsLoading = false;
            await PollResultsAsync(load.Token);
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex);
            ErrorMessage = ex.ToUserMessage();
            StatusText = null;
        }
        finally
        {
            // Only the newest load clears the flag; an older, cancelled one must not hide a newer
            // load's spinner.
            if (_load == load)
                IsLoading = false;
        }
    }

    private void Apply(CalendarResultDto result)
    {
        _result = result;
        // A missing source is shown as a notice, not as an error.
        var none = result.Status == CalendarStatus.UnsupportedSource;
        NoticeText = none ? result.Message : null;
        NoticeTitle = none ? "No calendar source is on" : null;
        ErrorMessage = result.Status is CalendarStatus.Success or CalendarStatus.UnsupportedSource ? null : result.Message;
        // Per-source errors become a warning only when the overall call succeeded.
        WarningText = result.Status == CalendarStatus.Success && result.SourceErrors.Count > 0
            ? string.Join(Environment.NewLine, result.SourceErrors.Select(x =>
                CalendarHelpers.GetSourceName(x.Source) + ": " + x.Message))
            : null;
        Rebuild();
        var count = Rows.OfType<CalendarEventRowViewModel>().Count();
        // The status text reads, for example, "3 events · A, B · updated 14:05", or "1 event" in
        // the singular.
        StatusText = result.Status == CalendarStatus.Success
            ? $"{count} event{(count == 1 ? "" : "s")} · {string.Join(", ", result.Sources.Select(CalendarHelpers.GetSourceName))} · " +
              (result.IsCached ? "cached " : "updated ") + _displayTime.Format(result.FetchedAt, "HH:mm")
            : null;
        RequestScroll();
    }

    private void Rebuild()
    {
        var now = _timeProvider.GetUtcNow();
        var today = now.GetToday();
        // Results already fetched are carried over to the new rows by date and symbol key.
        // Duplicate keys keep the first result.
        var known = Rows.OfType<CalendarEventRowViewModel>().Where(x => x.Result is not null)
            .GroupBy(x => ResultKey(x.Event)).ToDictionary(x => x.Key, x => x.First().Result);
        // The selection is cleared because the rows below are new instances.
        SelectedRow = null;
        SelectedItem = null;
        Rows.Clear();
        BoardWeeks.Clear();
        _actualUpdates.Clear();
        // The earnings data source setting is read once per rebuild; a change to it triggers
        // Rebuild.
        var historyOn = _calendarManager.GetEarningsDataSources().Any(x => x.Source == EarningsDataSource.YahooHistory && x.IsEnabled);
        var days = _result?.Days ?? [];
        // Days are ordered by date whatever order the result gives them in.
        foreach (var day in days.OrderBy(x => x.Date))
        {
            var events = day.Events.Where(x => Shows(x.Kind)).ToList();
            if (events.Count == 0)
                continue;

            Rows.Add(new CalendarDayHeaderViewModel(day.Date,
                day.Date.ToString("dddd, d MMMM", CultureInfo.InvariantCulture),
                $"{events.Count} event{(events.Count == 1 ? "" : "s")}",
                day.IsTruncated ? "Only the first events of this day came back." : null,
                day.Date == today, day.Date < today));
            // marker is true when no now-marker is needed; only today needs one. It goes before
            // the first event that has not passed, or after the last event if all have passed.
            var marker = day.Date != today;
            foreach (var item in events)
            {
                var passedAt = CalendarHelpers.GetPassedAt(item, _zone);
                var isPast = now >= passedAt;
                if (!marker && !isPast)
                {
                    Rows.Add(new CalendarNowMarkerViewModel());
                    marker = true;
                }

                var row = new CalendarEventRowViewModel(item, item.Time.FormatTime(item.TimeText), passedAt, isPast) { IsEarningsHistoryOn = historyOn };
                if (known.TryGetValue(ResultKey(item), out var result))
                    row.Result = result;
                if (row.EconomicEvent is { } key)
                {
                    row.IsOnChart = _chartEvents.IsShown(key);
                    // Move averages are set only when release stats exist for this ticker and
                    // event.
                    if (_releaseStatsManager.GetAll(row.MoveTicker, key).Count > 0)
                        row.MoveAverages = _releaseStatsManager.GetAverages(row.MoveTicker, key);
                }

                Rows.Add(row);
            }

            if (!marker)
                Rows.Add(new CalendarNowMarkerViewModel());
        }

        // The board is built from Rows, so it holds only the filtered events, and it must run
        // after Rows is filled.
        if (IsBoard && _result is { } loaded)
            BuildBoard(loaded, today);

        OnPropertyChanged(nameof(IsBoardVisible));
        OnPropertyChanged(nameof(IsEmpty));
    }

    private void BuildBoard(CalendarResultDto result, DateOnly today)
    {
        var rows = Rows.OfType<CalendarEventRowViewModel>().ToList();
        var weeks = CalendarHelpers.GetBoardWeeks(result.Start, result.End, rows.Select(x => x.Event.Date));
        foreach (var week in weeks)
        {
            var days = week.Select(date =>
            {
                var dayRows = rows.Where(x => x.Event.Date == date).ToList();
                var sessions = CalendarHelpers.EarningsSessions
                    .Select(time => new EarningsBoardSessionViewModel(time, CalendarHelpers.OrderByMarketCap(
                        dayRows.Where(x => CalendarHelpers.GetEarningsSession(x.Event.Time) == time), x => x.Event)))
                    .Where(x => x.Rows.Count > 0)
                    .ToList();
                var truncated = result.Days.Any(x => x.Date == date && x.IsTruncated);
                // The second flag is false for days that fall outside the loaded range.
                return new EarningsBoardDayViewModel(date, date >= result.Start && date <= result.End, date == today,
                    date < today, truncated ? "Only the first reports of this day came back." : null, sessions);
            }).ToList();
            BoardWeeks.Add(new EarningsBoardWeekViewModel(
                "Week of " + week[0].ToString("d MMM", CultureInfo.InvariantCulture), weeks.Count > 1, days));
        }
    }

    private bool Shows(CalendarEventKind kind) =>
        Enum.GetValues<CalendarEventFilter>().Any(x => Filter.HasFlag(x) && kind.Matches(x));

    /// <summary>
    /// The date is part of the key, so the same symbol on two days keeps separate results.
    /// </summary>
    private static string ResultKey(CalendarEventDto item) => item.Date + " " + EarningsResultHelpers.GetSymbolKey(item.Symbol);

    /// <summary>
    /// Asks for the results of earnings rows still without figures on today and the three days
    /// before, at the manager's poll interval, while any is missing.
    /// </summary>
    private async Task PollResultsAsync(CancellationToken cancellationToken)
    {
        // The loop ends on cancellation, on a missing result, or when there is nothing left to ask
        // for or highlight.
        while (!cancellationToken.IsCancellationRequested && _result is { } result)
        {
            var now = _timeProvider.GetUtcNow();
            var asked = false;
            foreach (var day in EarningsResultHelpers.GetLookupDays(result.Start, result.End, now.GetToday()))
            {
                var rows = Rows.OfType<CalendarEventRowViewModel>()
                    .Where(x => x.Event.Date == day && EarningsResultHelpers.NeedsResult(x.Event, x.Result)).ToList();
                if (rows.Count == 0)
                    continue;

                asked = true;
                // There is one request per day, with symbols deduplicated case-insensitively.
                var results = await _earningsResultManager.GetResultsAsync(new GetEarningsResultsRequest
                {
                    Symbols = [.. rows.Select(x => x.Event.Symbol).Distinct(StringComparer.OrdinalIgnoreCase)],
                    Date = day
                }, cancellationToken);
                foreach (var found in results)
                {
                    foreach (var row in rows.Where(x =>
                                 EarningsResultHelpers.GetSymbolKey(x.Event.Symbol) == EarningsResultHelpers.GetSymbolKey(found.Symbol)))
                    {
                        var before = row.EpsActual;
                        row.Result = found;
                        // The time of a changed actual is recorded so the row can be highlighted
                        // as fresh.
                        if (EarningsResultHelpers.IsActualUpdate(before, row.EpsActual))
                            _actualUpdates[row] = _timeProvider.GetUtcNow();
                    }
                }
            }

            // Freshness is re-evaluated on every pass so the highlight can expire.
            foreach (var (row, at) in _actualUpdates)
                row.IsActualFresh = EarningsResultHelpers.IsActualFresh(at, _timeProvider.GetUtcNow());

            // When nothing was asked and nothing is being highlighted, polling stops.
            if (!asked && _actualUpdates.Count == 0)
                return;

            // The manager picks the interval from the current time.
            await Task.Delay(_earningsResultManager.GetPollInterval(now), _timeProvider, cancellationToken);
        }
    }

    private void RequestScroll()
    {
        // The target is the now-marker, else the first row; with no rows nothing is requested.
        var target = Rows.OfType<CalendarNowMarkerViewModel>().FirstOrDefault<CalendarItemViewModel>()
            ?? Rows.FirstOrDefault();
        if (target is not null)
            ScrollRequested?.Invoke(target);
    }

    /// <summary>
    /// These handlers post to the UI thread before touching bound state.
    /// </summary>
    private void OnSourcesChanged() => Dispatcher.UIThread.Post(() =>
    {
        SourcesChanged?.Invoke();
        _ = LoadAsync(false);
    });

    /// <summary>
    /// A change of earnings data source only rebuilds the rows; it does not fetch again.
    /// </summary>
    private void OnEarningsDataSourcesChanged() => Dispatcher.UIThread.Post(Rebuild);

    private void OnChartEventsChanged() => Dispatcher.UIThread.Post(() =>
    {
        foreach (var row in Rows.OfType<CalendarEventRowViewModel>())
            if (row.EconomicEvent is { } key)
                row.IsOnChart = _chartEvents.IsShown(key);
    });
}
