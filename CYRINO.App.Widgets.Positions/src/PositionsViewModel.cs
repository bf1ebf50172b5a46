/*
 * Keeps a list of open positions for the current broker session and supports order actions on
 * them. Live positions stream into a keyed dictionary that holds every account's rows. The bound
 * collection shows only the rows of the selected account. Each new row gets its own PnL stream,
 * and the totals line is recomputed after every change. When there is no connection, or the stream
 * fails with no live rows, a cached snapshot is shown and marked stale, and order commands are
 * blocked. Commands edit stop-loss/take-profit, open a closing ticket, or send a quick exit and
 * follow its status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Microsoft.Extensions.Logging;
using DrabeTia.Validation.Contracts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.Widgets;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Orders;

namespace CYRINO.App.Widgets.Positions;

public partial class PositionsViewModel : ConnectedViewModelBase, ILinkable, ITickerDragSource
{
    private readonly IPositionManager _positionManager;
    private readonly IOrderManager _orderManager;
    private readonly IMessageLogManager _messageLogManager;
    private readonly AccountStore _accountStore;
    private readonly OrderTicketNavigator _orderTicketNavigator;
    private readonly DisplayTimeStore _displayTime;
    private readonly ZonedText _staleText;
    /// <summary>
    /// Holds rows for all accounts, keyed by PositionHelpers.GetKey; Positions is only the visible
    /// subset, so switching accounts can re-filter without a new subscription.
    /// </summary>
    private readonly Dictionary<string, PositionRowViewModel> _all = new();

    /// <summary>
    /// Starts as an already-cancelled token, so any request sent before the first connection is
    /// cancelled at once; OnConnected replaces it with the live session token used by every
    /// command.
    /// </summary>
    private CancellationToken _session = new(true);

    public PositionsViewModel(
        IPositionManager positionManager,
        IOrderManager orderManager,
        IMessageLogManager messageLogManager,
        IConnectionManager connectionManager,
        AccountStore accountStore,
        LinkGroupStore linkGroupStore,
        OrderTicketNavigator orderTicketNavigator,
        DisplayTimeStore displayTime,
        ILogger<PositionsViewModel> logger)
        : base(connectionManager, logger)
    {
        _positionManager = positionManager;
        _displayTime = displayTime;
        // Stale text is routed through this helper into StaleText, and the helper is rebuilt
        // whenever the display time zone changes.
        _staleText = new ZonedText(x => StaleText = x);
        displayTime.ZoneChanged += _staleText.Rebuild;
        _orderManager = orderManager;
        _messageLogManager = messageLogManager;
        _accountStore = accountStore;
        _orderTicketNavigator = orderTicketNavigator;
        Link = new ContractLink(linkGroupStore, () => SelectedPosition?.Contract);
        _accountStore.PropertyChanged += OnAccountChanged;

        // Posted rather than run inline so the check happens after construction; if no connection
        // exists by then, the cached snapshot is shown.
        Dispatcher.UIThread.Post(() =>
        {
            if (!IsConnected) ShowSnapshot(null);
        });
    }

    public ContractLink Link { get; }

    public ObservableCollection<PositionRowViewModel> Positions { get; } = new();

    [ObservableProperty]
    private PositionRowViewModel? selectedPosition;

    partial void OnSelectedPositionChanged(PositionRowViewModel? value)
    {
        // Stale snapshot rows are not published to linked widgets.
        if (value is not null && !IsStale) Link.Publish(value.Contract);
    }

    [ObservableProperty]
    private string totalsText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsStale))]
    [NotifyPropertyChangedFor(nameof(ShowConnectHint))]
    [NotifyPropertyChangedFor(nameof(CanClose))]
    private string? staleText;

    /// <summary>
    /// A non-null StaleText means Positions holds cached snapshot rows rather than live ones.
    /// </summary>
    public bool IsStale => StaleText != null;

    public bool SupportsProtection
        => Supports(BrokerCapabilities.StopLossTakeProfit);

    public bool ShowsPositionIds
        => Supports(BrokerCapabilities.PositionId);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditingProtection))]
    private PositionRowViewModel? protectionRow;

    public bool IsEditingProtection => ProtectionRow is not null;

    [ObservableProperty]
    private string? protectionTitle;

    [ObservableProperty]
    private string protectionStopLossText = string.Empty;

    [ObservableProperty]
    private string protectionTakeProfitText = string.Empty;

    [ObservableProperty]
    private bool isSavingProtection;

    public bool ShowConnectHint => !IsConnected && !IsStale;

    /// <summary>
    /// Gates every order command: requires a live connection and live rows, never snapshot rows.
    /// </summary>
    public bool CanClose => IsConnected && !IsStale;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // IsConnected belongs to the base class, so its dependent properties are raised here by
        // hand.
        if (e.PropertyName == nameof(IsConnected))
        {
            OnPropertyChanged(nameof(ShowConnectHint));
            OnPropertyChanged(nameof(CanClose));
        }
    }

    protected override void OnCapabilitiesChanged()
    {
        OnPropertyChanged(nameof(SupportsProtection));
        OnPropertyChanged(nameof(ShowsPositionIds));
        // An open protection editor is closed when the broker no longer supports
        // stop-loss/take-profit.
        if (!SupportsProtection) CancelProtection();
    }

    [RelayCommand]
    private void EditProtection(PositionRowViewModel row)
    {
        if (!CanClose || !SupportsProtection) return;

        var p = row.Position;
        ProtectionRow = row;
        // Title is the symbol plus PositionText when present, then the absolute quantity, so a
        // short of -2 and a long of 2 show the same size.
        ProtectionTitle = $"{(string.IsNullOrEmpty(row.PositionText) ? row.Symbol : $"{row.Symbol} {row.PositionText}")}, {FormatHelpers.Quantity(Math.Abs(p.Quantity))}";
        // An absent level becomes an empty field, which TryReadPrice reads back as null.
        ProtectionStopLossText = p.StopLoss is double stopLoss ? OrderHelpers.FormatPrice(stopLoss) : "";
        ProtectionTakeProfitText = p.TakeProfit is double takeProfit ? OrderHelpers.FormatPrice(takeProfit) : "";
        ErrorMessage = null;
    }

    [RelayCommand]
    private void CancelProtection()
    {
        ProtectionRow = null;
        ProtectionTitle = null;
        ProtectionStopLossText = string.Empty;
        ProtectionTakeProfitText = string.Empty;
    }

    [RelayCommand]
    private async Task SaveProtectionAsync()
    {
        var row = ProtectionRow;
        // IsSavingProtection blocks a second submit while the first request is still awaiting.
        if (row is null || IsSavingProtection || !CanClose) return;

        var p = row.Position;
        // Blank fields are valid and mean no level; only text that fails to parse is rejected.
        if (!TryReadPrice(ProtectionStopLossText, out var stopLoss) || !TryReadPrice(ProtectionTakeProfitText, out var takeProfit))
        {
            ErrorMessage = OrderValidationCodes.InvalidNumericValue.GetValidationMessage();
            return;
        }

        if (!PositionProtectionHelpers.IsChanged(p.StopLoss, p.TakeProfit, stopLoss, takeProfit))
        {
            ErrorMessage = OrderValidationCodes.ProtectionUnchanged.GetValidationMessage();
            return;
        }

        IsSavingProtection = true;
        // Built before the await so the log line describes the values as submitted.
        var description = PositionProtectionHelpers.Describe(p, stopLoss, takeProfit);
        try
        {
            await _orderManager.ModifyPositionProtectionAsync(new ModifyPositionProtectionRequest
            {
                Position = p,
                StopLoss = stopLoss,
                TakeProfit = takeProfit
            }, _session);
            ErrorMessage = null;
            Log(MessageSeverity.Information, $"Sent: {description}");
            // The editor closes only on success; on failure it stays open with the error shown.
            CancelProtection();
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation means the session ended, so it is logged but no error is shown.
            Logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Warning);
            ErrorMessage = ex.ToUserMessage();
            Log(MessageSeverity.Error, $"Not sent ({description}): {ErrorMessage}");
        }
        finally
        {
            IsSavingProtection = false;
        }
    }

    /// <summary>
    /// Three outcomes: blank text gives true with null, parseable text gives true with its value,
    /// and anything else gives false. For example, "  " gives true/null and "abc" gives false.
    /// </summary>
    private static bool TryReadPrice(string? text, out decimal? price)
    {
        price = null;
        if (string.IsNullOrWhiteSpace(text)) return true;
        price = OrderHelpers.ParseNumber(text);
        return price.HasValue;
    }

    public ContractDto? GetDragContract(object? item)
    {
        // Rows with unresolved contracts, and all rows while stale, cannot be dragged.
        if (item is not PositionRowViewModel row || !ContractHelpers.IsResolved(row.Contract) || IsStale) return null;
        return row.Contract;
    }

    [RelayCommand] public void Refresh() => RestartSession();

    [RelayCommand]
    private void ClosePosition(PositionRowViewModel row)
    {
        if (!CanClose) return;
        // When GetClosingDraft returns null, no ticket opens.
        if (OrderHelpers.GetClosingDraft(row.Position) is { } draft) _orderTicketNavigator.Open(draft);
    }

    /// <summary>
    /// Concurrent executions let several rows exit at once; row.IsExiting stops a second exit on
    /// the same row.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task QuickExitAsync(PositionRowViewModel row)
    {
        if (!CanClose || row.IsExiting) return;
        row.IsExiting = true;

        var position = row.Position;
        // A zero quantity has no close to describe, so the symbol alone is used.
        var description = position.Quantity != 0m ? OrderHelpers.DescribeClose(position, null) : row.Symbol;
        try
        {
            var placed = await _orderManager.ExitPositionAsync(position, _session);
            ErrorMessage = null;
            Log(MessageSeverity.Information, $"Order {placed.OrderId} sent (quick exit): {description}");
            // Not awaited: on success IsExiting stays true until FollowExitAsync sees a final
            // status or a failure.
            _ = FollowExitAsync(row, placed, _session);
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex);
            row.IsExiting = false;
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Warning);
            row.IsExiting = false;
            ErrorMessage = ex.ToUserMessage();
            Log(MessageSeverity.Error, $"Quick exit not sent ({description}): {ErrorMessage}");
        }
    }

    public override void Dispose()
    {
        _displayTime.ZoneChanged -= _staleText.Rebuild;
        _accountStore.PropertyChanged -= OnAccountChanged;
        Link.Dispose();
        base.Dispose();
    }

    protected override void OnConnected(CancellationToken session)
    {
        _session = session;
        // Drops rows and cancels PnL streams left from the previous session before the new stream
        // starts.
        Clear();
        _ = StreamPositionsAsync(session);
    }

    protected override void OnDisconnected()
    {
        CancelProtection();
        Clear();
        ShowSnapshot(null);
    }

    private void OnAccountChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(AccountStore.SelectedAccount)) return;
        // While stale or disconnected, the snapshot is reloaded for the new account; otherwise the
        // live rows are re-filtered.
        if (IsStale || !IsConnected)
        {
            ShowSnapshot(null);
            return;
        }
        RebuildVisible();
    }

    /// <summary>Shows the cached positions of the snapshot account, marked as stale.</summary>
    private void ShowSnapshot(string? error)
    {
        Positions.Clear();
        _staleText.Clear();
        UpdateTotals();

        // Uses SnapshotAccount, not SelectedAccount; with no account or no cache the list stays
        // empty and the stale text stays cleared.
        if (_accountStore.SnapshotAccount is not { } account) return;
        if (_positionManager.GetPositionsSnapshot(account) is not { } cached) return;
        foreach (var position in cached.Value.OrderBy(x => x.Symbol)) Positions.Add(new PositionRowViewModel(position));

        // Passed as a lambda so the helper can re-evaluate it on a zone change; the error, if any,
        // is part of the text.
        _staleText.Set(() => CacheHelpers.FormatStale(_displayTime.ToDisplay(cached.FetchedAt), _displayTime.Now, account, error));
        // Replaces the totals from UpdateTotals with a plain count for snapshot rows.
        TotalsText = Positions.Count == 0 ? string.Empty : $"{Positions.Count} positions";
    }

    private async Task StreamPositionsAsync(CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var position in _positionManager.SubscribePositionsAsync(cancellationToken))
            {
                // The first live update removes the snapshot rows, which were never added to _all.
                if (IsStale)
                {
                    Positions.Clear();
                    _staleText.Clear();
                }

                var key = PositionHelpers.GetKey(position);
                // A zero quantity marks a closed position: its row, PnL stream and any open editor
                // for it are removed. A zero for an unknown key is ignored.
                if (position.Quantity == 0m)
                {
                    if (_all.Remove(key, out var ended))
                    {
                        ended.PnlSubscription?.Cancel();
                        Positions.Remove(ended);
                        if (ProtectionRow == ended) CancelProtection();
                    }
                }
                else if (_all.TryGetValue(key, out var existing))
                {
                    // Updated in place, so the row keeps its existing PnL subscription.
                    existing.Update(position);
                }
                else
                {
                    var row = new PositionRowViewModel(position);
                    _all[key] = row;
                    // Stored in _all even when hidden, so a later account switch can show it.
                    if (IsVisible(row)) Positions.Add(row);
                    // The linked source ends the PnL stream either when the session ends or when
                    // the row is removed.
                    row.PnlSubscription = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                    _ = StreamPnlAsync(row, row.PnlSubscription.Token);
                }
                UpdateTotals();
            }
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Warning);
            ErrorMessage = ex.ToUserMessage();
            // The stream falls back to the snapshot only if no live rows exist; otherwise live
            // rows stay with the error shown.
            if (_all.Count == 0) ShowSnapshot(ErrorMessage);
        }
    }

    private async Task StreamPnlAsync(PositionRowViewModel row, CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var pnl in _positionManager.SubscribePnlAsync(row.Position, cancellationToken))
            {
                row.ApplyPnl(pnl);
                UpdateTotals();
            }
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Warning);
            // A failure ends only this row's PnL stream; other rows keep updating.
            ErrorMessage = $"{row.Symbol}: {ex.ToUserMessage()}";
        }
    }

    private async Task FollowExitAsync(PositionRowViewModel row, PlacedOrderDto placed, CancellationToken session)
    {
        try
        {
            // ConfigureAwait(false) lets the loop body run off the UI thread, which is why the row
            // and ErrorMessage are changed through Dispatcher posts.
            await foreach (var status in placed.Statuses.WithCancellation(session).ConfigureAwait(false))
            {
                if (!status.IsDone) continue;
                var text = $"Order {placed.OrderId} {status.Status}: {FormatHelpers.Quantity(status.Filled)} filled @ {FormatHelpers.Price(status.AverageFillPrice)}";
                Log(MessageSeverity.Information, text);
                // Any final status re-enables the row's quick exit and shows the result.
                Dispatcher.UIThread.Post(() => { row.IsExiting = false; ErrorMessage = $"{row.Symbol}: {text}"; });
            }
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            Logger.LogCaught(ex, LogLevel.Warning);
            // Any failure of the status stream is reported as a rejection.
            var text = $"Order {placed.OrderId} rejected: {ex.ToUserMessage()}";
            Log(MessageSeverity.Error, text);
            Dispatcher.UIThread.Post(() => { row.IsExiting = false; ErrorMessage = $"{row.Symbol}: {text}"; });
        }
    }

    private void Log(MessageSeverity severity, string text)
    {
        _messageLogManager.Add(severity, "Orders", text);
    }

    private bool IsVisible(PositionRowViewModel row)
    {
        // With no selected account, every row is visible.
        return _accountStore.SelectedAccount == null || row.Account == _accountStore.SelectedAccount;
    }

    private void RebuildVisible()
    {
        Positions.Clear();
        // Sorted by symbol here; rows added later by the stream are appended, so this order holds
        // only until the next rebuild.
        foreach (var row in _all.Values.Where(IsVisible).OrderBy(x => x.Symbol)) Positions.Add(row);
        UpdateTotals();
    }

    private void UpdateTotals()
    {
        // Missing values count as zero, so values 100, null and -40 total 60.
        var unrealized = Positions.Sum(x => x.UnrealizedValue ?? 0);
        var daily = Positions.Sum(x => x.DailyValue ?? 0);
        TotalsText = Positions.Count == 0
            ? string.Empty
            : $"{Positions.Count} positions · unrealized {FormatHelpers.SignedMoney(unrealized)} · daily {FormatHelpers.SignedMoney(daily)}";
    }

    private void Clear()
    {
        _staleText.Clear();
        // PnL streams are cancelled before the rows are dropped, so none keep writing to discarded
        // rows.
        foreach (var row in _all.Values) row.PnlSubscription?.Cancel();
        _all.Clear();
        Positions.Clear();
        UpdateTotals();
    }
}
