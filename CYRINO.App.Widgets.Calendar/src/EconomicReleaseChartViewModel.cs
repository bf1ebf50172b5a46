using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Charts;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// Chart of a reference ticker around an economic release, with the release line drawn where it came out. There is
/// no picker here: the release says when it is.
/// </summary>
public sealed partial class EconomicReleaseChartViewModel : ConnectedViewModelBase
{
    #region Constructors

    public EconomicReleaseChartViewModel(IChartManager chartManager, IContractManager contractManager,
        IConnectionManager connectionManager, DisplayTimeStore displayTime, TimeProvider timeProvider,
        ILogger logger, string? ticker = null)
        : base(connectionManager, logger)
    {
        ticker ??= "SPY";
        ReferenceTicker = ticker;
        _chartManager = chartManager;
        _contractManager = contractManager;
        _timeProvider = timeProvider;
        DisplayTime = displayTime;
        List<TimeframeChoice> timeframes = [];
        timeframes.AddRange(EconomicChartConstants.Timeframes.Select(x => new TimeframeChoice(x)));
        Timeframes = [.. timeframes];
        // The constructor ends in a throwing First if FiveMinutes is missing from
        // EconomicChartConstants.Timeframes. Setting it also fires OnSelectedTimeframeChanged and
        // so Reload, which only clears here, because no release is set yet.
        SelectedTimeframe = Timeframes.First(x => x.Value == ChartTimeframe.FiveMinutes);
        TickerText = ticker;
        // Ticker starts equal to TickerText, so pressing Load without typing reloads nothing.
        Ticker = ticker;
        Message = NoReleaseText;
    }

    #endregion

    #region Messages

    /// <summary>Nothing chosen yet: the chart waits for a release.</summary>
    public const string NoReleaseText = "Pick a release to chart it.";

    /// <summary>No connection: the chart waits for one.</summary>
    public const string NotConnectedText = "Connect to IB to see the chart around the release.";

    /// <summary>
    /// The release time is uncertain (Nasdaq served it shortly after a US DST change): say so rather than let a
    /// line on a bar boundary pass for exact.
    /// </summary>
    public const string UncertainTimeText =
        "This day was fetched from Nasdaq just after a US clock change, when it may answer with an older copy: the time can be an hour off. History asks for it again in a couple of days.";

    #endregion

    #region Fields

    /// <summary>Ticker to contract cache: one IB lookup each.</summary>
    private readonly Dictionary<string, ContractDto> _contracts = new(StringComparer.OrdinalIgnoreCase);

    private readonly IChartManager _chartManager;
    private readonly IContractManager _contractManager;
    private readonly TimeProvider _timeProvider;

    /// <summary>The load on screen: cancelled when the release, ticker or timeframe changes.</summary>
    private CancellationTokenSource? _load;

    /// <summary>The release on screen: null until one is chosen.</summary>
    private EconomicReleaseDto? _release;

    /// <summary>The connection's session: cancelled while disconnected.</summary>
    private CancellationToken _session = new(true);

    #endregion

    #region Properties

    /// <summary>The ticker the chart started with.</summary>
    public string ReferenceTicker { get; }

    /// <summary>The bars on screen.</summary>
    [ObservableProperty]
    public partial IReadOnlyList<BarDto> Bars { get; private set; } = [];

    /// <summary>The caption: ticker, timeframe and release time.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(InstrumentName))]
    public partial string Caption { get; private set; } = string.Empty;

    /// <summary>The caption, shown beside the ticker and timeframe.</summary>
    public string InstrumentName => Caption;

    /// <summary>The clock captions and labels are written in.</summary>
    public DisplayTimeStore DisplayTime { get; }

    /// <summary>Start of the span the chart fits to.</summary>
    [ObservableProperty]
    public partial DateTimeOffset? FitStart { get; private set; }

    /// <summary>Slot times of the span the chart fits to.</summary>
    [ObservableProperty]
    public partial IReadOnlyList<DateTimeOffset>? FitSlotTimes { get; private set; }

    /// <summary>Why there is nothing to chart; null while bars are shown or loading.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    public partial string? Message { get; private set; }

    /// <summary>A message is shown.</summary>
    public bool HasMessage => Message is not null;

    /// <summary>What the chart cannot show about the release itself.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNote))]
    public partial string? Note { get; private set; }

    /// <summary>A note is shown.</summary>
    public bool HasNote => Note is not null;

    /// <summary>A history fetch is on screen.</summary>
    [ObservableProperty]
    public partial bool IsLoading { get; private set; }

    /// <summary>The moment the release line marks; null while nothing is charted.</summary>
    [ObservableProperty]
    public partial DateTimeOffset? MarkerTime { get; private set; }

    /// <summary>The release line's caption on the axis.</summary>
    [ObservableProperty]
    public partial string? MarkerLabel { get; private set; }

    /// <summary>The ticker beside the Load button: keystrokes land here, only the button loads.</summary>
    [ObservableProperty]
    public partial string TickerText { get; set; }

