/*
 * Fetches a chart's bars for the held contract, keeps them current through live streams, and keeps
 * a break-even price from the streamed positions. LoadAsync shows cached bars while a fetch is
 * pending, then the fetched bars and a status line, and then either starts a live run or loads the
 * footprint once. StartLive cancels any earlier run and starts RunLiveAsync, which can catch up on
 * missed bars before StreamLiveAsync starts. StreamLiveAsync feeds one ChartLiveBars from live
 * bars or live prices, falling back between sources, and from the broker's real-time bars. Shared
 * state such as _loaded, _live, _liveRun and _regularHours ties these runs together.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Charts;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ILinkable, ITickerTitled, ITickerDropTarget, IWidgetSources
{
    [ObservableProperty]
    public partial IReadOnlyList<IndicatorResultDto> IndicatorResults { get; set; } = [];

    [ObservableProperty]
    public partial string? IndicatorSearch { get; set; }

    [ObservableProperty]
    public partial IReadOnlyList<IndicatorChoiceItem>? IndicatorChoices { get; set; }

    /// <summary>
    /// Keeps the break-even line current while the chart's contract is held. The stream
    /// replays the open positions on subscribe, so its first position clears the old set.
    /// </summary>
    private async Task StreamPositionsAsync(CancellationToken cancellationToken)
    {
        var fresh = true;

        try
        {
            await foreach (var position in _positionManager.SubscribePositionsAsync(cancellationToken))
            {
                // Worked out before the clear below. If an earlier subscription left positions,
                // the first replayed position forces a break-even update even when it is for
                // another instrument, because the clear may have removed positions of the charted
                // one.
                var resync = fresh && _positions.Count > 0;

                if (fresh)
                {
                    fresh = false;
                    _positions.Clear();
                }

                var key = PositionHelpers.GetKey(position);

                // A zero quantity means the position is closed, so it is dropped rather than kept
                // with no size.
                if (position.Quantity == 0)
                {
                    _positions.Remove(key);
                }
                else
                {
                    _positions[key] = position;
                }

                // Positions of other instruments only update the dictionary, because the
                // break-even line shows only the charted contract's instrument.
                if (!resync && (_contract == null || !PositionHelpers.IsOfInstrument(position, ContractHelpers.GetInstrumentId(_contract))))
                {
                    continue;
                }

                UpdateBreakEven();
                OnPositionLinesChanged();
            }
        }
        catch (OperationCanceledException cancelled)
        {
            LogHelpers.LogCancelled(Logger, cancelled, nameof(StreamPositionsAsync));
        }
        catch (Exception x)
        {
            _messageLogManager.Add(MessageSeverity.Warning, "Chart", $"Break-even line unavailable: positions failed ({x.ToUserMessage()})", x);
        }
    }

    private void UpdateBreakEven()
    {
        var accountId = _accountStore.SelectedAccount;
        var instrumentId = _contract == null ? string.Empty : ContractHelpers.GetInstrumentId(_contract);
        // With an account selected, only that account's positions count. With none selected,
        // positions from several accounts can match.
        var matching = _positions.Values.Where(x => PositionHelpers.IsOfInstrument(x, instrumentId) && (accountId == null || x.Account == accountId)).ToList();
        // Keeps only the positions of the first matching position's account, so the break-even
        // never mixes accounts. For example, with no selection and holdings in accounts A and B,
        // only the account that enumerates first counts.
        var account = matching.Where(x => x.Account == matching.FirstOrDefault()?.Account).ToList();
        BreakEvenPrice = account.Count == 0 ? null : ChartTradeHelpers.GetBreakEvenPrice(account);
    }

    /// <summary>
    /// Reads the current timeframe, period, time zone and trading-hours choice at each call, so
    /// requests built at different times can differ.
    /// </summary>
    private GetBarsRequest CreateBarsRequest(ContractDto contract)
    {
        var request = new GetBarsRequest
        {
            Contract = contract,
            Timeframe = SelectedTimeframe.Value,
            Period = SelectedPeriod.Value,
            TimeZone = DisplayTime.Zone,
            UseRegularTradingHours = UsesRegularHours
        };

        return request;
    }

    private async Task LoadAsync(CancellationToken cancellationToken)
    {
        var settings = _settingsManager.GetAppSettings();
        var contract = _contract;

        // The effective live mode is the mode set for this instrument, limited by the broker
        // capabilities. The redraw interval follows from that mode.
        _liveMode = ChartLiveUpdateHelpers.GetEffectiveMode(ChartLiveUpdateHelpers.GetMode(settings, contract?.GetInstrumentId()), Capabilities);
        _redrawInterval = ChartLiveUpdateHelpers.GetRedrawInterval(_liveMode, settings.ChartRedrawIntervalMs);
        ErrorMessage = null;
        _status.Clear();
        UpdatePreviousClose();

        if (contract == null)
        {
            Title = "Chart";
            Bars = Array.Empty<BarDto>();
            RegularHours = null;
            _status.SetFixed("Select a contract in the watchlist or positions.");
            return;
        }

        var timeframe = SelectedTimeframe.Value;
        var request = CreateBarsRequest(contract);

        Title = contract.GetDisplayName();
        IsIntraday = timeframe.IsIntraday();
        // Trading hours already loaded are reused only when they belong to this instrument and the
        // chart is intraday with extended hours shown. Otherwise RegularHours stays null until
        // LoadRegularHoursAsync sets it.
        RegularHours = !UsesRegularHours && IsIntraday && _regularHours is { } known && known.Item1 == contract.GetInstrumentId() ? known.Item2 : null;
        IsLoading = true;

        try
        {
            // Period hours are fetched only for intraday charts that do not have them yet, and
            // they load at the same time as the bars.
            var hours = IsIntraday && GetPeriodHours() == null ? LoadPeriodHoursAsync(contract, UsesRegularHours, cancellationToken) : Task.CompletedTask;
            var pending = _chartManager.GetBarsAsync(request, cancellationToken);

            // Cached bars are shown only when the fetch has not already completed, so a result
            // that is ready at once is not drawn twice.
            if (!pending.IsCompleted)
            {
                var cached = _chartManager.GetCachedBars(request);

                if (cached?.Bars is { Count: > 0 })
                {
                    ShowCachedBars(cached);
                }
            }

            var result = await pending;
            await hours;
            // A superseded load stops here, before it can overwrite the bars of the load that
            // replaced it.
            cancellationToken.ThrowIfCancellationRequested();
            ShowLoadedBars(result);
            _loaded = result;
            SetLoadedStatus();

            // The flag is cleared only after fresh bars. ShowCachedBars resets the view but leaves
            // the flag set, so the view resets again on the fetched bars.
            if (_resetViewOnLoad)
            {
                _resetViewOnLoad = false;
                ResetView();
            }
        }
        catch (OperationCanceledException cancelled)
        {
            LogHelpers.LogCancelled(Logger, cancelled, nameof(LoadAsync));
            return;
        }
        catch (Exception x) when (cancellationToken.IsCancellationRequested)
        {
            LogHelpers.LogCancelled(Logger, x, nameof(LoadAsync));
            return;
        }
        catch (Exception x)
        {
            LogHelpers.LogCaught(Logger, x, LogLevel.Warning, nameof(LoadAsync));
            // The bars are emptied so stale bars are not shown under the error. The return skips
            // the live start below.
            Bars = Array.Empty<BarDto>();
            ErrorMessage = x.ToUserMessage();
            return;
        }
        finally
        {
            IsLoading = false;
        }

        // No catch-up is needed because the bars were just fetched. When not connected, the
        // footprint is loaded once without waiting for it.
        if (IsStreaming)
        {
            StartLive(false);
        }
        else if (!IsConnected)
        {
            _ = LoadFootprintAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// Displays a fetch's bars, with the start of the period window as the readback From.
    /// </summary>
    private void ShowLoadedBars(ChartBarsDto result)
    {
        // The window comes from the current time. Its start, or null when there is no window, is
        // written into the DTO's From, which SetLoadedStatus checks.
        var window = GetPeriodWindow(_timeProvider.GetUtcNow());

        SetPeriodWindow(window);
        result.From = window?.Start;
        Bars = result.Bars;
    }

    /// <summary>
    /// Shows the cached bars while the fetch is pending, with a status that names them as
    /// cached and still loading.
    /// </summary>
    private void ShowCachedBars(ChartBarsDto cached)
    {
        ShowLoadedBars(cached);

        var fetchedAt = cached.FetchedAt;
        _status.Set(() => $"Cached {DisplayTime.Format(fetchedAt, "HH:mm")} · loading…");

        if (_resetViewOnLoad)
        {
            ResetView();
        }
    }

    private void StartLive(bool catchUp)
    {
        // A live run needs streaming on, no load in progress, a finished load, the load's token
        // source and a contract. Otherwise nothing starts.
        if (!IsStreaming || IsLoading || _loaded == null || _load == null || _contract is not { } contract)
        {
            return;
        }

        // Stops any earlier run first, so only one live run writes to the bars.
        StopLive();

        // Linked to both the load and the stream tokens, so cancelling either one ends the run.
        _liveRun = CancellationTokenSource.CreateLinkedTokenSource(_load.Token, StreamsToken);
        _ = RunLiveAsync(CreateBarsRequest(contract), contract, catchUp, _liveRun.Token);
    }

    private void StopLive()
    {
        // Cancelled before it is disposed, so the running tasks observe cancellation.
        _liveRun?.Cancel();
        _liveRun?.Dispose();
        _liveRun = null;
    }

    private async Task RunLiveAsync(GetBarsRequest request, ContractDto contract, bool catchUp, CancellationToken cancellationToken)
    {
        if (catchUp)
        {
            await CatchUpAsync(request, cancellationToken);
        }

        // Catch-up can take time. A run cancelled meanwhile starts neither the footprint nor the
        // stream.
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        _ = LoadFootprintAsync(request, cancellationToken);
        await StreamLiveAsync(request, contract, cancellationToken);
    }

    /// <summary>
    /// Adds what happened while the chart was hidden, so stale bars are not
    /// shown as latest. Broker failures become bar gaps, and the live stream
    /// follows either way.
    /// </summary>
    private async Task CatchUpAsync(GetBarsRequest request, CancellationToken cancellationToken)
    {
        // With no bars there is no last bar time to catch up from.
        if (Bars.Count == 0)
        {
            return;
        }

        try
        {
            // Asks for bars from the last shown bar's time up to now. ReplaceRecent then merges
            // them over the tail, so the last bar, which may have been incomplete, is refreshed.
            var recent = await _chartManager.GetBarsBetweenAsync(new GetBarsBetweenRequest
            {
                Contract = request.Contract,
                Timeframe = request.Timeframe,
                UseRegularTradingHours = request.UseRegularTradingHours,
                From = Bars[^1].Time,
                To = _timeProvider.GetUtcNow()
            }, cancellationToken);

            if (!cancellationToken.IsCancellationRequested)
            {
                Bars = Bars.ReplaceRecent(recent);
            }
        }
        catch (OperationCanceledException cancelled)
        {
            LogHelpers.LogCancelled(Logger, cancelled, nameof(CatchUpAsync));
        }
        catch (Exception x) when (cancellationToken.IsCancellationRequested)
        {
            LogHelpers.LogCancelled(Logger, x, nameof(CatchUpAsync));
        }
        catch (Exception x)
        {
            _messageLogManager.Add(MessageSeverity.Warning, "Chart", $"{request.Contract.GetDisplayName()}: bars since the chart was hidden unavailable ({x.ToUserMessage()})", x);
        }
    }

    /// <summary>
    /// Shows when the bars were loaded, and names a period without bars of its own
    /// instead of leaving it to read as a chart error.
    /// </summary>
    private void SetLoadedStatus()
    {
        if (_loaded is not { } result)
        {
            return;
        }

        // Period and timeframe names are taken now, so the status text uses the selection that
        // produced these bars.
        var period = SelectedPeriod.ToString();
        var timeframe = SelectedTimeframe.ToString();
        // noBars is true when the index returned for From equals Bars.Count, the position past the
        // last bar. For example, with five bars it is true when GetFirstIndex returns 5.
        var noBars = result.From is { } from && ChartPeriodHelpers.GetFirstIndex(Bars, from, SelectedTimeframe.Value, DisplayTime.Zone) == Bars.Count;

        _status.Set(() =>
            (result.IsStale ? $"Cached {DisplayTime.Format(result.FetchedAt, "HH:mm")} — {result.Error}" : $"Loaded {DisplayTime.Format(result.FetchedAt, "HH:mm:ss")}") +
            (result.LimitedTo is { } limit ? $" · {timeframe} periods go back {limit.GetDisplayName()} at most" : "") +
            (noBars && result.From is { } time ? $" · no bars since {DisplayTime.FormatDayTime(time, "HH:mm", "d MMM HH:mm", null)} ({period})" : "") +
            GetFootprintStatus() +
            GetBarStyleStatus() +
            GetEconomicEventsStatus());
    }

    private async Task StreamLiveAsync(GetBarsRequest request, ContractDto contract, CancellationToken cancellationToken)
    {
        // One note object is shared by the live-bar and live-price streams, so the status shows
        // which source is feeding the chart.
        var note = new LiveNote();
        // The callback drops bar updates once the run is cancelled, so a stopped run cannot
        // replace a newer chart's bars.
        using var live = new ChartLiveBars(Bars, request.Timeframe, _timeProvider, _redrawInterval, bars =>
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                Bars = bars;
            }
        }, null, GetPeriodHours()?.Item2);

        live.FilterBadPrints = FilterBadPrints;
        // Without real-time bars from the broker, the bars are built from live prices.
        live.AppliesPricesWithoutRealtimeBars = !Supports(BrokerCapabilities.RealtimeBars5s);
        // Published so other code can reach the live builder. The finally clears it only if no
        // newer run has replaced it.
        _live = live;
        // Cancelled in the finally, so the bar and price streams stop whenever this method exits,
        // even if the outer token is still live.
        using var prices = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var priceToken = prices.Token;

        // Live bars are used when the capabilities allow them, otherwise live prices if the mode
        // uses them. If neither applies, only the real-time bars below update the chart.
        if (ChartLiveUpdateHelpers.UsesLiveBars(Capabilities))
        {
            _ = StreamLiveBarsAsync(request, contract, _liveMode, live, note, priceToken);
        }
        else if (ChartLiveUpdateHelpers.UsesLivePrices(_liveMode))
        {
            StartLivePrices(request, _liveMode, live, note, priceToken);
        }

        // Trading hours are loaded at most once per instrument for extended-hours intraday charts,
        // before the real-time subscription starts.
        if (!UsesRegularHours && IsIntraday && _regularHours?.Item1 != contract.GetInstrumentId())
        {
            await LoadRegularHoursAsync(contract, cancellationToken);
        }

        try
        {
            // Without 5-second bars the live bars or prices started above move the chart until
            // the run is cancelled.
            if (live.AppliesPricesWithoutRealtimeBars)
            {
                // The delay throws OperationCanceledException on cancellation, which the catch
                // below logs. The real-time subscription is never reached on this path.
                await Task.Delay(Timeout.Infinite, cancellationToken);
            }

            await foreach (var bar in _chartManager.SubscribeRealtimeBarsAsync(request, cancellationToken))
            {
                live.AddRealtimeBar(bar);
                var time = bar.Time;
                _status.Set(() => $"Live · {DisplayTime.Format(time, "HH:mm:ss")}{note.Text}{GetFootprintStatus()}{GetBarStyleStatus()}");
            }
        }
        catch (OperationCanceledException cancelled)
        {
            LogHelpers.LogCancelled(Logger, cancelled, nameof(StreamLiveAsync));
        }
        catch (Exception x)
        {
            var reason = x.ToUserMessage();
            // The chart keeps its bars. Only the status and the message log show that updates
            // stopped.
            _status.Append(" · real-time updates unavailable");
            _messageLogManager.Add(MessageSeverity.Warning, "Chart", $"{contract.GetDisplayName()}: real-time bars unavailable ({reason})", x);
        }
        finally
        {
            prices.Cancel();

            if (_live == live)
            {
                _live = null;
            }
        }
    }

    private void StartLivePrices(GetBarsRequest request, ChartLiveUpdateMode mode, ChartLiveBars live, LiveNote note, CancellationToken cancellationToken)
    {
        // Runs off the UI thread; the note text is posted back to it.
        _ = Task.Run(() => StreamLivePricesAsync(request, mode, live, note, cancellationToken), CancellationToken.None);
    }

    /// <summary>
    /// Real-time bars from the stream, with the live value standing in while
    /// bars are unavailable or the broker kills the bar stream underneath.
    /// </summary>
    private async Task StreamLiveBarsAsync(GetBarsRequest request, ContractDto contract, ChartLiveUpdateMode mode, ChartLiveBars live, LiveNote note, CancellationToken cancellationToken)
    {
        note.Text = " · live bars";

        try
        {
            await foreach (var bar in _chartManager.SubscribeLiveBarsAsync(request, cancellationToken))
            {
                live.SetLiveBar(bar);
                var time = _timeProvider.GetUtcNow();
                _status.Set(() => $"Live · {DisplayTime.Format(time, "HH:mm:ss")}{note.Text}{GetFootprintStatus()}{GetBarStyleStatus()}");
            }

            // A stream that ends normally returns without falling back to prices.
            return;
        }
        catch (OperationCanceledException cancelled)
        {
            LogHelpers.LogCancelled(Logger, cancelled, nameof(StreamLiveBarsAsync));
            return;
        }
        catch (Exception x)
        {
            // A failure caused by cancellation ends quietly, with no message and no fallback.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            _messageLogManager.Add(MessageSeverity.Warning, "Chart", $"{contract.GetDisplayName()}: live bars unavailable, using quotes ({x.ToUserMessage()})", x);
        }

        // Clears the live-bars note before prices take over, or before nothing does if the mode
        // uses no prices.
        note.Text = string.Empty;

        if (ChartLiveUpdateHelpers.UsesLivePrices(mode))
        {
            StartLivePrices(request, mode, live, note, cancellationToken);
        }
    }

    private async Task StreamLivePricesAsync(GetBarsRequest request, ChartLiveUpdateMode mode, ChartLiveBars live, LiveNote note, CancellationToken cancellationToken)
    {
        // source moves down the fallback chain each time a price stream fails.
        var source = mode;

        while (true)
        {
            var target = ChartLiveUpdateHelpers.GetSourceName(source);
            // Posted to the UI thread because this loop runs on a pool thread, with awaits using
            // ConfigureAwait(false).
            Dispatcher.UIThread.Post(() => note.Text = $" · {target}");

            try
            {
                await foreach (var price in _chartManager.SubscribeLivePricesAsync(request, source, cancellationToken).ConfigureAwait(false))
                {
                    live.AddPrice(price);
                }
            }
            catch (OperationCanceledException cancelled)
            {
                LogHelpers.LogCancelled(Logger, cancelled, nameof(StreamLivePricesAsync));
                return;
            }
            catch (Exception x)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                var fallback = ChartLiveUpdateHelpers.GetFallback(source);
                var fallbackName = fallback == null ? "5-second bars" : ChartLiveUpdateHelpers.GetSourceName(fallback.Value);
                _messageLogManager.Add(MessageSeverity.Warning, "Chart", $"{request.Contract.GetDisplayName()}: {target} unavailable, using {fallbackName} ({x.ToUserMessage()})", x);

                // With no further fallback the loop ends, and only 5-second bars move the chart.
                if (fallback == null)
                {
                    break;
                }

                source = fallback.Value;
                continue;
            }

            // A price stream that ends without an error stops the loop without trying a fallback.
            return;
        }

        Dispatcher.UIThread.Post(() => note.Text = " · 5-second bars only");
    }

    /// <summary>
    /// Loads the contract's regular trading hours, so the bars outside them can be marked.
    /// A failure is logged and the chart draws without the marking.
    /// </summary>
    private async Task LoadRegularHoursAsync(ContractDto contract, CancellationToken cancellationToken)
    {
        try
        {
            var hours = await _chartManager.GetRegularHoursAsync(contract, cancellationToken);

            // Stored with the instrument id, so LoadAsync can reuse these hours and
            // StreamLiveAsync skips reloading them for the same instrument.
            _regularHours = (ContractHelpers.GetInstrumentId(contract), hours);
            RegularHours = hours;
        }
        catch (OperationCanceledException cancelled)
        {
            LogHelpers.LogCancelled(Logger, cancelled, nameof(LoadRegularHoursAsync));
        }
        catch (Exception x)
        {
            _messageLogManager.Add(MessageSeverity.Warning, "Chart", $"{contract.GetDisplayName()}: trading hours unavailable, pre- and post-market bars are not marked ({x.ToUserMessage()})", x);
        }
    }
}
