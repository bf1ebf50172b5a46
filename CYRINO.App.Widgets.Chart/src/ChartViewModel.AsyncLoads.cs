/*
 * Runs two background streams for the chart: economic releases are loaded in batches into shared
 * fields that the status line and the event overlay read, and live trades are fed into a
 * footprint. Each stream checks its cancellation token before it writes state. A cancelled run
 * therefore leaves the status and the footprint untouched. Failures are turned into user messages:
 * a status error for releases, and a message-log warning for trades.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using CYRINO.Contracts.Requests.Contracts;
using CYRINO.Contracts.Requests.Indicators;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ILinkable, ITickerTitled, INotifyPropertyChanged, ITickerDropTarget, IWidgetSources
{
    private async Task LoadEconomicEventsAsync(DateOnly from, DateOnly to, CancellationToken cancellationToken)
    {
        var releases = new List<EconomicReleaseDto>();
        // The list is stored before any batch arrives, so each later AddRange is seen through
        // _economicReleases at once.
        _economicReleases = releases;
        _economicLoading = true;
        _economicReachedDay = null;
        _economicError = null;
        // Rebuilt now so the status shows loading, with no error, before the first batch arrives.
        _status.Rebuild();

        try
        {
            var request = new GetEconomicReleasesRequest { From = from, To = to };
            await foreach (var progress in _economicEventManager.GetReleasesAsync(request, cancellationToken))
            {
                if (cancellationToken.IsCancellationRequested) break;
                releases.AddRange(progress.Releases);
                _economicReachedDay = progress.ReachedDay;
                _economicError = progress.Error;
                // Loading stays true until a batch reports IsComplete. A stream that ends without
                // one leaves it set.
                _economicLoading = !progress.IsComplete;
                // Events are rebuilt from every release received so far, not only this batch, and
                // filtered by the store's IsShown.
                EconomicEvents = ChartEconomicEventHelpers.BuildEvents(releases, _economicEventStore.IsShown);
                _status.Rebuild();
            }
        }
        catch (OperationCanceledException ex)
        {
            LogHelpers.LogCancelled(Logger, ex, nameof(LoadEconomicEventsAsync));
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning, nameof(LoadEconomicEventsAsync));
            // A failure that races with cancellation must not overwrite the state for a newer
            // load.
            if (cancellationToken.IsCancellationRequested) return;
            _economicLoading = false;
            _economicError = ErrorMessageHelpers.ToUserMessage(ex);
            _status.Rebuild();
        }
    }

    private async Task StreamFootprintTradesAsync(ContractDto contract, ChartFootprint footprint, CancellationToken cancellationToken)
    {
        string? error = null;
        try
        {
            await foreach (var trade in _footprintManager.SubscribeTradesAsync(contract, e => error = e.Message, cancellationToken).ConfigureAwait(false))
                footprint.AddLiveTrade(trade);

            error = "live trades ended";
        }
        catch (Exception ex) when (cancellationToken.IsCancellationRequested)
        {
            LogHelpers.LogCancelled(Logger, ex, nameof(StreamFootprintTradesAsync));
            return;
        }
        catch (Exception ex)
        {
            error = ErrorMessageHelpers.ToUserMessage(ex);
            _messageLogManager.Add(MessageSeverity.Warning, "Chart", $"{ContractHelpers.GetDisplayName(contract)}: footprint live trades unavailable, newer bars show as candles ({error})", ex);
        }

        // Both a normal end of the stream and a caught failure reach here, so either one marks the
        // footprint's live feed as failed.
        if (cancellationToken.IsCancellationRequested) return;

        // The time is read before posting, so it records when the stream stopped rather than when
        // the UI thread runs.
        var failedAt = _timeProvider.GetUtcNow();
        // Marked on the UI thread, so bars after the failure time are rebuilt from the current
        // candles.
        Dispatcher.UIThread.Post(() => footprint.SetLiveFailed(failedAt));
    }
}
