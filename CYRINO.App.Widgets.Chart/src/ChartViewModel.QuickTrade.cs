/*
 * Runs the chart's order-line editing, its previous close line and its one-click quick trade lane.
 * EditOrder opens the modify ticket for an editable line, or shows why the order can't be
 * modified. The previous close is fetched per instrument and fetched again by a one-shot timer
 * when its validity ends. UpdateQuickTrade is the central step for the quick trade lane: it runs
 * on connection, capability, account and contract changes and after contract details arrive,
 * loading details, picking a default size and starting or stopping a bid/ask stream. Background
 * work reaches the UI only through posts, and each post first checks that its load or feed is
 * still the current one.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Validation.Contracts;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Fundamentals;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Charts;
using CYRINO.Contracts.Requests.Orders;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// Drives a live chart for one ticker: the previous close line, editing of the orders drawn on the chart and
/// the one-click quick trade lane.
/// </summary>
public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ILinkable, ITickerTitled, ITickerDropTarget, IWidgetSources
{
    /// <summary>
    /// Opens the order ticket to modify the order behind a chart line, or shows why it cannot be modified.
    /// </summary>
    public void EditOrder(string lineId)
    {
        // A null result means the line is unknown or protective, the chart is offline or moving a
        // line, or the order can't be modified or is done; the branch below reports a reason only
        // in the last two cases.
        var openOrder = GetEditableOrder(lineId);
        if (openOrder != null)
        {
            // Clears any block reason left by an earlier attempt before the ticket opens.
            ErrorMessage = null;
            _orderTicketNavigator.Modify(openOrder);
        }
        else if (IsConnected &&
                 _pendingMove == null &&
                 OrderLines.Any(x =>
                 {
                     return x.Id == lineId &&
                            !x.IsProtection;
                 }))
        {
            var order = FindOrder(lineId);
            if (order != null)
            {
                // The order manager's own reason wins; the generic message is used only when it
                // gives none. If the order is no longer found, no message is set and any earlier
                // one stays.
                ErrorMessage = _orderManager.GetModifyBlockReason(order) ??
                               OrderValidationCodes.OrderCannotBeModified.GetValidationMessage();
            }
        }
    }

    /// <summary>
    /// Returns an order only if it can be edited.
    /// </summary>
    private OpenOrderDto? GetEditableOrder(string lineId)
    {
        // A protection line never yields an order, even when its order could be modified.
        if (IsConnected && _pendingMove == null && OrderLines.Any(x =>
        {
            return x.Id == lineId &&
                   !x.IsProtection;
        }))
        {
            var order = FindOrder(lineId);
            // Both checks must pass: a done order is refused even when CanModify is still true.
            if (order != null && order.CanModify && !OrderHelpers.IsDone(order.StatusKind))
            {
                return order;
            }
        }

        return null;
    }

    private OpenOrderDto? FindOrder(string lineId)
    {
        // An order can be matched by either of its two line ids, computed with the flag off or on;
        // the first match in the list wins.
        return _openOrders.Orders.FirstOrDefault(x =>
        {
            return ChartOrderHelpers.GetLineId(x, false) == lineId ||
                   ChartOrderHelpers.GetLineId(x, true) == lineId;
        });
    }

    [ObservableProperty]
    public partial bool ShowPreviousClose { get; set; } = true;

    [ObservableProperty]
    public partial double? PreviousClose { get; private set; }

    /// <summary>
    /// Loads the previous close of the chart's contract while the line is shown and keeps it until it expires.
    /// Nothing is fetched while the line is not shown.
    /// </summary>
    private void UpdatePreviousClose()
    {
        // The order of the guards matters: hiding the line clears the value, while a CanLoad of
        // false returns early and keeps the last value shown.
        if (_disposed)
        {
            return;
        }

        if (!ShowPreviousClose)
        {
            StopPreviousClose();
            return;
        }

        if (!CanLoad)
        {
            return;
        }

        var contract = _contract;
        if (contract == null)
        {
            StopPreviousClose();
            return;
        }

        var instrumentId = contract.GetInstrumentId();
        // Skips the fetch for the same instrument while a load is running, when the last result
        // had no expiry, or before the expiry. For example, with validity until 16:00 a call at
        // 15:59 is skipped and the timer's call at 16:00 reloads.
        if (_previousCloseInstrumentId == instrumentId &&
            (_previousCloseLoad != null ||
             _previousCloseValidUntil is not { } validUntil ||
             _timeProvider.GetUtcNow() < validUntil))
        {
            return;
        }

        // A new instrument cancels the old load and timer and clears the old value. A reload for
        // the same instrument keeps showing the old value until the new one arrives.
        if (_previousCloseInstrumentId != instrumentId)
        {
            StopPreviousClose();
            _previousCloseInstrumentId = instrumentId;
        }

        // The token source is the load's identity: LoadPreviousCloseAsync compares it with the
        // field to drop results from a load that was stopped or replaced.
        var load = new CancellationTokenSource();
        _previousCloseLoad = load;
        // Not awaited; the method catches its own failures.
        LoadPreviousCloseAsync(contract, load);
    }

    private async Task LoadPreviousCloseAsync(
        ContractDto contract,
        CancellationTokenSource load)
    {
        try
        {
            var previousClose = await _chartManager.GetPreviousCloseAsync(contract, load.Token);
            if (_previousCloseLoad != load)
            {
                return;
            }

            // A null result clears both the value and the expiry, so the skip check above then
            // holds off reloads for this instrument.
            PreviousClose = previousClose?.Close;
            _previousCloseValidUntil = previousClose?.ValidUntil;

            if (previousClose != null)
            {
                SchedulePreviousCloseRefresh(previousClose.ValidUntil);
            }
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex, nameof(LoadPreviousCloseAsync));
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Debug, nameof(LoadPreviousCloseAsync));

            // A failure from a load that was replaced must not wipe the newer load's state.
            if (_previousCloseLoad != load)
            {
                return;
            }

            PreviousClose = null;
            // Resetting the instrument id makes the next UpdatePreviousClose fetch again;
            // otherwise the null expiry would make it skip this instrument.
            _previousCloseInstrumentId = "";
            _previousCloseValidUntil = null;
        }
        finally
        {
            // Only the current load clears the field, so a newer load in flight isn't forgotten.
            if (_previousCloseLoad == load)
            {
                _previousCloseLoad = null;
            }

            // Each load disposes its own token source; StopPreviousClose only cancels it.
            load.Dispose();
        }
    }

    private void SchedulePreviousCloseRefresh(DateTimeOffset at)
    {
        // Only one refresh timer exists at a time; a new schedule replaces the old one.
        _previousCloseTimer?.Dispose();
        // An expiry already past gives a negative span, which is clamped to zero so the timer
        // fires at once. The infinite period makes it one-shot.
        var dueTime = at - _timeProvider.GetUtcNow();
        _previousCloseTimer = _timeProvider.CreateTimer(_ =>
            {
                // UpdatePreviousClose sets bound properties and shared fields, so the timer
                // callback hands it to the UI thread.
                Dispatcher.UIThread.Post(UpdatePreviousClose);
            },
            null,
            dueTime > TimeSpan.Zero ? dueTime : TimeSpan.Zero,
            Timeout.InfiniteTimeSpan);
    }

    private void StopPreviousClose()
    {
        _previousCloseLoad?.Cancel();
        _previousCloseLoad = null;
        _previousCloseTimer?.Dispose();
        _previousCloseTimer = null;
        // The empty id matches no instrument, so the next update fetches again.
        _previousCloseInstrumentId = "";
        _previousCloseValidUntil = null;
        PreviousClose = null;
    }

    [ObservableProperty]
    public partial bool ShowQuickTrade { get; set; }

    [ObservableProperty]
    public partial string? QuickTradeQuantityText { get; set; }

    [ObservableProperty]
    public partial string? QuickTradeBidText { get; private set; }

    [ObservableProperty]
    public partial string? QuickTradeAskText { get; private set; }

    [ObservableProperty]
    public partial bool IsPlacingQuickTrade { get; private set; }

    public string QuickTradeQuantityToolTip => _quickDetails.UsesLots()
        ? "Size in lots. A click sends a market order right away, with no confirmation"
        : "Size in units (shares, contracts). A click sends a market order right away, with no confirmation";

    public string QuickSellToolTip => GetQuickTradeToolTip(OrderAction.Sell);

    public string QuickBuyToolTip => GetQuickTradeToolTip(OrderAction.Buy);

    public string? GetQuickTradeBlockReason(OrderAction action)
    {
        // Null means the trade may be sent. Buying checks the ask and selling checks the bid, the
        // side a market order trades against. When the lane is off, a fixed reason is returned
        // without running the other checks.
        return ShowQuickTrade
            ? ChartQuickTradeHelpers.GetBlockReason(IsConnected,
                _contract,
                _accountStore.SelectedAccount,
                Capabilities,
                IsPlacingQuickTrade,
                IsQuickSizingUnknown,
                QuickTradeQuantityText.ParseNumber(),
                action == OrderAction.Buy ? _quickQuote?.Ask : _quickQuote?.Bid,
                _quickQuoteError)
            : "Quick trade is off";
    }

    /// <summary>
    /// Whether the broker can look up contract details but they have not arrived yet, so the quick trade's sizing is unknown.
    /// </summary>
    private bool IsQuickSizingUnknown
    {
        get
        {
            // Without the ContractDetails capability, sizing counts as known even though no
            // details exist.
            return Supports(BrokerCapabilities.ContractDetails) && _quickDetails == null;
        }
    }

    private bool CanQuickSell()
    {
        // These back the commands' CanExecute, which RefreshQuickTrade re-queries.
        return GetQuickTradeBlockReason(OrderAction.Sell) == null;
    }

    private bool CanQuickBuy()
    {
        return GetQuickTradeBlockReason(OrderAction.Buy) == null;
    }

    [RelayCommand(CanExecute = nameof(CanQuickSell))]
    private Task QuickSellAsync()
    {
        return PlaceQuickTradeAsync(OrderAction.Sell);
    }

    [RelayCommand(CanExecute = nameof(CanQuickBuy))]
    private Task QuickBuyAsync()
    {
        return PlaceQuickTradeAsync(OrderAction.Buy);
    }

    private async Task PlaceQuickTradeAsync(OrderAction action)
    {
        // Checked again because state can change between the button's last refresh and the click;
        // the patterns also bind the contract and quantity.
        if (GetQuickTradeBlockReason(action) != null ||
            _contract is not { } contract ||
            QuickTradeQuantityText.ParseNumber() is not { } quantity)
        {
            return;
        }

        var now = _timeProvider.GetUtcNow();
        // A click that counts as a repeat of the last accepted one is dropped, and only accepted
        // clicks update the stored time.
        if (_lastQuickClick.IsRepeatClick(now))
        {
            return;
        }

        _lastQuickClick = now;

        var request = ChartQuickTradeHelpers.BuildRequest(contract,
            _accountStore.SelectedAccount,
            action,
            quantity,
            _quickDetails,
            Capabilities,
            _settingsManager.GetOrderTicketSettings().DefaultTimeInForce);
        // Described before sending so that the success and failure log entries carry the same
        // text.
        var description = request.Describe();

        // Captured before the await so the status follow-up runs under the session the order was
        // sent in.
        var session = _session;
        // This flag is one of the block reason's inputs while the order is in flight; the finally
        // block always resets it.
        IsPlacingQuickTrade = true;
        ErrorMessage = null;

        try
        {
            var placed = await _orderManager.PlaceOrderAsync(request, session);

            _messageLogManager.Add(MessageSeverity.Information,
                "Orders",
                $"Order {placed.OrderId} sent from the chart: {description}");

            // Not awaited: the status follow-up runs on its own and catches its own failures.
            FollowQuickTradeAsync(placed, session);
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex, nameof(PlaceQuickTradeAsync));
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Warning, nameof(PlaceQuickTradeAsync));

            ErrorMessage = ex.ToUserMessage();
            _messageLogManager.Add(MessageSeverity.Error,
                "Orders",
                $"Order not sent ({description}): {ErrorMessage}");
        }
        finally
        {
            IsPlacingQuickTrade = false;
        }
    }

    /// <summary>
    /// Follows a quick trade after it was sent and logs its final status, or its rejection, in the message log
    /// the same as a trade sent from the order ticket.
    /// </summary>
    private async Task FollowQuickTradeAsync(PlacedOrderDto placed, CancellationToken session)
    {
        try
        {
            // ConfigureAwait(false) lets the loop run off the UI thread; message log entries are
            // added from here directly, while ErrorMessage is posted below.
            await foreach (var status in placed.Statuses.WithCancellation(session).ConfigureAwait(false))
            {
                // Only final statuses are logged; intermediate ones are skipped.
                if (status.IsDone)
                {
                    _messageLogManager.Add(MessageSeverity.Information,
                        "Orders",
                        $"Order {placed.OrderId} {status.Status}: {FormatHelpers.Quantity(status.Filled)} filled @ {FormatHelpers.Price(status.AverageFillPrice)}");
                }
            }
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex, nameof(FollowQuickTradeAsync));
        }
        catch (Exception ex)
        {
            // A failure of the status stream is reported as a rejection of the order.
            Logger.LogCaught(ex, LogLevel.Warning, nameof(FollowQuickTradeAsync));

            var message = $"Order {placed.OrderId} rejected: {ex.ToUserMessage()}";
            _messageLogManager.Add(MessageSeverity.Error, "Orders", message);

            // ErrorMessage is set on the UI thread, and only while the view model isn't disposed.
            Dispatcher.UIThread.Post(() =>
            {
                if (!_disposed)
                {
                    ErrorMessage = message;
                }
            });
        }
    }

    private void OnQuickTradeStateChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The handler is attached to both this view model and the account store, so a change from
        // either source triggers an update.
        if (e.PropertyName is nameof(IsConnected) or nameof(Capabilities) or nameof(AccountStore.SelectedAccount))
        {
            UpdateQuickTrade();
        }
    }

    private void LoadQuickTradeState(WidgetPlacementDto placement)
    {
        // A missing flag means the lane is off.
        ShowQuickTrade = placement.ChartQuickTrade ?? false;
        // A saved size is restored only when it is positive and a contract was saved. It is pinned
        // to that instrument, so UpdateQuickTrade keeps it for the same contract and drops it for
        // another.
        if (placement.ChartQuickTradeQuantity is { } quantity &&
            quantity > 0m &&
            placement.ChartContract is { } contract)
        {
            SetQuickQuantity(quantity);
            _quickQuantityInstrumentId = contract.GetInstrumentId();
        }
    }

    private void SaveQuickTradeState(WidgetPlacementDto placement)
    {
        // Off is stored as null, not false.
        placement.ChartQuickTrade = ShowQuickTrade ? true : null;
        // The size is saved only when it is pinned to the current contract and positive; a default
        // size, which has no pin, is not saved.
        placement.ChartQuickTradeQuantity =
            _quickQuantityInstrumentId != null &&
            _quickQuantityInstrumentId == _quickContractId &&
            QuickTradeQuantityText.ParseNumber() is { } quantity &&
            quantity > 0m
                ? quantity
                : null;
    }

    private void UpdateQuickTrade()
    {
        if (_disposed)
        {
            return;
        }

        var contract = _contract;
        // No contract maps to the empty id.
        var contractId = contract == null ? "" : contract.GetInstrumentId();

        // A contract change stops the quote stream and any details lookup and drops the details.
        // The size pin survives only if it already belongs to the new instrument.
        if (contractId != _quickContractId)
        {
            _quickContractId = contractId;
            StopQuickQuotes();
            StopQuickDetails();
            _quickDetails = null;
            _quickDetailsInstrumentId = "";

            if (_quickQuantityInstrumentId != contractId)
            {
                _quickQuantityInstrumentId = null;
            }
        }

        // Losing the ContractDetails capability drops details that were loaded or being loaded.
        if (!Supports(BrokerCapabilities.ContractDetails) && _quickDetailsInstrumentId != "")
        {
            StopQuickDetails();
            _quickDetails = null;
            _quickDetailsInstrumentId = "";
        }

        // LoadQuickDetails records the id before the lookup starts, so a lookup in flight or a
        // finished one isn't started again for the same instrument.
        if (ShowQuickTrade &&
            IsConnected &&
            contract != null &&
            contract.IsResolved() &&
            Supports(BrokerCapabilities.ContractDetails) &&
            _quickDetailsInstrumentId != contractId)
        {
            LoadQuickDetails(contract, contractId);
        }

        // Unpinned sizes follow the settings default adjusted by the details. This step runs again
        // after the details load, so the default can change once they arrive.
        if (_quickQuantityInstrumentId == null)
        {
            SetQuickQuantity(ChartQuickTradeHelpers.GetDefaultQuantity(_settingsManager.GetOrderTicketSettings().DefaultQuantity,
                _quickDetails));
        }

        // A running feed is kept as it is; a feed is only started when none exists.
        if (ShowQuickTrade && IsStreaming && contract.CanOrderFromChart(OrderType.Market, Capabilities))
        {
            if (_quickFeed == null)
            {
                StartQuickQuotes(contract);
            }
        }
        else
        {
            StopQuickQuotes();
        }

        RefreshQuickTrade();
    }

    private void SetQuickQuantity(decimal quantity)
    {
        // The flag is true only while this method sets the text; the finally block clears it even
        // if the setter throws.
        _settingQuickQuantity = true;
        try
        {
            QuickTradeQuantityText = quantity.FormatInput();
        }
        finally
        {
            _settingQuickQuantity = false;
        }
    }

    private void RefreshQuickTrade()
    {
        // The tool tips are computed properties, so their change has to be raised by hand.
        OnPropertyChanged(nameof(QuickSellToolTip));
        OnPropertyChanged(nameof(QuickBuyToolTip));
        OnPropertyChanged(nameof(QuickTradeQuantityToolTip));

        QuickSellCommand.NotifyCanExecuteChanged();
        QuickBuyCommand.NotifyCanExecuteChanged();
    }

    private string GetQuickTradeToolTip(OrderAction action)
    {
        var blockReason = GetQuickTradeBlockReason(action);
        if (blockReason != null)
        {
            return blockReason;
        }

        var verb = action == OrderAction.Buy ? "Buy" : "Sell";
        // The null-forgiving Value relies on a null block reason meaning the quantity parsed.
        var size = QuickTradeQuantityText.ParseNumber()!.Value.FormatInput();
        var unit = _quickDetails.UsesLots() ? " lots" : "";
        // For example, buying a size of 2 on a contract sized in lots reads "Buy 2 lots", then the
        // display name, then "at market" and the click warning.
        return $"{verb} {size}{unit} {_contract.GetDisplayName()} at market — sent on click, no confirmation";
    }

    private void LoadQuickDetails(ContractDto contract, string instrumentId)
    {
        // The instrument id is set before the lookup starts. If the lookup is cancelled while
        // loading, StopQuickDetails clears the id again so a later update retries.
        StopQuickDetails();
        _quickDetailsInstrumentId = instrumentId;
        _quickDetailsLoading = true;
        _quickDetailsLoad = new CancellationTokenSource();
        LoadQuickDetailsAsync(contract, instrumentId, _quickDetailsLoad.Token);
    }

    private async Task LoadQuickDetailsAsync(ContractDto contract,
        string instrumentId,
        CancellationToken cancellationToken)
    {
        ContractDetailsDto? details;

        try
        {
            // Not awaited by LoadQuickDetails; every outcome is handled below.
            details = await _contractManager.GetDetailsAsync(contract, cancellationToken);
        }
        catch (OperationCanceledException ex)
        {
            // A cancelled lookup leaves all state as StopQuickDetails set it.
            Logger.LogCancelled(ex, nameof(LoadQuickDetailsAsync));
            return;
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Warning, nameof(LoadQuickDetailsAsync));
            // A failed lookup is treated the same as a lookup that found no details.
            details = null;
        }

        // Cancellation can arrive after the call returned without throwing, so the token is
        // checked again here.
        if (cancellationToken.IsCancellationRequested || _disposed)
        {
            return;
        }

        _quickDetailsLoading = false;
        // Details for an instrument that is no longer current are dropped.
        if (instrumentId != _quickContractId)
        {
            return;
        }

        _quickDetails = details;
        if (details == null)
        {
            // A failed lookup clears the instrument id so that a later update can try loading the
            // details again; this one only refreshes, or it would ask again at once.
            _quickDetailsInstrumentId = "";
            RefreshQuickTrade();
            return;
        }

        // A full update lets the default size and the quote stream take the new details into
        // account.
        UpdateQuickTrade();
    }

    private void StopQuickDetails()
    {
        _quickDetailsLoad?.Cancel();
        _quickDetailsLoad?.Dispose();
        _quickDetailsLoad = null;
        // Only a lookup still in flight clears the id; finished details keep their id, so they
        // aren't fetched again.
        if (_quickDetailsLoading)
        {
            _quickDetailsInstrumentId = "";
        }

        _quickDetailsLoading = false;
    }

    /// <summary>
    /// Streams the bid and ask of the chart's contract for the quick trade lane.
    /// </summary>
    private void StartQuickQuotes(ContractDto contract)
    {
        // Linked to StreamsToken, so ending the widget's streams also ends this feed.
        var feed = new QuickQuoteFeed(CancellationTokenSource.CreateLinkedTokenSource(StreamsToken));
        _quickFeed = feed;
        var token = feed.Cancellation.Token;

        // Quotes arrive on the thread pool. Each quote overwrites Latest, and the Posted flag
        // keeps at most one flush queued: ten quotes arriving before the UI thread runs give one
        // post that shows the last of them.
        _ = Task.Run(async () =>
        {
            try
            {
                var stream = _marketDataManager.SubscribeQuotesAsync(contract, token, QuoteExtras.None, "Chart quick trade").ConfigureAwait(false);

                await foreach (var quote in stream)
                {
                    feed.Latest.Set(quote);
                    if (Interlocked.Exchange(ref feed.Posted, 1) == 0)
                    {
                        Dispatcher.UIThread.Post(() => FlushQuickQuote(feed));
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                Logger.LogCancelled(ex, nameof(StartQuickQuotes));
            }
            catch (Exception ex)
            {
                Logger.LogCaught(ex, LogLevel.Warning, nameof(StartQuickQuotes));
                var message = ErrorMessageHelpers.ToUserMessage(ex);
                Dispatcher.UIThread.Post(() =>
                {
                    // The error is ignored if this feed was stopped or replaced before the post
                    // ran.
                    if (!ReferenceEquals(_quickFeed, feed)) return;
                    _quickQuote = null;
                    _quickQuoteError = message;
                    ShowQuickQuote();
                });
            }
        }, token);
    }

    private void FlushQuickQuote(QuickQuoteFeed feed)
    {
        // The flag is reset before taking the quote, so a quote that arrives during the flush
        // queues another post and isn't lost.
        Interlocked.Exchange(ref feed.Posted, 0);

        if (_disposed || _quickFeed != feed || feed.Latest.Take() is not { } quote)
        {
            return;
        }

        _quickQuote = quote;
        _quickQuoteError = null;

        ShowQuickQuote();
    }

    private void StopQuickQuotes()
    {
        if (_quickFeed is { } feed)
        {
            // The field is cleared before cancelling, so posts still queued for this feed see that
            // it is no longer current and do nothing.
            _quickFeed = null;
            feed.Cancellation.Cancel();
            feed.Cancellation.Dispose();
        }

        _quickQuote = null;
        _quickQuoteError = null;
        ShowQuickQuote();
    }

    private void ShowQuickQuote()
    {
        // Zero or negative prices are shown as absent, while _quickQuote still holds the raw
        // values that the block reason checks.
        QuickTradeBidText = FormatHelpers.ExactPrice(_quickQuote?.Bid is { } bid && bid > 0d ? bid : null);
        QuickTradeAskText = FormatHelpers.ExactPrice(_quickQuote?.Ask is { } ask && ask > 0d ? ask : null);

        RefreshQuickTrade();
    }

    private void DisposeQuickTrade()
    {
        // Detaches from both event sources before stopping the stream and the details lookup.
        PropertyChanged -= OnQuickTradeStateChanged;
        _accountStore.PropertyChanged -= OnQuickTradeStateChanged;
        StopQuickQuotes();
        StopQuickDetails();
    }
}
