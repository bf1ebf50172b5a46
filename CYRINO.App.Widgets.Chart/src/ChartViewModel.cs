/*
 * Declares the chart view model's fields and handles price alerts on the chart's contract.
 * AddAlert, MoveAlert and RemoveAlert send requests to the price alert manager and then call
 * LoadAlerts, so each change is followed by a refresh of the Alerts list. Create and move requests
 * carry the close of the last loaded bar as the current price. The manager's bad-request errors on
 * create and move are logged and shown in ErrorMessage instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Exceptions;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Charts;
using CYRINO.Contracts.Requests.PriceAlerts;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ILinkable, ITickerTitled, ITickerDropTarget, IWidgetSources
{
    private readonly IPriceAlertManager _priceAlertManager;
    private int _alertsQueued;

    /// <summary>
    /// The toolkit generates the public Alerts property from this field. Setting Alerts also raises
    /// a change for HasTriggeredAlerts, so bindings to that flag update with the list.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTriggeredAlerts))]
    private IReadOnlyList<PriceAlertDto> _alerts = [];

    /// <summary>
    /// Both bar lists and the box size are shared state for the price-based bar style that
    /// PriceBasedHint describes. This file only declares them.
    /// </summary>
    private IReadOnlyList<BarDto> _cleanedFrom;
    private IReadOnlyList<BarDto> _cleaned;
    private double? _boxSize;

    private const string ChangeHint = " Click to change the bar style";
    private const string PriceBasedHint = " Built from the loaded bars' closes, one per box move, not per bar: the x axis counts them, the times are the bars they formed in. Indicators compute on them; drawings stay at their time and price. Box size: the menu's Box size & reversal…";

    private readonly IChartManager _chartManager;
    private readonly IContractManager _contractManager;
    private readonly IMessageLogManager _messageLogManager;
    private readonly ITradeJournalManager _tradeJournalManager;
    private readonly IPositionManager _positionManager;
    private readonly IIndicatorManager _indicatorManager;
    private readonly IChartTemplateManager _chartTemplateManager;
    private readonly ISettingsManager _settingsManager;
    private readonly TimeProvider _timeProvider;
    private readonly DispatcherTimer _computeTimer;
    private readonly DispatcherTimer _templateSaveTimer;
    /// <summary>
    /// Each chart starts with the indicator list from IndicatorHelpers.GetNewChartIndicators rather
    /// than an empty list.
    /// </summary>
    private List<IndicatorInstanceDto> _indicators = IndicatorHelpers.GetNewChartIndicators();
    private bool _computing;
    private bool _computePending;
    private bool _disposed;
    private readonly AccountStore _accountStore;
    private readonly ZonedText _status;
    private readonly Dictionary<string, PositionDto> _positions = new();
    private int _tradesQueued;
    private CancellationTokenSource _load;
    private ContractDto _contract;
    private bool _started;
    private bool _loadPending;
    private CancellationTokenSource _liveRun;
    private ChartBarsDto _loaded;
    private ChartLiveBars _live;
    private bool _olderLoading;
    private bool _olderExhausted;
    private DateTimeOffset? _olderRetryAt;
    private bool _resetViewOnLoad;
    private ChartLiveUpdateMode _liveMode;
    private TimeSpan _redrawInterval;
    private (string, TradingScheduleDto)? _regularHours;
    private (string, TradingScheduleDto)? _tradingHours;
    private DateTimeOffset? _periodEnd;

    private const string DrawingModeIcon = "M4,20 L4,16 L16,4 L20,8 L8,20 Z M13,7 L17,11";

    private readonly IChartDrawingManager _chartDrawingManager;
    private readonly ChartDrawingClipboardStore _drawingClipboard;
    private int _drawingsQueued;
    private DrawingActions _drawingActions;

    private readonly IEconomicEventManager _economicEventManager;
    private readonly ChartEconomicEventStore _economicEventStore;
    private CancellationTokenSource _economicLoad;
    private List<EconomicReleaseDto> _economicReleases = [];
    private (DateOnly From, DateOnly To, bool Complete)? _economicRange;
    private bool _economicLoading;
    private DateOnly? _economicReachedDay;
    private string _economicError;

    private readonly IFootprintManager _footprintManager;
    private CancellationTokenSource _footprintLoad;
    private GetBarsRequest _footprintRequest;
    private ChartFootprint _footprintPaging;
    private (DateTimeOffset From, DateTimeOffset To)? _footprintVisible;
    private string _footprintLiveError;
    private string _footprintQuotesError;
    private string _footprintUnavailable;

    private readonly IOrderManager _orderManager;
    private readonly OpenOrdersStore _openOrders;
    private readonly OrderTicketNavigator _orderTicketNavigator;
    private IDisposable _ordersWatch;
    private string _orderTickInstrumentId;
    private PendingOrderMove _pendingMove;

    private CancellationTokenSource _previousCloseLoad;
    private ITimer _previousCloseTimer;
    private string _previousCloseInstrumentId;
    private DateTimeOffset? _previousCloseValidUntil;

    private readonly IMarketDataManager _marketDataManager;
    private CancellationToken _session;
    private string _quickContractId;
    private QuickQuoteFeed _quickFeed;
    private QuoteDto _quickQuote;
    private string _quickQuoteError;
    private ContractDetailsDto _quickDetails;
    private string _quickDetailsInstrumentId;
    private bool _quickDetailsLoading;
    private CancellationTokenSource _quickDetailsLoad;
    private string _quickQuantityInstrumentId;
    private bool _settingQuickQuantity;
    private DateTimeOffset? _lastQuickClick;

    private string _templateId;
    private bool _applyingTemplate;
    private bool _reloadAfterTemplate;

    private const string AlertToolIcon = "M21,19V20H3V19L5,17V11C5,7.9 7.03,5.17 10,4.29C10,4.19 10,4.1 10,4A2,2 0 0,1 12,2A2,2 0 0,1 14,4C14,4.1 14,4.19 14,4.29C16.97,5.17 19,7.9 19,11V17L21,19M14,21A2,2 0 0,1 12,23A2,2 0 0,1 10,21";

    /// <summary>
    /// This is false for an empty list, which includes the initial [] before any alerts are set.
    /// </summary>
    public bool HasTriggeredAlerts => Alerts.Any(x => x.IsTriggered);

    /// <summary>
    /// This is the close of the newest entry in Bars, or null when no bars are loaded. For example,
    /// if the last bar closes at 101.25, LastPrice is 101.25.
    /// </summary>
    public double? LastPrice => Bars.Count > 0 ? Bars[^1].Close : null;

    /// <summary>
    /// An alert needs both a contract and a reference price. Without bars, LastPrice is null and
    /// alerts cannot be added.
    /// </summary>
    public bool CanAddAlert => _contract is not null && LastPrice.HasValue;

    public void AddAlert(double? price)
    {
        // A null price, or a chart that cannot take alerts yet, returns quietly. No request is
        // sent and no error is shown.
        if (price is not { } value || !CanAddAlert)
            return;

        try
        {
            // CurrentPrice is read at the moment of the click. It is the last bar's close, not a
            // live quote.
            _priceAlertManager.Create(new CreatePriceAlertRequest
            {
                Contract = _contract,
                Price = value,
                CurrentPrice = LastPrice
            });
            // This runs only if Create did not throw. When the request is rejected, the list is
            // not reloaded.
            LoadAlerts();
        }
        catch (DrabeTiaBadRequestException ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Information, nameof(AddAlert));
            // The manager's message goes to the user as it stands. Exception types other than
            // DrabeTiaBadRequestException are not caught here and propagate to the caller.
            ErrorMessage = ex.Message;
        }
    }

    public void MoveAlert(string id, double price)
    {
        try
        {
            // Unlike AddAlert, there is no CanAddAlert guard. A move can be sent with CurrentPrice
            // null when no bars are loaded.
            _priceAlertManager.Move(new MovePriceAlertRequest
            {
                Id = id,
                Price = price,
                CurrentPrice = LastPrice
            });
        }
        catch (DrabeTiaBadRequestException ex)
        {
            LogHelpers.LogCaught(Logger, ex, LogLevel.Information, nameof(MoveAlert));
            ErrorMessage = ex.Message;
        }
        finally
        {
            // The reload sits in finally, so it runs whether the move succeeded, was rejected, or
            // threw an exception that is still propagating.
            LoadAlerts();
        }
    }

    public void RemoveAlert(string id)
    {
        // Delete is not wrapped in a try. If it throws, the exception propagates and LoadAlerts is
        // skipped.
        _priceAlertManager.Delete(id);
        LoadAlerts();
    }

    /// <summary>
    /// The toolkit generates a RemoveTriggeredAlertsCommand from this method for binding.
    /// </summary>
    [RelayCommand]
    public void RemoveTriggeredAlerts()
    {
        // Triggered alerts are removed for the contract's instrument id as a whole, not alert by
        // alert. Without a contract, nothing happens.
        if (_contract is { } contract)
            _priceAlertManager.DeleteTriggered(ContractHelpers.GetInstrumentId(contract));
    }
}