    /// <summary>The contract's regular trading hours; null when they could not be fetched.</summary>
    [ObservableProperty]
    public partial TradingScheduleDto? RegularHours { get; private set; }

    /// <summary>The ticker charted: follows Load, not the keystrokes.</summary>
    [ObservableProperty]
    public partial string Ticker { get; private set; }

    /// <summary>The timeframe chosen.</summary>
    [ObservableProperty]
    public partial TimeframeChoice SelectedTimeframe { get; set; }

    /// <summary>The chosen timeframe's value.</summary>
    public ChartTimeframe Timeframe => SelectedTimeframe.Value;

    /// <summary>Timeframes to choose from.</summary>
    public IReadOnlyList<TimeframeChoice> Timeframes { get; }

    #endregion

    #region Methods

    /// <summary>Charts the release.</summary>
    public void Show(EconomicReleaseDto release)
    {
        _release = release;
        Reload();
    }

    /// <summary>Loads the ticker typed.</summary>
    [RelayCommand]
    private void ApplyTicker()
    {
        string ticker = TickerText.Trim().ToUpperInvariant();

        if (ticker.Length == 0)
        {
            // An empty ticker has nothing to chart: put the name back instead of loading nothing.
            TickerText = Ticker;
            return;
        }

        TickerText = ticker;

        // Compared after trimming and upper-casing, so " spy " typed over SPY counts as unchanged
        // and costs no refetch.
        if (ticker == Ticker)
        {
            // Already on screen: nothing to reload.
            return;
        }

        Ticker = ticker;
        Reload();
    }

    /// <summary>Resolves the ticker's contract, once per ticker.</summary>
    public async Task<ContractDto> ResolveContractAsync(string ticker, CancellationToken token)
    {
        // The lock guards the cache, which loads on pool threads can reach at the same time. Two
        // loads of an uncached ticker may both resolve it; the second write just stores the same
        // ticker again.
        lock (_contracts)
        {
            if (_contracts.TryGetValue(ticker, out ContractDto? contract))
            {
                return contract;
            }
        }

        // Resolved outside the lock: an IB round-trip is not a moment to block on.
        ContractDto resolved = await _contractManager.ResolveTickerAsync(ticker, token).ConfigureAwait(false);

        lock (_contracts)
        {
            // Keyed without regard to case, though ApplyTicker already upper-cases; an indexer
            // write, so a duplicate resolve overwrites rather than throws.
            _contracts[ticker] = resolved;
        }

        return resolved;
    }

    /// <summary>Reloads with the new session.</summary>
    protected override void OnConnected(CancellationToken session)
    {
        _session = session;

        Reload();
    }

    /// <summary>Drops the session and clears the chart.</summary>
    protected override void OnDisconnected()
    {
        // An already cancelled token stands for "no session", so Reload's single
        // IsCancellationRequested check covers both the never-connected and the disconnected case.
        _session = new CancellationToken(true);

        Reload();
    }

    /// <summary>Cancels the load on screen.</summary>
    public override void Dispose()
    {
        CancelLoad();

        base.Dispose();
    }

    /// <summary>Starts the fetch for the release, ticker and timeframe chosen.</summary>
    private void Reload()
    {
        // Cancels before anything else, so a load still running cannot post after this call has
        // cleared the chart or started the next load.
        CancelLoad();

        EconomicReleaseDto? release = _release;
        // The caption is set even when nothing will load, so a release picked while disconnected
        // still names itself above the waiting message.
        Caption = release is null ? string.Empty : FormatCaption(release);

        if (release is null || !IsConnected || _session.IsCancellationRequested)
        {
            Clear(release is null ? NoReleaseText : NotConnectedText);

            return;
        }

        // Linked to the session so a disconnect cancels the fetch as well as a newer Reload; the
        // token is captured here so the posted result can check it and drop itself once
        // superseded.
        _load = CancellationTokenSource.CreateLinkedTokenSource(_session);
        CancellationToken token = _load.Token;
        // Ticker and timeframe are read here on the UI thread and passed by value, because
        // LoadAsync runs on the thread pool and must not read properties that keep changing under
        // it.
        string ticker = Ticker;
        ChartTimeframe timeframe = SelectedTimeframe.Value;
        IsLoading = true;
        Message = null;

        # pragma warning disable CS4014 // Not awaited: LoadAsync handles its own errors.
        Task.Run(() => LoadAsync(release, ticker, timeframe, token), token);
        #pragma warning restore CS4014
    }

