/*
 * Builds the Basic info tab as titled sections of label/value fields for one contract, from its
 * contract details, live quotes and an SEC share count. The view model keeps the latest contract,
 * details, quote and share count. Show and OnSourcesChanged rebuild every section from scratch,
 * while OnQuote, the async share lookup and a dispatcher timer only change the values of three
 * fields they hold on to. A share lookup starts only when the instrument changes or the SEC source
 * is switched on. Its result is dropped if the load was cancelled, the source was switched off or
 * the contract changed in the meantime.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Threading;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.App.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Overview;

/// <summary>
/// The Basic info tab: what the contract is (IB's contract details: name, symbol, identifiers, classification) and
/// how it trades (the exchange's time zone, the regular and extended hours today, the minimum tick
/// and where it routes). A new contract fills the identifying rows and, once the details land, the hours;
/// the market state beside them is recomputed on a timer against the injected clock.
/// </summary>
public class BasicInfoTabViewModel : OverviewTabViewModel
{
    /// <summary>
    /// Public so the same wording can be reused outside this tab. Here it is the description of the
    /// Market cap field.
    /// </summary>
    public const string MarketCapDescription = "What the market values the whole company at: shares outstanding times the share price.";

    private readonly ISharesOutstandingManager _sharesOutstandingManager;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Ticks at Background priority and recomputes the market state. It is started in the
    /// constructor and stopped in Dispose.
    /// </summary>
    private readonly DispatcherTimer _stateTimer;
    private ContractDto? _contract;
    private ContractDetailsDto? _details;
    private QuoteDto? _quote;
    private long? _shares;
    private bool _sharesLoading;
    /// <summary>
    /// Token from the latest Show call; later share lookups are started with it.
    /// </summary>
    private CancellationToken _load;
    /// <summary>
    /// These point at fields inside the current Sections, and updates write to them in place.
    /// Rebuild resets them so that no update writes to a field that has been removed.
    /// </summary>
    private OverviewField? _marketState;
    private OverviewField? _sharesField;
    private OverviewField? _marketCapField;
    private readonly ILogger _logger;
    /// <summary>
    /// Starts on, so the SEC figures show until OnSourcesChanged reports a source set without
    /// "sec".
    /// </summary>
    private bool _secOn = true;

    public override OverviewTab Kind => OverviewTab.Basic;

    public override string Header => "Basic info";

    public ObservableCollection<OverviewSection> Sections { get; } = [];

    public BasicInfoTabViewModel(ISharesOutstandingManager sharesOutstandingManager, TimeProvider timeProvider, ILogger logger)
    {
        _logger = logger;
        _sharesOutstandingManager = sharesOutstandingManager;
        _timeProvider = timeProvider;

        // Ticks begin before any contract is shown; UpdateMarketState does nothing until a Trading
        // section exists.
        _stateTimer = new DispatcherTimer(OverviewConstants.MarketStateRefreshInterval, DispatcherPriority.Background, (_, _) => UpdateMarketState());
        _stateTimer.Start();
    }

    public override void Show(ContractDto contract, ContractDetailsDto? details, CancellationToken load)
    {
        // Compares instrument ids, not references. A second Show for the same instrument, for
        // example when its details arrive, keeps the share count and does not fetch it again.
        var changed = !contract.HasSameInstrumentId(_contract);
        _contract = contract;
        _details = details;
        _load = load;

        if (changed)
        {
            // Clears the previous instrument's count so it is never shown against the new
            // contract.
            _shares = null;
            _sharesLoading = false;
            LoadShares();
        }

        // Rebuilds even when the instrument is unchanged, because the details or the token may be
        // new.
        Rebuild();
    }

    /// <summary>
    /// Shows the shares outstanding and the market cap only with the SEC's numbers switched on: flipping the source
    /// re-reads the count and redraws the tab.
    /// </summary>
    public override void OnSourcesChanged(IReadOnlyCollection<string> sources)
    {
        var sec = sources.Contains("sec");

        // Source changes that don't toggle "sec" neither refetch nor redraw.
        if (sec == _secOn)
        {
            return;
        }

        _secOn = sec;
        // Switching off also drops the count. Rebuild then leaves out the Shares section because
        // _secOn is false.
        _shares = null;
        _sharesLoading = false;

        LoadShares();
        Rebuild();
    }

    private void LoadShares()
    {
        if (!_secOn)
        {
            return;
        }

        var contract = _contract;

        if (contract is not null && MarketCapHelpers.IsEligible(contract))
        {
            // The task is not awaited. LoadSharesAsync itself writes the result back through
            // UpdateShares.
            _ = LoadSharesAsync(contract, _load);
        }
    }

    public override void OnQuote(QuoteDto quote)
    {
        _quote = quote;
        UpdateShares();
    }

    public override void Dispose()
    {
        _stateTimer.Stop();
        base.Dispose();
    }

    private async Task LoadSharesAsync(ContractDto contract, CancellationToken load)
    {
        // Set before the first await. Because Show and OnSourcesChanged call Rebuild right after
        // LoadShares, the new Shares fields first show "Loading…".
        _sharesLoading = true;

        try
        {
            long? shares = await _sharesOutstandingManager.GetSharesOutstandingAsync(contract, load);
            // Discards a stale answer: the token was cancelled, the SEC source was turned off, or
            // another instrument has been shown since.
            if (load.IsCancellationRequested || !_secOn || !contract.HasSameInstrumentId(_contract))
            {
                // The loading flag is left as it is; a newer Show or OnSourcesChanged has already
                // reset it.
                return;
            }
            _shares = shares;
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation is logged, and the fields keep whatever they showed.
            _logger.LogCancelled(ex, nameof(LoadSharesAsync));
            return;
        }

        // Cleared only after the count is stored, so UpdateShares shows either the number or a
        // dash.
        _sharesLoading = false;
        UpdateShares();
    }

    private void Rebuild()
    {
        Sections.Clear();
        _marketState = _sharesField = _marketCapField = null;

        if (_contract is not { } contract)
        {
            return;
        }

        // Instrument rows need only the contract. Classification and Trading appear only once
        // details exist.
        AddSection("Instrument", GetInstrumentFields(contract, _details));

        if (_details is { } details)
        {
            AddSection("Classification", [
                Field("Industry", details.Industry, null, "The broad sector IB classifies the company under."),
                Field("Category", details.Category, null, "The industry group within the sector."),
                Field("Subcategory", details.Subcategory, null, "The narrowest level of IB's industry classification, within the category.")
            ]);
            AddSection("Trading", GetTradingFields(contract, details));
        }

        // The two fields start empty; UpdateShares fills them straight away from the current
        // state.
        if (_secOn && MarketCapHelpers.IsEligible(contract))
        {
            _sharesField = new OverviewField("Shares outstanding", string.Empty, null, "Every share of the company held by its shareholders, insiders and institutions included.");
            _marketCapField = new OverviewField("Market cap", string.Empty, null, MarketCapDescription);
            AddSection("Shares", [_sharesField, _marketCapField]);
            UpdateShares();
        }

        // Fills the market state now instead of waiting for the next timer tick.
        UpdateMarketState();
    }

    private static List<OverviewField> GetInstrumentFields(ContractDto contract, ContractDetailsDto? details)
    {
        List<OverviewField> fields =
        [
            Field("Name", details?.LongName, null, "The instrument's full name as IB lists it: the company, fund or index."),
            Field("Symbol", contract.Symbol, null, "The ticker IB knows the instrument by, the one typed to find it."),
            contract.LocalSymbol != contract.Symbol
                ? Field("Local symbol", contract.LocalSymbol, null, "The symbol on the exchange itself where it differs from the ticker, e.g. an option's OCC symbol or a future's month code.")
                : null,
            Field("Type", OverviewHelpers.GetSecurityTypeName(contract.SecurityType), null, "IB's security type: what kind of instrument this is. ETFs are stocks to IB."),
            Field("Exchange", contract.GetListingExchange(), null, "The primary exchange the instrument is listed on. Orders can still be routed to other venues (see Routes to)."),
            Field("Currency", contract.Currency, null, "The currency the instrument is quoted and traded in."),
            Field("Contract ID", contract.ConId > 0 ? contract.ConId.ToString(CultureInfo.InvariantCulture) : null, null, "IB's unique number for this exact contract (conId): it identifies it unambiguously, unlike a ticker.")
        ];

        // Security ids are sorted by key so the rows keep a stable order. Missing ids add no rows.
        foreach (var entry in (details?.SecurityIds ?? new Dictionary<string, string>()).OrderBy(x => x.Key))
        {
            fields.Add(Field(entry.Key, entry.Value, null, OverviewHelpers.DescribeSecurityId(entry.Key)));
        }

        // The details' market name wins when it is non-empty; otherwise the trading class is used.
        // The row is hidden when the value equals the ticker. For example, market "NMS" with
        // symbol "AAPL" shows.
        var market = details?.MarketName is { Length: > 0 } marketName ? marketName : contract.TradingClass;

        if (market != contract.Symbol)
        {
            fields.Add(Field("Market", market, null, "IB's market name (trading class) the contract belongs to, e.g. NMS for Nasdaq-listed stocks or an option's class."));
        }
        if (contract.LastTradeDateOrContractMonth.Length > 0)
        {
            fields.Add(Field("Expiry", contract.LastTradeDateOrContractMonth, null, "The last trading day (or contract month) of the derivative; it can't be traded after it."));
        }
        if (contract.Strike > 0)
        {
            // Up to four decimals in the current culture, followed by the right. For example,
            // 150.5 and "C" give "150.5 C".
            fields.Add(Field("Strike", contract.Strike.ToString("0.####", CultureInfo.CurrentCulture) + " " + contract.Right, null, "The price the option can be exercised at; C is a call (the right to buy), P a put (the right to sell)."));
        }
        if (contract.GetMultiplier() is { } multiplier)
        {
            fields.Add(Field("Multiplier", multiplier.ToString("0.####", CultureInfo.CurrentCulture), null, "Units one contract stands for: a price move of 1 changes one contract's value by this much (100 for US stock options)."));
        }

        return fields;
    }

    private List<OverviewField> GetTradingFields(ContractDto contract, ContractDetailsDto details)
    {
        // The time is read once so both hours rows describe the same day.
        var now = _timeProvider.GetUtcNow();
        // Built directly with an empty value, because Field would drop it. UpdateMarketState fills
        // it in.
        _marketState = new OverviewField("Market", string.Empty, "In the exchange's time zone", "Whether the market is open right now (regular session, pre-market, after hours or closed) and when that changes.");

        var exchanges = OverviewHelpers.GetValidExchanges(details.ValidExchanges);

        return
        [
            _marketState,
            Field("Regular hours", OverviewHelpers.DescribeToday(details.RegularSchedule, now), "Today's regular session, exchange time", "The regular (liquid) trading session, when most of the volume trades and the official open and close are set."),
            Field("Extended hours", OverviewHelpers.DescribeToday(details.TradingSchedule, now), "Every session today, pre- and post-market included, exchange time", "IB's full trading hours. Outside the regular hours an order only fills if it is allowed to trade outside regular trading hours (RTH)."),
            Field("Time zone", details.TimeZoneId, null, "The exchange's time zone; the hours in this tab are in it."),
            Field("Min tick", OverviewHelpers.FormatMinTick(details.MinTick), null, "The smallest price increment the instrument is quoted and ordered in: a limit price must be a multiple of it."),
            Field("Contract month", details.ContractMonth, null, "The month the future or option contract is for (YYYYMM)."),
            exchanges.Count > 0
                ? Field("Routes to", exchanges.Count == 1 ? exchanges[0] : $"{exchanges.Count} exchanges", string.Join(", ", exchanges), "The exchanges IB can send orders for this contract to; SMART routing picks among them for the best price.")
                : null,
            details.UnderlyingConId > 0 && details.UnderlyingConId != contract.ConId
                ? Field("Underlying ID", details.UnderlyingConId.ToString(CultureInfo.InvariantCulture), null, "IB's contract ID (conId) of the instrument this derivative is based on.")
                : null
        ];
    }

    private void UpdateMarketState()
    {
        // Nothing to update before a Trading section has been built.
        if (_marketState is null || _details is not { } details)
        {
            return;
        }

        // When the schedules yield no description, a dash is shown.
        _marketState.Value = OverviewHelpers.DescribeMarketState(details.TradingSchedule, details.RegularSchedule, _timeProvider.GetUtcNow()) ?? "—";
    }

    private void UpdateShares()
    {
        if (_sharesField is null || _marketCapField is null)
        {
            return;
        }

        // Both values say loading, but only the shares field explains why in its tooltip.
        if (_sharesLoading)
        {
            _sharesField.Value = _marketCapField.Value = "Loading…";
            _sharesField.ToolTip = "Looking the count up in the company's SEC filings";
            return;
        }

        if (_shares is not { } shares)
        {
            _sharesField.Value = _marketCapField.Value = "—";
            _sharesField.ToolTip = _marketCapField.ToolTip = "The SEC has no usable share count for this ticker (or can't be reached)";
            return;
        }

        _sharesField.Value = FormatHelpers.WholeNumber(shares);
        _sharesField.ToolTip = "From the company's latest SEC filings";

        // The quote may still be null or carry no usable price; then Compute gives no value and
        // the cap waits for a price.
        var marketCap = MarketCapHelpers.Compute(shares, _quote);
        _marketCapField.Value = marketCap.HasValue ? FormatHelpers.MarketCap(marketCap!.Value) : "Waiting for a price…";
        _marketCapField.ToolTip = "Shares outstanding × the last price";
    }

    private void AddSection(string title, IEnumerable<OverviewField?> fields)
    {
        // Drops the null entries that Field and the conditional rows produce. A section left with
        // no rows is not added.
        var filled = fields.OfType<OverviewField>().ToList();

        if (filled.Count > 0)
        {
            Sections.Add(new OverviewSection(title, filled));
        }
    }

    private static OverviewField? Field(string label, string? value, string? toolTip = null, string? description = null)
    {
        // Blank or whitespace-only values give null, so the row disappears. Other values are
        // trimmed.
        return string.IsNullOrWhiteSpace(value) ? null : new OverviewField(label, value.Trim(), toolTip, description);
    }
}
