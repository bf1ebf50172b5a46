/*
 * Drives an order ticket where the user picks a contract, side, order type, size and prices,
 * reviews the built request, and sends it through the order manager, then follows its statuses.
 * One form serves three modes: a new order, closing a position by id (a draft carrying a position,
 * on a broker with position ids), and changing a working order after BeginModify. Prepare picks
 * the mode and stores the reviewed request that SendAsync dispatches, while each change to a form
 * field runs OnTicketChanged, which drops the review and recomputes the estimate. Quotes stream on
 * a background task into a LatestValue buffer that a dispatcher timer flushes onto the UI, and
 * contract details load asynchronously and decide whether sizes are shown in lots. Base-class
 * connection callbacks supply the session token, capabilities and stream start and stop.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Validation.Contracts;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Orders;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.OrderTicket;

public partial class OrderTicketViewModel : ConnectedViewModelBase, ILinkable
{
    /// <summary>
    /// All order types in display order. UpdateOrderTypes filters this list by broker capability
    /// into OrderTypes, and BeginModify falls back to it when a working order's type is not
    /// currently offered.
    /// </summary>
    private static readonly IReadOnlyList<Choice<OrderType>> OrderTypeChoices =
    [
        new(OrderType.Market, "Market"),
        new(OrderType.Limit, "Limit"),
        new(OrderType.Stop, "Stop"),
        new(OrderType.StopLimit, "Stop limit")
    ];

    private readonly IOrderManager _orderManager;
    private readonly IContractManager _contractManager;
    private readonly IMarketDataManager _marketDataManager;
    private readonly IConnectionManager _connectionManager;
    private readonly IMessageLogManager _messageLogManager;
    private readonly ISettingsManager _settingsManager;
    private readonly AccountStore _accountStore;
    /// <summary>
    /// Optional; when null, every guard check yields null and FormatGuard turns that into no guard
    /// text.
    /// </summary>
    private readonly IPropRuleManager? _propRuleManager;
    /// <summary>
    /// Moves the latest buffered quote onto the UI at a fixed interval, so a fast feed updates the
    /// display at most once per tick.
    /// </summary>
    private readonly DispatcherTimer _flushTimer;
    /// <summary>
    /// Replaced with a fresh buffer by every StartQuotes; FlushQuote always reads whichever buffer
    /// is current.
    /// </summary>
    private LatestValue<QuoteDto> _pendingQuote = new();

    /// <summary>
    /// Linked to the base class's stream token, so stopping streams also ends the quote
    /// subscription; StopQuotes cancels and disposes it.
    /// </summary>
    private CancellationTokenSource? _quotes;
    private ContractDto? _contract;
    private QuoteDto? _quote;
    /// <summary>
    /// The reviewed request for each mode; StopReview clears all three, and SendAsync checks close
    /// first, then modify, then a new order.
    /// </summary>
    private PlaceOrderRequest? _reviewed;
    private ClosePositionRequest? _reviewedClose;
    private ModifyOrderRequest? _reviewedModify;
    /// <summary>
    /// The working order being changed; set by BeginModify and cleared after a successful modify.
    /// </summary>
    private OpenOrderDto? _modifying;
    /// <summary>
    /// Set by Prefill and BeginModify so contracts arriving from the link group no longer replace
    /// this ticket's contract.
    /// </summary>
    private bool _pinned;
    private ContractDetailsDto? _details;
    private bool _detailsLoading;
    private CancellationTokenSource? _detailsLoad;
    /// <summary>
    /// A draft size in raw units held back while contract details load, because the lot size is
    /// needed to display it; ApplyPendingDraft writes it out later.
    /// </summary>
    private decimal? _pendingDraftUnits;
    private PositionDto? _closePosition;
    private OrderTicketSettingsDto _ticketSettings;
    /// <summary>
    /// The default of entering a cash amount waits here until CanUseAmount becomes true, for
    /// example once capabilities arrive.
    /// </summary>
    private bool _amountDefaultPending;
    /// <summary>
    /// Starts already cancelled and is replaced by the live session token in OnConnected.
    /// </summary>
    private CancellationToken _session = new(true);

    public OrderTicketViewModel(IOrderManager orderManager, IContractManager contractManager,
        IMarketDataManager marketDataManager, IConnectionManager connectionManager,
        IMessageLogManager messageLogManager, ISettingsManager settingsManager, AccountStore accountStore,
        LinkGroupStore linkGroupStore, ILogger<OrderTicketViewModel> logger,
        IPropRuleManager? propRuleManager = null) : base(connectionManager, logger)
    {
        _propRuleManager = propRuleManager;
        _orderManager = orderManager;
        _contractManager = contractManager;
        _marketDataManager = marketDataManager;
        _connectionManager = connectionManager;
        _messageLogManager = messageLogManager;
        _settingsManager = settingsManager;
        _accountStore = accountStore;
        // Settings must be read before ShowTicketSettings and ApplyDefaults, which both use
        // _ticketSettings.
        _ticketSettings = settingsManager.GetOrderTicketSettings();
        settingsManager.OrderTicketSettingsChanged += OnTicketSettingsChanged;
        ShowTicketSettings();

        // The link reads the current contract through the callback, so it always sees what
        // ApplyContract last stored.
        Link = new ContractLink(linkGroupStore, () => _contract);
        Link.ContractReceived += SetContract;

        SelectedAccount = accountStore.SelectedAccount;
        // Fills OrderTypes before ApplyDefaults, because GetDefaultOrderType falls back to
        // OrderTypes[0].
        UpdateOrderTypes();
        ApplyDefaults();
        // Nothing is pinned yet, so the group's current contract is applied and quotes and details
        // start for it.
        SetContract(linkGroupStore.Get(Link.Group));

        _flushTimer = new DispatcherTimer(MarketDataConstants.UiFlushInterval, DispatcherPriority.Background,
            (_, _) =>
            {
                // The timer runs on the dispatcher, so FlushQuote updates bound properties on the
                // UI thread.
                using (UiTelemetry.Measure("ui.orderTicket.flush")) FlushQuote();
            });
        _flushTimer.Start();
    }

    public ContractLink Link { get; }

    // The accounts the user has - read from the store
    public ObservableCollection<string> Accounts => _accountStore.Accounts;
    /// <summary>
    /// Filled and kept in step by UpdateOrderTypes.
    /// </summary>
    public ObservableCollection<Choice<OrderType>> OrderTypes { get; } = new();
    /// <summary>
    /// Rebuilt by UpdateTimeInForces whenever the contract, order type or capabilities change.
    /// </summary>
    public ObservableCollection<Choice<TimeInForce>> TimeInForces { get; } = new();
    /// <summary>
    /// Orders sent from this ticket, newest first, since each send inserts at index 0.
    /// </summary>
    public ObservableCollection<TicketOrderViewModel> Orders { get; } = new();
    public bool HasOrders => Orders.Count > 0;

    /// <summary>
    /// Refreshed from settings by ShowTicketSettings.
    /// </summary>
    public ObservableCollection<LimitPriceStepDto> LimitPriceSteps { get; } = new();
    public OrderTicketSettingsViewModel Settings { get; } = new();

    [ObservableProperty] private string _title = "Order ticket";
    [ObservableProperty][NotifyPropertyChangedFor(nameof(HasContract))] private string? _contractText;
    [ObservableProperty] private string? _symbolText;
    [ObservableProperty] private string? _contractInfoText;
    public bool HasContract => _contract is not null;

    [ObservableProperty] private string? _selectedAccount;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsSell), nameof(ReviewButtonText), nameof(SendButtonText))] private bool _isBuy = true;
    /// <summary>
    /// A mirror of IsBuy for binding; setting it sets IsBuy to the opposite, which raises the
    /// notifications for both.
    /// </summary>
    public bool IsSell { get => !IsBuy; set => IsBuy = !value; }

    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsLimit))][NotifyPropertyChangedFor(nameof(IsStop))]
    [NotifyPropertyChangedFor(nameof(CanUseAmount))][NotifyPropertyChangedFor(nameof(CanEditLimitPrice))]
    private Choice<OrderType>? _selectedOrderType = OrderTypeChoices[0];
    /// <summary>
    /// Assumes an order type is always selected; the field starts at Market and UpdateOrderTypes
    /// always selects an allowed one.
    /// </summary>
    public bool IsLimit => OrderHelpers.HasLimitPrice(SelectedOrderType!.Value);
    public bool IsStop => OrderHelpers.IsStopType(SelectedOrderType!.Value);

    /// <summary>
    /// While changing a working order, the limit price is editable only if that order allows it.
    /// </summary>
    public bool CanEditLimitPrice => IsLimit && (_modifying == null || OrderHelpers.CanChangeLimitPrice(_modifying));
    public bool IsModifying => _modifying != null;

    public event Action? ModifySent;

    /// <summary>
    /// Cash amounts apply only to market orders on brokers with cash quantity, and never when
    /// closing a position or changing an order.
    /// </summary>
    public bool CanUseAmount => SelectedOrderType?.Value == OrderType.Market
        && Supports(BrokerCapabilities.CashQuantity) && !IsClosingByPosition && !IsModifying;
    public bool SupportsProtection => Supports(BrokerCapabilities.StopLossTakeProfit) && !IsClosingByPosition && !IsModifying;
    /// <summary>
    /// Needs both a position and broker support; without PositionId a draft with a position is
    /// prepared and sent as an ordinary order.
    /// </summary>
    public bool IsClosingByPosition => _closePosition is not null && Supports(BrokerCapabilities.PositionId);
    public bool CanEditOrder => !IsClosingByPosition && !IsModifying;

    [ObservableProperty][NotifyPropertyChangedFor(nameof(SizeLabel))] private bool _isAmount;
    /// <summary>
    /// Depends on the loaded details, so it can flip when details load or are cleared; LoadDetails
    /// and LoadDetailsAsync raise the change.
    /// </summary>
    public bool IsLots => QuantityHelpers.UsesLots(_details);
    public string SizeLabel => !IsAmount ? IsLots ? "Lots" : "Quantity" : "Amount ($)";

    [ObservableProperty] private string? _sizeText = string.Empty;
    [ObservableProperty] private string? _limitPriceText = string.Empty;
    [ObservableProperty] private string? _stopPriceText = string.Empty;
    [ObservableProperty] private string? _stopLossText = string.Empty;
    [ObservableProperty] private string? _takeProfitText = string.Empty;
    [ObservableProperty] private bool _trailingStopLoss;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsGoodTillDate))] private Choice<TimeInForce>? _selectedTimeInForce;
    public bool IsGoodTillDate => SelectedTimeInForce?.Value == TimeInForce.Gtd && !IsModifying;
    [ObservableProperty] private string? _expiresText = string.Empty;

    [ObservableProperty] private string? _quoteText = string.Empty;
    [ObservableProperty] private string? _bidText = "—";
    [ObservableProperty] private string? _askText = "—";
    [ObservableProperty] private string? _lastText = "—";
    [ObservableProperty] private string? _quoteError;
    [ObservableProperty] private string? _draftText;
    [ObservableProperty] private string? _estimateText;
    [ObservableProperty] private bool _isReviewing;
    [ObservableProperty] private string? _reviewText;
    [ObservableProperty] private string? _endpointText;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(HasGuardText))] private string? _guardText;
    public bool HasGuardText => !string.IsNullOrEmpty(GuardText);
    [ObservableProperty][NotifyPropertyChangedFor(nameof(SendButtonText))][NotifyPropertyChangedFor(nameof(ReviewButtonText))] private bool _isSending;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(ReviewButtonText))] private bool _instantConfirm;
    [ObservableProperty] private bool _isSettingsOpen;
    [ObservableProperty] private string? _settingsError;

    // What each button will do, so the side of the order is never in doubt
    public string ReviewButtonText => IsModifying ? "Review change"
        : InstantConfirm ? SendButtonText
        : IsClosingByPosition ? "Review close"
        : IsBuy ? "Review buy order" : "Review sell order";

    /// <summary>
    /// Checks sending first, then modify, then close, then side, so the label always matches what
    /// SendAsync will do.
    /// </summary>
    public string SendButtonText => IsSending ? "Sending…"
        : IsModifying ? "Modify order"
        : IsClosingByPosition ? "Send close"
        : IsBuy ? "Send buy order" : "Send sell order";

    /// <summary>
    /// Validates through Prepare, then either opens the review or, with instant confirm outside
    /// modify mode, sends at once; any guard warning is written to the message log there instead of
    /// being shown.
    /// </summary>
    [RelayCommand]
    private async Task ReviewAsync()
    {
        if (IsSending)
            return;

        if (!Prepare())
            return;

        // Instant confirm sends immediately, except for a change to a working order
        if (!InstantConfirm || IsModifying)
        {
            IsReviewing = true;
            return;
        }

        if (GuardText is { } warning)
            Log(MessageSeverity.Warning, warning);

        await SendAsync();
    }

    /// <summary>
    /// Refuses while details load, because size conversion depends on the lot size. Close mode is
    /// checked before modify mode, and a new order is validated by the order manager, whose
    /// exception becomes the shown error.
    /// </summary>
    private bool Prepare()
    {
        if (_detailsLoading)
        {
            ErrorMessage = OrderValidationCodes.ContractDetailsLoading.GetValidationMessage();
            return false;
        }

        if (IsClosingByPosition)
            return PrepareClose();

        if (_modifying is { } existing)
            return PrepareModify(existing);

        PlaceOrderRequest request = BuildRequest();

        try
        {
            _orderManager.ValidateOrder(request);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
            return false;
        }

        ErrorMessage = null;
        _reviewed = request;
        // Runs the prop-rule check on the validated request; with no rule manager the guard text
        // is null.
        GuardText = FormatGuard(_propRuleManager?.CheckOrder(request));
        ReviewText = OrderHelpers.Describe(request);
        EndpointText = "Sends to " + _connectionManager.Status.Endpoint;
        return true;
    }

    /// <summary>
    /// Checks the typed size against the position, converted to order units. For example, a
    /// position of -5 with size 5 is a full close and sends no quantity; size 2 sends 2; size 6, 0
    /// or unparseable text is rejected.
    /// </summary>
    private bool PrepareClose()
    {
        PositionDto position = _closePosition!;
        decimal? quantity = QuantityHelpers.ToOrderUnits(OrderHelpers.ParseNumber(SizeText), _details);

        if (quantity is not > 0 || quantity > Math.Abs(position.Quantity))
        {
            ErrorMessage = OrderValidationCodes.PositionCloseQuantityInvalid.GetValidationMessage();
            return false;
        }

        ErrorMessage = null;
        _reviewedClose = new ClosePositionRequest
        {
            Position = position,
            Quantity = quantity == Math.Abs(position.Quantity) ? null : quantity
        };

        GuardText = FormatGuard(_propRuleManager?.CheckClose(_reviewedClose));
        ReviewText = OrderHelpers.DescribeClose(position, quantity);
        EndpointText = "Sends to " + _connectionManager.Status.Endpoint;
        return true;
    }

    /// <summary>
    /// An empty size becomes 0 and is left to ValidateModifyOrder. Limit and stop prices are sent
    /// only where the order allows them to change, and the volume limits come from the loaded
    /// details.
    /// </summary>
    private bool PrepareModify(OpenOrderDto order)
    {
        ModifyOrderRequest request = new()
        {
            Order = order,
            Quantity = QuantityHelpers.ToOrderUnits(OrderHelpers.ParseNumber(SizeText) ?? 0, _details),
            LimitPrice = CanEditLimitPrice ? OrderHelpers.ParseNumber(LimitPriceText) ?? 0 : null,
            StopPrice = OrderHelpers.CanChangeStopPrice(order) ? OrderHelpers.ParseNumber(StopPriceText) ?? 0 : null,
            MinVolume = _details?.MinVolume,
            VolumeStep = _details?.VolumeStep,
            MaxVolume = _details?.MaxVolume
        };

        try
        {
            _orderManager.ValidateModifyOrder(request);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
            return false;
        }

        ErrorMessage = null;
        _reviewedModify = request;
        GuardText = FormatGuard(_propRuleManager?.CheckModifyOrder(request));
        ReviewText = OrderHelpers.DescribeChange(order, OrderHelpers.GetOrderChange(request));
        EndpointText = "Sends to " + _connectionManager.Status.Endpoint;
        return true;
    }

    [RelayCommand]
    private void Back() => StopReview();

    /// <summary>
    /// Returns null unless the verdict is guarded. Otherwise it joins the warnings with newlines,
    /// adding a projected equity and floor line when both are present, or a single all-clear line
    /// when there are no warnings and no equity figures.
    /// </summary>
    private static string? FormatGuard(PropGuardVerdictDto? verdict)
    {
        if (verdict is not { IsGuarded: true })
            return null;

        List<string> lines = new(verdict.Warnings);

        if (verdict.ProjectedEquity is { } equity && verdict.Floor is { } floor)
            lines.Add($"Prop rules: equity at every stop-loss {PropRuleHelpers.FormatMoney(equity)}, floor {PropRuleHelpers.FormatMoney(floor)}.");
        else if (lines.Count == 0)
            lines.Add("Prop rules: checked, nothing to warn of.");

        return string.Join("\n", lines);
    }

    /// <summary>
    /// Detaches the ticket from its link group and pins the draft's contract. ApplyContract runs
    /// first so _detailsLoading reflects the new contract before SetSizeUnits decides whether to
    /// defer the size. A close draft always uses a market order; otherwise the draft's type is used
    /// if offered, or else the default type.
    /// </summary>
    public void Prefill(OrderDraftDto draft)
    {
        Link.Group = LinkGroup.None;
        _pinned = true;
        ApplyContract(draft.Contract);
        _closePosition = draft.ClosePosition;
        OnCloseModeChanged();

        SelectedAccount = draft.Account;
        IsBuy = draft.Action == OrderAction.Buy;
        SelectedOrderType = draft.ClosePosition is null
            ? OrderTypes.FirstOrDefault(x => x.Value == draft.OrderType) ?? GetDefaultOrderType()
            : OrderTypes.First(x => x.Value == OrderType.Market);
        IsAmount = false;
        // Cleared so a later capability change does not switch the draft to a cash amount.
        _amountDefaultPending = false;

        // A zero or negative draft quantity falls back to the default size and drops any deferred
        // size.
        if (draft.Quantity > 0)
            SetSizeUnits(draft.Quantity);
        else
        {
            _pendingDraftUnits = null;
            SizeText = GetDefaultSizeText();
        }

        LimitPriceText = draft.LimitPrice is { } limit ? OrderHelpers.FormatInput(limit) : string.Empty;
        StopPriceText = draft.StopPrice is { } stop ? OrderHelpers.FormatInput(stop) : string.Empty;
        DraftText = draft.Note;
    }

    /// <summary>
    /// Pins the order's contract and enters modify mode, leaving close mode. An order type not
    /// currently offered is taken from the full list, so the form can still show it. Protection
    /// fields are cleared because they do not apply when changing an order.
    /// </summary>
    public void BeginModify(OpenOrderDto order)
    {
        Link.Group = LinkGroup.None;
        _pinned = true;
        _closePosition = null;
        ApplyContract(order.Contract);
        _modifying = order;
        OnCloseModeChanged();
        SelectedAccount = order.Account;
        IsBuy = order.IsBuy;

        if (order.Type is { } type)
            SelectedOrderType = OrderTypes.FirstOrDefault(x => x.Value == type)
                ?? OrderTypeChoices.First(x => x.Value == type);

        IsAmount = false;
        _amountDefaultPending = false;
        SetSizeUnits(order.Quantity);
        // Only positive prices are prefilled; anything else leaves the field empty.
        LimitPriceText = order.LimitPrice is > 0 and { } limitPrice ? OrderHelpers.FormatInput((decimal)limitPrice) : string.Empty;
        StopPriceText = order.StopPrice is > 0 and { } stopPrice ? OrderHelpers.FormatInput((decimal)stopPrice) : string.Empty;
        StopLossText = string.Empty;
        TakeProfitText = string.Empty;
        TrailingStopLoss = false;

        string filled = order.Filled > 0 ? ", " + FormatHelpers.Quantity(order.Filled) + " filled" : "";
        DraftText = $"Changing order {order.OrderId} ({order.Action} {order.OrderType}, {order.TimeInForce}{filled}): only its size and price can change.";
        Title = $"Modify order {order.OrderId} · {order.Symbol}";
    }

    /// <summary>
    /// While details are loading the size field is emptied and the units are stored, and
    /// ApplyPendingDraft fills the field once the lot size is known.
    /// </summary>
    private void SetSizeUnits(decimal units)
    {
        // The lot size arrives with the contract details, so until then the number cannot be converted
        if (_detailsLoading)
        {
            _pendingDraftUnits = units;
            SizeText = string.Empty;
        }
        else
            SizeText = FormatSize(units);
    }

    /// <summary>
    /// Dispatches whichever review is stored. A new order is added to Orders, the review is
    /// cleared, the size returns to the default, and status tracking starts without being awaited.
    /// </summary>
    [RelayCommand]
    private async Task SendAsync()
    {
        if (_reviewedClose is { } close)
        {
            await SendCloseAsync(close);
            return;
        }

        if (_reviewedModify is { } modify)
        {
            await SendModifyAsync(modify);
            return;
        }

        // The IsSending check blocks a second send while one is in flight; close and modify sends
        // have their own checks.
        if (_reviewed is not { } request || IsSending)
            return;

        IsSending = true;
        string description = OrderHelpers.Describe(request);

        try
        {
            // Uses the session token, so a send begun before any connection runs with a cancelled
            // token.
            PlacedOrderDto placed = await _orderManager.PlaceOrderAsync(request, _session);
            TicketOrderViewModel order = new(placed.OrderId, description);
            Orders.Insert(0, order);
            OnPropertyChanged(nameof(HasOrders));
            StopReview();
            SizeText = GetDefaultSizeText();
            Log(MessageSeverity.Information, $"Order {placed.OrderId} sent: {description}");
            // Not awaited; the statuses are followed until the stream ends or the session is
            // cancelled.
            _ = FollowAsync(order, placed.Statuses, _session);
        }
        catch (OperationCanceledException ex)
        {
            LogHelpers.LogCancelled(Logger, ex);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
            Log(MessageSeverity.Error, "Order not sent (" + description + "): " + ErrorMessage);
        }
        finally
        {
            IsSending = false;
        }
    }

    /// <summary>
    /// On success the ticket leaves close mode and drops the draft note, so the next send is a
    /// normal order.
    /// </summary>
    private async Task SendCloseAsync(ClosePositionRequest close)
    {
        if (IsSending)
            return;

        IsSending = true;
        string description = OrderHelpers.DescribeClose(close.Position, close.Quantity);

        try
        {
            PlacedOrderDto placed = await _orderManager.ClosePositionAsync(close, _session);
            TicketOrderViewModel order = new(placed.OrderId, description);
            Orders.Insert(0, order);
            OnPropertyChanged(nameof(HasOrders));
            StopReview();
            SizeText = GetDefaultSizeText();
            _closePosition = null;
            DraftText = null;
            OnCloseModeChanged();
            Log(MessageSeverity.Information, $"Order {placed.OrderId} sent: {description}");
            _ = FollowAsync(order, placed.Statuses, _session);
        }
        catch (OperationCanceledException ex)
        {
            LogHelpers.LogCancelled(Logger, ex);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
            Log(MessageSeverity.Error, "Close not sent (" + description + "): " + ErrorMessage);
        }
        finally
        {
            IsSending = false;
        }
    }

    /// <summary>
    /// A change creates no new entry in Orders. On success modify mode ends and ModifySent is
    /// raised.
    /// </summary>
    private async Task SendModifyAsync(ModifyOrderRequest request)
    {
        if (IsSending)
            return;

        IsSending = true;
        OpenOrderDto order = request.Order;
        string description = OrderHelpers.DescribeChange(order, OrderHelpers.GetOrderChange(request));

        try
        {
            await _orderManager.ModifyOrderAsync(request, _session);
            StopReview();
            Log(MessageSeverity.Information, $"Order {order.OrderId} changed: {description}");
            _modifying = null;
            DraftText = null;
            OnCloseModeChanged();
            ModifySent?.Invoke();
        }
        catch (OperationCanceledException ex)
        {
            LogHelpers.LogCancelled(Logger, ex);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
            Log(MessageSeverity.Error, $"Order {order.OrderId} not changed ({description}): {ErrorMessage}");
        }
        finally
        {
            IsSending = false;
        }
    }

    /// <summary>
    /// Only requests the cancel; the resulting status arrives through that order's FollowAsync
    /// stream.
    /// </summary>
    [RelayCommand]
    private async Task CancelOrderAsync(TicketOrderViewModel order)
    {
        try
        {
            await _orderManager.CancelOrderAsync(order.OrderId, _session);
            Log(MessageSeverity.Information, $"Cancel requested for order {order.OrderId}");
        }
        catch (OperationCanceledException ex)
        {
            LogHelpers.LogCancelled(Logger, ex);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
    }

    protected override void OnConnected(CancellationToken session)
    {
        _session = session;
        // Keeps the chosen account if the connected account list still contains it; otherwise
        // takes the store's selection.
        if (SelectedAccount is null || !Accounts.Contains(SelectedAccount))
            SelectedAccount = _accountStore.SelectedAccount;

        // LoadDetails marks details as loading even while disconnected but starts no request, so
        // this reconnect is what actually loads them.
        if (_detailsLoading)
            LoadDetails();
    }

    protected override void OnDisconnected()
    {
        StopQuotes();
        StopReview();
    }

    /// <summary>
    /// Order types are updated before time-in-force, which depends on the selected type. The
    /// pending amount default is applied once capabilities allow it, and details reload because
    /// support for them may have changed.
    /// </summary>
    protected override void OnCapabilitiesChanged()
    {
        UpdateOrderTypes();
        UpdateTimeInForces();
        OnCloseModeChanged();
        ApplyPendingAmountDefault();
        LoadDetails();
    }

    /// <summary>
    /// Raises every computed property that depends on close mode or modify mode, and turns off cash
    /// amount when it no longer applies.
    /// </summary>
    private void OnCloseModeChanged()
    {
        OnPropertyChanged(nameof(IsClosingByPosition));
        OnPropertyChanged(nameof(IsModifying));
        OnPropertyChanged(nameof(CanEditLimitPrice));
        OnPropertyChanged(nameof(IsGoodTillDate));
        OnPropertyChanged(nameof(CanEditOrder));
        OnPropertyChanged(nameof(CanUseAmount));
        OnPropertyChanged(nameof(SupportsProtection));
        OnPropertyChanged(nameof(ReviewButtonText));
        OnPropertyChanged(nameof(SendButtonText));

        if (!CanUseAmount)
            IsAmount = false;
    }

    [RelayCommand]
    private void ToggleSettings()
    {
        // Opening reloads the saved settings, so unsaved edits from an earlier opening are
        // discarded.
        if (!IsSettingsOpen)
            Settings.Load(_settingsManager.GetOrderTicketSettings());

        SettingsError = null;
        IsSettingsOpen = !IsSettingsOpen;
    }

    /// <summary>
    /// On failure the panel stays open and shows the error.
    /// </summary>
    [RelayCommand]
    private void SaveSettings()
    {
        try
        {
            _settingsManager.SaveOrderTicketSettings(Settings.ToRequest());
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            SettingsError = ErrorMessageHelpers.ToUserMessage(ex);
            return;
        }

        SettingsError = null;
        IsSettingsOpen = false;
    }

    [RelayCommand]
    private void StepLimitPrice(LimitPriceStepDto step)
    {
        // Steps from the typed limit price when it is positive; otherwise it uses the quote's
        // reference price for the current side. With no usable price nothing changes.
        decimal? reference = OrderHelpers.ParseNumber(LimitPriceText) > 0
            ? OrderHelpers.ParseNumber(LimitPriceText)
            : (decimal?)OrderHelpers.GetReferencePrice(IsBuy ? OrderAction.Buy : OrderAction.Sell, _quote?.Bid, _quote?.Ask, _quote?.Last);

        if (reference is not { } price)
            return;

        // The step size comes from the details and the reference price, so it can differ by price
        // level.
        decimal increment = OrderTicketHelpers.GetPriceIncrement(_details, price);
        LimitPriceText = OrderHelpers.FormatInput(OrderTicketHelpers.StepPrice(price, step, increment));
    }

    /// <summary>
    /// Only a positive bid is used; a missing or zero bid leaves the limit price unchanged. The ask
    /// button below works the same way.
    /// </summary>
    [RelayCommand]
    private void SetLimitToBid() => SetLimitPrice(_quote?.Bid is > 0 and { } bid ? (decimal)bid : null);

    [RelayCommand]
    private void SetLimitToAsk() => SetLimitPrice(_quote?.Ask is > 0 and { } ask ? (decimal)ask : null);

    [RelayCommand]
    private void SetLimitToMid() => SetLimitPrice(OrderTicketHelpers.GetMid(_quote?.Bid, _quote?.Ask));

    /// <summary>
    /// Rounds the chosen price to the contract's price increment before writing it as input text.
    /// </summary>
    private void SetLimitPrice(decimal? price)
    {
        if (price is not { } value)
            return;

        decimal increment = OrderTicketHelpers.GetPriceIncrement(_details, value);
        LimitPriceText = OrderHelpers.FormatInput(OrderTicketHelpers.RoundToIncrement(value, increment));
    }

    /// <summary>
    /// Only instant confirm and the limit steps are refreshed here; the side, type and size
    /// defaults are applied just once, in the constructor.
    /// </summary>
    private void OnTicketSettingsChanged(OrderTicketSettingsDto settings)
    {
        _ticketSettings = settings;
        ShowTicketSettings();
    }

    private void ShowTicketSettings()
    {
        InstantConfirm = _ticketSettings.InstantConfirm;

        LimitPriceSteps.Clear();
        foreach (LimitPriceStepDto step in OrderTicketHelpers.GetLimitPriceSteps(_ticketSettings))
            LimitPriceSteps.Add(step);

        // Any open review is dropped, since instant confirm may have changed what the buttons do.
        StopReview();
    }

    /// <summary>
    /// The order type is set before time-in-force is rebuilt; the explicit rebuild covers the case
    /// where the type did not change, so no change hook ran. The amount default waits if cash
    /// amounts are not yet allowed.
    /// </summary>
    private void ApplyDefaults()
    {
        IsBuy = _ticketSettings.DefaultSide == OrderAction.Buy;
        SelectedOrderType = GetDefaultOrderType();
        UpdateTimeInForces();
        SizeText = GetDefaultSizeText();
        _amountDefaultPending = _ticketSettings.DefaultInAmount;
        ApplyPendingAmountDefault();
    }

    /// <summary>
    /// Applies at most once; the flag is cleared when it is applied, or in Prefill and BeginModify.
    /// </summary>
    private void ApplyPendingAmountDefault()
    {
        if (!_amountDefaultPending || !CanUseAmount)
            return;

        _amountDefaultPending = false;
        IsAmount = true;
    }

    private Choice<OrderType> GetDefaultOrderType()
    {
        // Falls back to the first offered type, so OrderTypes must not be empty when this runs.
        return OrderTypes.FirstOrDefault(x => x.Value == _ticketSettings.DefaultOrderType) ?? OrderTypes[0];
    }

    private string GetDefaultSizeText()
    {
        return _ticketSettings.DefaultQuantity is { } quantity ? OrderHelpers.FormatInput(quantity) : string.Empty;
    }

    protected override void OnStreamsStarted(CancellationToken streams) => StartQuotes();

    protected override void OnStreamsStopped() => StopQuotes();

    /// <summary>
    /// Unhooks the settings event, stops the flush timer, and cancels the quote subscription and
    /// any details load before base disposal.
    /// </summary>
    public override void Dispose()
    {
        _settingsManager.OrderTicketSettingsChanged -= OnTicketSettingsChanged;
        _flushTimer.Stop();
        Link.Dispose();
        StopQuotes();
        _detailsLoad?.Cancel();
        _detailsLoad?.Dispose();
        _detailsLoad = null;
        base.Dispose();
    }

    private void SetContract(ContractDto? contract)
    {
        // This ticket has its own contract
        if (!_pinned)
            ApplyContract(contract);
    }

    /// <summary>
    /// The same listing again is ignored, so the quotes, review and details stay as they are; with
    /// no contract yet, the comparison is made against a new ContractDto. Otherwise the quote
    /// display, review and labels reset, then time-in-force, quotes and details restart for the new
    /// contract. A null contract always clears the ticket.
    /// </summary>
    private void ApplyContract(ContractDto? contract)
    {
        // The same listing again
        if (contract is not null && ContractHelpers.IsSameListing(contract, _contract ?? new ContractDto()))
            return;

        _contract = contract;
        _quote = null;
        QuoteText = string.Empty;
        ShowQuote(null);
        QuoteError = null;
        StopReview();
        SymbolText = contract is null ? null : ContractHelpers.GetDisplayName(contract);
        ContractInfoText = contract is null ? null : $"{contract.SecurityType} · {ContractHelpers.GetListingExchange(contract)} · {contract.Currency}";
        ContractText = contract is null ? null : SymbolText + " · " + ContractInfoText;
        Title = contract is null ? "Order ticket" : "Order ticket · " + ContractHelpers.GetDisplayName(contract);
        OnPropertyChanged(nameof(HasContract));
        UpdateTimeInForces();
        StartQuotes();
        LoadDetails();
    }

    /// <summary>
    /// Syncs OrderTypes in place with the allowed list, reusing the shared choice instances. For
    /// example, without stop orders only Market and Limit remain and a selected Stop moves to
    /// Market. Going from [Market, Limit] back to all four, Stop is inserted at index 2 and Stop
    /// limit at index 3.
    /// </summary>
    private void UpdateOrderTypes()
    {
        // Stop orders only where the broker supports them
        List<Choice<OrderType>> allowed = OrderTypeChoices
            .Where(x => !OrderHelpers.IsStopType(x.Value) || Supports(BrokerCapabilities.StopOrders))
            .ToList();

        // The selection moves before any removal, so the selected type is never missing from the
        // list.
        if (!allowed.Contains(SelectedOrderType!))
            SelectedOrderType = allowed[0];

        foreach (Choice<OrderType> type in OrderTypes.Except(allowed).ToList())
            OrderTypes.Remove(type);

        for (int i = 0; i < allowed.Count; i++)
        {
            if (i >= OrderTypes.Count || OrderTypes[i] != allowed[i])
                OrderTypes.Insert(i, allowed[i]);
        }
    }

    /// <summary>
    /// Cancels any earlier load and clears the details first, so a late result for the previous
    /// contract is discarded. With no contract or no details support, a deferred draft size is
    /// written at once in raw units. If clearing the details changed whether lots are used, the
    /// size unit change is raised.
    /// </summary>
    private void LoadDetails()
    {
        _detailsLoad?.Cancel();
        _detailsLoad?.Dispose();
        _detailsLoad = null;
        bool wasLots = IsLots;
        _details = null;
        _detailsLoading = false;

        if (_contract is { } contract && Supports(BrokerCapabilities.ContractDetails))
        {
            _detailsLoading = true;

            if (IsConnected)
            {
                _detailsLoad = new CancellationTokenSource();
                _ = LoadDetailsAsync(contract, _detailsLoad.Token);
            }
        }
        else
            ApplyPendingDraft();

        if (wasLots != IsLots)
            OnSizeUnitChanged();
    }

    /// <summary>
    /// A cancelled load returns and leaves everything to the newer load. A not-connected error also
    /// returns, leaving details marked as loading so OnConnected retries. Any other error carries
    /// on with null details.
    /// </summary>
    private async Task LoadDetailsAsync(ContractDto contract, CancellationToken cancellationToken)
    {
        ContractDetailsDto? details = null;

        try
        {
            details = await _contractManager.GetDetailsAsync(contract, cancellationToken);
        }
        catch (OperationCanceledException ex)
        {
            LogHelpers.LogCancelled(Logger, ex);
            return;
        }
        catch (Exception ex) when (BrokerErrorHelpers.IsNotConnected(ex))
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            return;
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            // Without the details the ticket goes on as for a contract of no lot size
        }

        // Checked again after the await, because LoadDetails may have started a newer load in the
        // meantime.
        if (cancellationToken.IsCancellationRequested)
            return;

        _details = details;
        _detailsLoading = false;
        ApplyPendingDraft();
        OnSizeUnitChanged();
    }

    private void ApplyPendingDraft()
    {
        if (_pendingDraftUnits is not { } units)
            return;

        _pendingDraftUnits = null;
        SizeText = FormatSize(units);
    }

    /// <summary>
    /// A change of units invalidates any review and the estimate, so both are redone.
    /// </summary>
    private void OnSizeUnitChanged()
    {
        OnPropertyChanged(nameof(IsLots));
        OnPropertyChanged(nameof(SizeLabel));
        OnTicketChanged();
    }

    /// <summary>
    /// Divides the units into lots when the contract uses lots. The null-forgiving access assumes
    /// IsLots is true only when details with a lot size are loaded.
    /// </summary>
    private string FormatSize(decimal units) =>
        OrderHelpers.FormatInput(IsLots ? QuantityHelpers.ToLots(units, _details!.LotSize!.Value) : units);

    /// <summary>
    /// Keeps the user's time-in-force if the new list still has it, unless it was just the old
    /// default, in which case the new default wins. For example, with Day as the old default and
    /// Day selected, the new list's default is chosen; with Gtc selected, Gtc stays if still
    /// allowed.
    /// </summary>
    private void UpdateTimeInForces()
    {
        IReadOnlyList<TimeInForce> allowed = OrderHelpers.GetTimeInForces(
            _contract?.SecurityType ?? string.Empty, SelectedOrderType!.Value, Capabilities);

        // Computed from the old list, before it is cleared.
        TimeInForce? defaultTimeInForce = GetDefaultTimeInForce(TimeInForces.Select(x => x.Value).ToList());
        TimeInForce? selected = SelectedTimeInForce?.Value;
        TimeInForce? keep = selected is { } value && TimeInForces.Count > 0 && value == defaultTimeInForce
            ? null
            : selected;

        TimeInForces.Clear();
        foreach (TimeInForce timeInForce in allowed)
            TimeInForces.Add(new Choice<TimeInForce>(timeInForce, OrderHelpers.DescribeTimeInForce(timeInForce, null)));

        TimeInForce? newDefault = GetDefaultTimeInForce(allowed);
        SelectedTimeInForce = TimeInForces.FirstOrDefault(x => x.Value == keep)
                              ?? TimeInForces.FirstOrDefault(x => x.Value == newDefault);
    }

    private TimeInForce? GetDefaultTimeInForce(IReadOnlyList<TimeInForce> allowed)
    {
        // The preferred time-in-force from settings is used only where it is allowed; otherwise
        // the first allowed one is used, or null for an empty list.
        if (_ticketSettings.DefaultTimeInForce is { } preferred && allowed.Contains(preferred))
            return preferred;

        return allowed.Count > 0 ? allowed[0] : null;
    }

    /// <summary>
    /// In amount mode the parsed number goes out as a cash amount with no quantity; otherwise it is
    /// converted from lots to order units. Protection fields are sent only where supported,
    /// time-in-force defaults to Day, and an expiry is parsed in local time only for
    /// good-till-date.
    /// </summary>
    private PlaceOrderRequest BuildRequest()
    {
        decimal? parsed = OrderHelpers.ParseNumber(SizeText);
        bool supportsProtection = SupportsProtection;

        return new PlaceOrderRequest
        {
            Contract = _contract,
            Account = SelectedAccount ?? string.Empty,
            Action = IsBuy ? OrderAction.Buy : OrderAction.Sell,
            OrderType = SelectedOrderType!.Value,
            Quantity = IsAmount ? null : QuantityHelpers.ToOrderUnits(parsed, _details),
            CashAmount = IsAmount ? parsed : null,
            LimitPrice = IsLimit ? OrderHelpers.ParseNumber(LimitPriceText) : null,
            StopPrice = IsStop ? OrderHelpers.ParseNumber(StopPriceText) : null,
            StopLoss = supportsProtection ? OrderHelpers.ParseNumber(StopLossText) : null,
            TakeProfit = supportsProtection ? OrderHelpers.ParseNumber(TakeProfitText) : null,
            TrailingStopLoss = supportsProtection && TrailingStopLoss,
            TimeInForce = SelectedTimeInForce?.Value ?? TimeInForce.Day,
            ExpiresAt = IsGoodTillDate ? OrderHelpers.ParseExpiry(ExpiresText, TimeZoneInfo.Local) : null,
            MinVolume = _details?.MinVolume,
            VolumeStep = _details?.VolumeStep,
            MaxVolume = _details?.MaxVolume
        };
    }

    private void OnTicketChanged()
    {
        StopReview();
        UpdateEstimate();
    }

    /// <summary>
    /// Leaves review mode and forgets all reviewed requests, so nothing stale can be sent after an
    /// edit.
    /// </summary>
    private void StopReview()
    {
        IsReviewing = false;
        _reviewed = null;
        _reviewedClose = null;
        _reviewedModify = null;
        ReviewText = null;
        GuardText = null;
    }

    /// <summary>
    /// Uses the order's own entry price when it has one, otherwise the quote's reference price for
    /// the order's side, and shows the result as the estimate.
    /// </summary>
    private void UpdateEstimate()
    {
        PlaceOrderRequest request = BuildRequest();
        double? price = OrderHelpers.GetEntryPrice(request) is { } entry
            ? (double)entry
            : OrderHelpers.GetReferencePrice(request.Action, _quote?.Bid, _quote?.Ask, _quote?.Last);

        EstimateText = OrderHelpers.Estimate(request.Quantity, request.CashAmount, price, request.Contract);
    }

    /// <summary>
    /// ConfigureAwait(false) lets the loop run off the UI thread, so each status change is posted
    /// to the dispatcher. A completed status is also written to the message log, and a stream error
    /// marks the order as failed.
    /// </summary>
    private async Task FollowAsync(TicketOrderViewModel order, IAsyncEnumerable<OrderStatusDto> statuses, CancellationToken session)
    {
        try
        {
            await foreach (OrderStatusDto status in statuses.WithCancellation(session).ConfigureAwait(false))
            {
                Dispatcher.UIThread.Post(() => order.Apply(status));

                if (status.IsDone)
                    Log(MessageSeverity.Information, $"Order {order.OrderId} {status.Status}: {FormatHelpers.Quantity(status.Filled)} filled @ {FormatHelpers.Price(status.AverageFillPrice)}");
            }
        }
        catch (OperationCanceledException ex)
        {
            LogHelpers.LogCancelled(Logger, ex);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
            string message = ErrorMessageHelpers.ToUserMessage(ex);
            Dispatcher.UIThread.Post(() => order.Fail(message));
            Log(MessageSeverity.Error, $"Order {order.OrderId} rejected: {message}");
        }
    }

    /// <summary>
    /// Always stops the previous subscription first. Nothing starts without a contract or while
    /// streams are stopped; OnStreamsStarted calls this again later.
    /// </summary>
    private void StartQuotes()
    {
        StopQuotes();
        // This subscription's own buffer, so a quote of the previous contract, waiting or still
        // arriving, is never flushed onto the new one.
        LatestValue<QuoteDto> pending = _pendingQuote = new();

        if (_contract is not { } contract || !IsStreaming)
            return;

        _quotes = CancellationTokenSource.CreateLinkedTokenSource(StreamsToken);
        CancellationToken token = _quotes.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                // Only the plain quote is needed here, without extras
                await foreach (QuoteDto quote in _marketDataManager
                                   .SubscribeQuotesAsync(contract, token, QuoteExtras.None, "Order ticket").ConfigureAwait(false))
                {
                    // Only the newest quote is kept; earlier ones not yet flushed are replaced.
                    pending.Set(quote);
                }
            }
            catch (OperationCanceledException ex)
            {
                LogHelpers.LogCancelled(Logger, ex);
            }
            catch (Exception ex)
            {
                LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
                // Without a quote the ticket is of little use, so say why
                string message = ErrorMessageHelpers.ToUserMessage(ex);
                // The error is posted because this runs on a pool thread and updates bound
                // properties.
                Dispatcher.UIThread.Post(() =>
                {
                    QuoteText = "No quote: " + message;
                    QuoteError = QuoteText;
                });
            }
        }, token);
    }

    private void StopQuotes()
    {
        _quotes?.Cancel();
        _quotes?.Dispose();
        _quotes = null;
    }

    /// <summary>
    /// Runs on each timer tick; nothing is updated when no new quote arrived since the last take.
    /// </summary>
    private void FlushQuote()
    {
        QuoteDto? quote = _pendingQuote.Take();

        if (quote is null)
            return;

        _quote = quote;
        QuoteText = $"Bid {FormatHelpers.Price(quote.Bid)} · Ask {FormatHelpers.Price(quote.Ask)} · Last {FormatHelpers.Price(quote.Last)}";
        // A fresh quote clears any earlier feed error
        QuoteError = null;
        ShowQuote(quote);
        UpdateEstimate();
    }

    // The bid/ask/last readout, cleared when the listing changes
    private void ShowQuote(QuoteDto? quote)
    {
        BidText = FormatHelpers.Price(quote?.Bid);
        AskText = FormatHelpers.Price(quote?.Ask);
        LastText = FormatHelpers.Price(quote?.Last);
    }

    private void Log(MessageSeverity severity, string text) => _messageLogManager.Add(severity, "Orders", text);

    /// <summary>
    /// Each form field's change hook below runs OnTicketChanged, so editing any input drops the
    /// review and refreshes the estimate.
    /// </summary>
    partial void OnSelectedAccountChanged(string? value) => OnTicketChanged();

    partial void OnIsBuyChanged(bool value) => OnTicketChanged();

    /// <summary>
    /// A null selection is ignored. Leaving Market turns cash amount off, and the time-in-force
    /// list is rebuilt because it depends on the order type.
    /// </summary>
    partial void OnSelectedOrderTypeChanged(Choice<OrderType>? value)
    {
        if (value is null)
            return;

        if (value.Value != OrderType.Market)
            IsAmount = false;

        UpdateTimeInForces();
        OnTicketChanged();
    }

    partial void OnIsAmountChanged(bool value) => OnTicketChanged();

    partial void OnSizeTextChanged(string? value) => OnTicketChanged();

    partial void OnLimitPriceTextChanged(string? value) => OnTicketChanged();

    partial void OnStopPriceTextChanged(string? value) => OnTicketChanged();

    partial void OnStopLossTextChanged(string? value) => OnTicketChanged();

    partial void OnTakeProfitTextChanged(string? value) => OnTicketChanged();

    partial void OnTrailingStopLossChanged(bool value) => OnTicketChanged();

    partial void OnSelectedTimeInForceChanged(Choice<TimeInForce>? value) => OnTicketChanged();

    partial void OnExpiresTextChanged(string? value) => OnTicketChanged();
}