    /// <summary>Runs the fetch off the UI thread.</summary>
    private async Task LoadAsync(EconomicReleaseDto release, string ticker, ChartTimeframe timeframe,
        CancellationToken token)
    {
        try
        {
            (DateTimeOffset time, bool isAllDay) = EconomicReleaseTimeHelpers.GetChartMoment(release);

            ContractDto contract = await ResolveContractAsync(ticker, token).ConfigureAwait(false);

            IReadOnlyList<BarDto> bars = await _chartManager.GetOlderBarsAsync(
                new GetOlderBarsRequest
                {
                    Contract = contract,
                    Timeframe = timeframe,
                    UseRegularTradingHours = false,
                    Before = EconomicChartHelpers.GetPageEnd(time, _timeProvider.GetUtcNow())
                },
                token).ConfigureAwait(false);

            TradingScheduleDto? hours = null;
            try
            {
                hours = await _chartManager.GetRegularHoursAsync(contract, token).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Without the regular hours the chart still shows.
                Logger.LogCaught(e, LogLevel.Warning);
            }

            // The bars around the release, centred on it.
            TimeSpan length = ChartTimeframeHelpers.GetBarLength(timeframe);
            ChartCenteredWindowDto? window = ChartMarkerHelpers.GetCenteredWindow(bars, time, length,
                EconomicChartHelpers.GetHalfWindowSlots(timeframe));

            Dispatcher.UIThread.Post(() =>
            {
                // A newer Reload, a disconnect or Dispose cancelled this token after the fetch
                // finished: writing now would paint a stale release, ticker or timeframe over the
                // current one, or undo the Clear that replaced it.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                IsLoading = false;

                if (window is null)
                {
                    Clear("IB has no " + ticker + " bars around this release.");

                    return;
                }

                Message = null;
                RegularHours = hours;
                MarkerTime = time;
                // An all-day release has no clock time, so the line sits at the day's open and
                // says so rather than showing a time as if it were exact.
                MarkerLabel = isAllDay ? "All day (day's open)" : "Released " + DisplayTime.Format(time, "HH:mm");
                FitStart = window.Window.Start;
                FitSlotTimes = window.Window.SlotTimes;
                Bars = window.Bars;
                Note = GetNote(release, window.Bars, time, length, _timeProvider.GetUtcNow());
            });
        }
        catch (OperationCanceledException e) when (token.IsCancellationRequested)
        {
            Logger.LogCancelled(e);
        }
        catch (Exception e)
        {
            Logger.LogCaught(e, LogLevel.Warning);

            string message = ErrorMessageHelpers.ToUserMessage(e);

            Dispatcher.UIThread.Post(() =>
            {
                // Same guard as on success: a superseded load must not clear the chart of the load
                // that replaced it.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                IsLoading = false;
                Clear(message);
            });
        }
    }

    /// <summary>The chart's own doubts about itself: what no reading of the picture alone could say.</summary>
    private static string? GetNote(EconomicReleaseDto release, IReadOnlyList<BarDto> bars, DateTimeOffset time,
        TimeSpan length, DateTimeOffset now)
    {
        List<string> notes = [];

        if (EconomicReleaseTimeHelpers.IsUncertain(release))
        {
            notes.Add(UncertainTimeText);
        }

        double position = ChartMarkerHelpers.GetPosition(bars, time, length);

        // A future release has no bars at its time by nature, so it takes this note instead of the
        // market-closed one, never both.
        if (time > now)
        {
            notes.Add("Not released yet: the line is where it will come out.");
        }
        else if (position % 1 != 0 || position >= bars.Count)
        {
            notes.Add("No bar at the release time (market closed): the line sits between the bars around it.");
        }

        // Several notes are joined into one line; with none, Note is null and HasNote hides it.
        return notes.Count > 0 ? string.Join(" ", notes) : null;
    }

    /// <summary>The caption: ticker, timeframe and release time.</summary>
    private string FormatCaption(EconomicReleaseDto release)
    {
        (DateTimeOffset time, bool isAllDay) = EconomicReleaseTimeHelpers.GetChartMoment(release);
        DateTimeOffset text = DisplayTime.ToDisplay(time);
        string name = isAllDay ? EconomicHistoryHelpers.FormatDay(release.Date) + " (all day)"
            : text.ToString("ddd d MMM yyyy HH:mm", CultureInfo.InvariantCulture);

        return $"{Ticker} · {SelectedTimeframe} around {name}";
    }

    /// <summary>Nothing to chart here: a message, and no bars to show or fit.</summary>
    private void Clear(string? message)
    {
        IsLoading = false;
        Message = message;
        Note = null;
        Bars = [];
        FitStart = null;
        FitSlotTimes = null;
        MarkerTime = null;
        MarkerLabel = null;
    }

    /// <summary>Aborts the fetch on screen.</summary>
    private void CancelLoad()
    {
        // Cancel comes before Dispose so the token the pending post checks is already cancelled;
        // clearing the field makes a second call, such as Reload after Dispose, do nothing.
        _load?.Cancel();
        _load?.Dispose();
        _load = null;
    }

    /// <summary>The timeframe changed: the load re-runs.</summary>
    partial void OnSelectedTimeframeChanged(TimeframeChoice value)
    {
        // Timeframe is computed from SelectedTimeframe, so it has to announce its own change.
        OnPropertyChanged(nameof(Timeframe));

        Reload();
    }

    #endregion
}

/// <summary>A timeframe to choose from.</summary>
/// <param name="Value">The candle length.</param>
public sealed record TimeframeChoice(ChartTimeframe Value)
{
    #region Methods

    /// <summary>The timeframe's display name.</summary>
    public override string ToString() => ChartTimeframeHelpers.GetDisplayName(Value);

    #endregion
}
