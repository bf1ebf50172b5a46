/*
 * Shows a company's SEC-filed statements and valuation figures for the shown contract. Show and
 * OnSourcesChanged call Reset when the contract or the "sec" source changes. Reset clears all
 * state and calls LoadIfShown, which starts one background load once the tab is selected.
 * LoadAsync fetches the financials and the shares outstanding concurrently and posts each result
 * to the UI thread, where IsCurrent drops results from a superseded load. Rebuild turns the annual
 * or quarterly periods into Columns and Sections, and UpdateValuation recomputes the market cap
 * and multiples whenever the financials, the shares or the quote change.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Fundamentals;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Overview;

public partial class FinancialsTabViewModel : OverviewTabViewModel
{
	/// <summary>
	/// Passed as a cell's hover text when the period lists the item in Derived, marking a computed
	/// value rather than a reported one.
	/// </summary>
	private const string DerivedToolTip =
		"Not reported for the quarter: the year to date less the previous year to date (Q4: the 10-K less Q1–Q3)";

	private readonly IFinancialsManager _financialsManager;
	private readonly ISharesOutstandingManager _sharesOutstandingManager;
	private readonly ILogger _logger;
	private ContractDto? _contract;
	/// <summary>
	/// Token of the latest Show; each load carries it, and IsCurrent rejects results once it is
	/// cancelled.
	/// </summary>
	private CancellationToken _load;
	private bool _selected;
	/// <summary>
	/// Set when a load starts and cleared by Reset, so a new contract or source toggle loads again
	/// and a load still running is no longer current.
	/// </summary>
	private bool _requested;
	/// <summary>
	/// Starts on, so the first OnSourcesChanged resets only if "sec" is absent.
	/// </summary>
	private bool _secOn = true;
	private FinancialsDto? _financials;
	/// <summary>
	/// Stays null until the shares read returns; it is cleared on every Reset.
	/// </summary>
	private long? _shares;
	private QuoteDto? _quote;
	/// <summary>
	/// The valuation fields are kept as fields so UpdateValuation can set their Value and ToolTip
	/// in place.
	/// </summary>
	private readonly OverviewField _marketCap = new("Market cap", "—", null,
		"What the market values the whole company at: shares outstanding times the share price.");

	private readonly OverviewField _priceToEarnings = new("P/E (TTM)",
		"—", "Market cap / net income of the last four quarters",
		"Price to earnings: what the market pays for each dollar of a year's profit. High: the price expects growth.");

	private readonly OverviewField _priceToSales = new("P/S (TTM)",
		"—", "Market cap / revenue of the last four quarters",
		"Price to sales: what the market pays for each dollar of a year's revenue; telling where there is no profit yet.");

	private readonly OverviewField _priceToBook = new("P/B", "—",
		"Market cap / shareholders' equity of the latest quarter",
		"Price to book: the market's value against the company's value on its books (assets less liabilities).");

	private readonly OverviewField _priceToFreeCashFlow = new("P/FCF (TTM)", "—",
		"Market cap / free cash flow of the last four quarters",
		"Price to free cash flow: what the market pays for each dollar of cash the business generates in a year " +
		"after investing.");

	private readonly OverviewField _revenueTtm = new("Revenue (TTM)", "—", "The last four quarters",
		"Money from selling the company's goods and services over the trailing twelve months.");

	private readonly OverviewField _netIncomeTtm = new("Net income (TTM)", "—", "The last four quarters",
		"Profit after every expense, interest and tax over the trailing twelve months.");

	public ObservableCollection<FinancialColumn> Columns { get; } = new();
	public ObservableCollection<FinancialSection> Sections { get; } = new();

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsAnnual))]
	public partial bool IsQuarterly { get; set; }

	/// <summary>
	/// Inverse of IsQuarterly; setting it sets IsQuarterly, whose change raises IsAnnual's
	/// notification and runs Rebuild.
	/// </summary>
	public bool IsAnnual
	{
		get => !IsQuarterly;
		set => IsQuarterly = !value;
	}

	[ObservableProperty]
	public partial bool HasStatements { get; set; }

	[ObservableProperty]
	public partial string? StatusText { get; set; }

	[ObservableProperty]
	public partial bool IsLoading { get; set; }

	[ObservableProperty]
	public partial string? SourceText { get; set; }

	public override OverviewTab Kind => OverviewTab.Financials;
	public override string Header => "Financials";

	public IReadOnlyList<OverviewField> Valuation { get; }

	public FinancialsTabViewModel(IFinancialsManager financialsManager, ISharesOutstandingManager sharesOutstandingManager,
		ILogger logger)
	{
		_logger = logger;
		_financialsManager = financialsManager;
		_sharesOutstandingManager = sharesOutstandingManager;
		// Holds the same field instances that UpdateValuation later changes, in a fixed order.
		Valuation = new[]
		{
			_marketCap, _priceToEarnings, _priceToSales, _priceToBook, _priceToFreeCashFlow, _revenueTtm,
			_netIncomeTtm
		};
	}

	public override void Show(ContractDto? contract, ContractDetailsDto? details, CancellationToken load)
	{
		// Same instrument id and symbol counts as the same contract, so the loaded data stays and
		// the new load token is not stored.
		if (ContractHelpers.HasSameInstrumentId(contract, _contract) && contract?.Symbol == _contract?.Symbol)
			return;

		_contract = contract;
		_load = load;
		Reset();
	}

	public override void OnSourcesChanged(IReadOnlyCollection<string> sources)
	{
		// Only a change in whether "sec" is present resets; a repeated state returns early.
		var on = sources.Contains("sec");
		if (on == _secOn)
			return;

		_secOn = on;
		Reset();
	}

	private void Reset()
	{
		// Cleared first so LoadIfShown below can issue a fresh load and any load in flight fails
		// IsCurrent.
		_requested = false;
		_financials = null;
		_shares = null;
		StatusText = null;
		SourceText = null;
		IsLoading = false;
		HasStatements = false;
		Columns.Clear();
		Sections.Clear();
		// Recomputes the valuation from the cleared financials and shares; the last quote is kept.
		UpdateValuation();

		// Explains the empty tab, since LoadIfShown returns at once while the source is off.
		if (!_secOn && _contract is not null)
			StatusText = "SEC EDGAR is unticked on the source button: the financials come from the " +
				"company's SEC filings.";

		LoadIfShown();
	}

	public override void OnSelected(bool selected)
	{
		_selected = selected;
		LoadIfShown();
	}

	public override void OnQuote(QuoteDto? quote)
	{
		_quote = quote;
		UpdateValuation();
	}

	partial void OnIsQuarterlyChanged(bool value)
	{
		Rebuild();
	}

	// Loads once per contract, the first time the tab is selected while the SEC source is on.
	private void LoadIfShown()
	{
		// For example, the tab selected, the source on and a contract present, but _requested
		// already true: nothing happens.
		if (!_secOn || !_selected || _requested || _contract is not { } contract)
			return;

		_requested = true;
		// Not awaited; cancellation is caught inside LoadAsync.
		_ = LoadAsync(contract, _load);
	}

	private async Task LoadAsync(ContractDto contract, CancellationToken load)
	{
		IsLoading = true;
		StatusText = "Loading the company's SEC filings…";

		// The shares outstanding read is independent of the filings, so it goes out with them and the
		// market cap and valuation appear when each arrives, not one after the other.
		var shares = _sharesOutstandingManager.GetSharesOutstandingAsync(contract, load);

		try
		{
			// The shares task is already running while this awaits.
			var financials = await _financialsManager.GetFinancialsAsync(contract, load);
			// Posted so the bound collections and properties change on the UI thread; IsCurrent is
			// checked when the post runs, so a Reset in between discards the result.
			Dispatcher.UIThread.Post(() =>
			{
				if (IsCurrent(contract, load))
					ShowFinancials(contract, financials);
			});

			// Awaited after the financials are posted; a count that finished earlier is taken at
			// once.
			var count = await shares;
			Dispatcher.UIThread.Post(() =>
			{
				if (!IsCurrent(contract, load))
					return;

				// Stored only while the load is current, then the market cap and multiples are
				// recomputed.
				_shares = count;
				UpdateValuation();
			});
		}
		catch (OperationCanceledException ex)
		{
			// Only cancellation is caught, and it is only logged; no UI state is changed here.
			_logger.LogCancelled(ex);
		}
	}

	private bool IsCurrent(ContractDto contract, CancellationToken load)
	{
		// Unlike Show, only the instrument id is compared, not the symbol.
		return !load.IsCancellationRequested && _secOn && _requested &&
			ContractHelpers.HasSameInstrumentId(contract, _contract);
	}

	private void ShowFinancials(ContractDto contract, FinancialsDto financials)
	{
		// Set before Rebuild and UpdateValuation, which both read it.
		_financials = financials;
		Rebuild();
		UpdateValuation();
		IsLoading = false;
		StatusText = GetStatusText(financials, contract);
		// Blank parts are dropped before joining, e.g. with no entity name the text is "SEC 10-K /
		// 10-Q filings · USD".
		SourceText = financials.Status == FinancialsStatus.Available
			? string.Join(" · ",
				new[] { financials.EntityName, "SEC 10-K / 10-Q filings", "USD" }.Where(x =>
					!string.IsNullOrWhiteSpace(x)))
			: null;
		HasStatements = financials.Status == FinancialsStatus.Available;
	}

	/// <summary>
	/// The fallback arm covers every status other than the three named ones and reports the SEC as
	/// unreachable.
	/// </summary>
	private static string GetStatusText(FinancialsDto financials, ContractDto contract)
	{
		// The Available branch yields null so the status line is hidden when the statements show.
		return financials.Status switch
		{
			FinancialsStatus.Available => null!,
			FinancialsStatus.Unavailable => "No financial statements for " + contract.Symbol + ": they come " +
				"from SEC filings (10-K / 10-Q), which only US stocks traded in USD have.",
			FinancialsStatus.NotFiled => "The SEC has no 10-K / 10-Q statements for " + contract.Symbol +
				". ETFs and funds (like SPY) don't file them, and foreign companies file 20-F / 40-F reports " +
				"(IFRS), which aren't read here.",
			_ => "The SEC couldn't be reached, so there are no statements to show (see Messages). They are " +
				"asked for again when this ticker is shown next."
		};
	}

	private void Rebuild()
	{
		Columns.Clear();
		Sections.Clear();
		// Also runs when IsQuarterly changes before any data has arrived; without Available
		// financials both collections stay empty.
		if (_financials is not { Status: FinancialsStatus.Available } financials)
			return;

		// Columns and every row's cells follow this list's order, so each cell lines up with its
		// column.
		var periods = IsQuarterly ? financials.Quarterly : financials.Annual;
		foreach (var period in periods)
		{
			// The heading is "Q{quarter} FY{year}" or "FY{year}", the short text is the end date,
			// and the hover text spans start to end.
			Columns.Add(new FinancialColumn(GetPeriodName(period), FormatDate(period.End),
				FormatDate(period.Start) + " – " + FormatDate(period.End)));
		}

		// Sections keep this fixed order; AddSection skips any with no rows.
		AddSection("Income statement", FinancialStatement.Income, periods);
		AddSection("Balance sheet", FinancialStatement.Balance, periods);
		AddSection("Cash flow", FinancialStatement.CashFlow, periods);
		// Each ratio is computed per period by FinancialsHelpers; the bool selects percent
		// formatting over two decimals.
		var ratios = new List<FinancialRow>();
		AddRatio(ratios, periods, FinancialRatio.GrossMargin, "Gross margin", true, "Gross profit / revenue",
			"How much of each sale is left after its direct cost.");

		AddRatio(ratios, periods, FinancialRatio.OperatingMargin, "Operating margin", true,
			"Operating income / revenue",
			"How much of each sale the core business keeps as profit, before interest and taxes.");

		AddRatio(ratios, periods, FinancialRatio.NetMargin, "Net margin", true, "Net income / revenue",
			"How much of each sale ends up as profit after everything.");

		AddRatio(ratios, periods, FinancialRatio.FreeCashFlowMargin, "FCF margin", true, "Free cash flow / revenue",
			"How much of each sale turns into cash free for debt, dividends and buybacks.");

		AddRatio(ratios, periods, FinancialRatio.ReturnOnEquity, "Return on equity", true,
			"Net income / shareholders' equity at the year's end (fiscal years only)",
			"Return on equity: the profit the company makes on its shareholders' money.");

		AddRatio(ratios, periods, FinancialRatio.CurrentRatio, "Current ratio", false,
			"Current assets / current liabilities",
			"Whether what turns into cash within a year covers what is due within a year; below 1 it doesn't.");

		AddRatio(ratios, periods, FinancialRatio.DebtToEquity, "Debt / equity", false,
			"(Current + long-term debt) / shareholders' equity",
			"How much the company borrows for each dollar of its shareholders' money.");

		// Added only when at least one ratio has a value in some period.
		if (ratios.Count > 0)
			Sections.Add(new FinancialSection("Ratios", ratios));
	}

	private void AddSection(string title, FinancialStatement statement,
		IReadOnlyList<FinancialPeriodDto> periods)
	{
		var rows = new List<FinancialRow>();
		foreach (var definition in FinancialsConstants.Items)
		{
			// Definitions of other statements and those without a label are skipped.
			if (definition.Statement != statement || definition.Label is null)
				continue;

			// A definition no period in this column set reports isn't shown at all.
			if (periods.All(x => !x.Get(definition.Item).HasValue))
				continue;

			rows.Add(new FinancialRow(definition.Label, definition.ToolTip, definition.Description,
				periods.Select(period =>
				{
					// Each cell carries the formatted value, the derived marker and a negative
					// flag; a null value is not flagged, since null < 0 is false.
					var value = period.Get(definition.Item);
					var estimated = period.Derived.Contains(definition.Item) ? DerivedToolTip : null;
					return new FinancialCell(Format(definition.Kind, value), estimated, value < 0);
				}).ToList()));
		}

		if (rows.Count > 0)
			Sections.Add(new FinancialSection(title, rows));
	}

	private static void AddRatio(List<FinancialRow> rows, IReadOnlyList<FinancialPeriodDto> periods,
		FinancialRatio ratio, string label, bool percent, string toolTip, string description)
	{
		// A ratio with no value in any period adds no row; a null cell shows "—" and counts as 0
		// for the negative flag.
		var values = periods.Select(x => FinancialsHelpers.GetRatio(ratio, x)).ToList();
		if (values.All(x => !x.HasValue))
			return;

		rows.Add(new FinancialRow(label, toolTip, description, values.Select(x => new FinancialCell(
			percent ? FormatHelpers.Percent(x) : (x?.ToString("0.00") ?? "—"), null, (x ?? 0) < 0)).ToList()));
	}

	private void UpdateValuation()
	{
		// Trailing-twelve-month totals; Get yields null when these or an item are missing.
		var annual = _financials?.TrailingTwelveMonths;
		var marketCap = MarketCapHelpers.Compute(_shares, _quote);
		// The first quarterly entry, or null with no financials or no quarters; P/B takes its
		// equity.
		var latest = _financials?.Quarterly.FirstOrDefault();

		_marketCap.Value = FormatHelpers.MarketCap(marketCap);
		_marketCap.ToolTip = "SEC shares outstanding × the last price";
		// GetMultiple divides the market cap by the amount; a null result shows "—".
		_priceToEarnings.Value = FormatMultiple(marketCap, Get(annual, FinancialItem.NetIncome));
		_priceToSales.Value = FormatMultiple(marketCap, Get(annual, FinancialItem.Revenue));
		_priceToBook.Value = FormatMultiple(marketCap, latest?.Get(FinancialItem.Equity));
		_priceToFreeCashFlow.Value = FormatMultiple(marketCap, Get(annual, FinancialItem.FreeCashFlow));
		_revenueTtm.Value = FormatHelpers.CompactAmount(Get(annual, FinancialItem.Revenue));
		_netIncomeTtm.Value = FormatHelpers.CompactAmount(Get(annual, FinancialItem.NetIncome));
	}

	private static decimal? Get(Dictionary<FinancialItem, decimal>? values, FinancialItem item)
	{
		// Returns null, not zero, for a missing dictionary or key, so a multiple gets no value to
		// divide by.
		return values is not null && values.TryGetValue(item, out var value) ? value : null;
	}

	private static string FormatMultiple(double? marketCap, decimal? amount)
	{
		var multiple = FinancialsHelpers.GetMultiple(marketCap, amount);
		// One decimal place, e.g. 23.46 becomes "23.5".
		return multiple is { } value ? value.ToString("0.0") : "—";
	}

	private static string Format(FinancialValueKind kind, decimal? value)
	{
		// Amounts of 1,000,000 or more are compacted; smaller ones, negatives and null go through
		// Money; every other kind is compacted.
		return kind switch
		{
			FinancialValueKind.Amount => value is { } x && x >= 1_000_000
				? FormatHelpers.CompactAmount(value)
				: FormatHelpers.Money(value),
			_ => FormatHelpers.CompactAmount(value)
		};
	}

	private static string GetPeriodName(FinancialPeriodDto period)
	{
		// A null FiscalQuarter marks a fiscal-year period.
		return period.FiscalQuarter is { } quarter
			? $"Q{quarter} FY{period.FiscalYear}"
			: $"FY{period.FiscalYear}";
	}

	/// <summary>
	/// The month abbreviation follows the current culture.
	/// </summary>
	private static string FormatDate(DateOnly date) => date.ToString("MMM d, yyyy");
}
