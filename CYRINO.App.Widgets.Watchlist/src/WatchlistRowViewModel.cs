/*
 * Holds the display state of one watchlist row for a contract: formatted text for each column plus
 * the raw numbers behind them, which are used for sorting. Quotes are placed in Pending, and Flush
 * takes the latest one, reformats the quote columns, stores the raw values and recomputes market
 * cap. SetSharesOutstanding supplies the other market-cap input, so market cap is current
 * whichever of the two calls comes last. Subscription, retry times, snapshot and sparkline flags
 * are only stored here for other code to read and write.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Watchlist;

public partial class WatchlistRowViewModel : ViewModelBase
{
	/// <summary>
	/// Last flushed quote; stays null until the first successful Flush, so sparkline merging and
	/// market cap see no price before then.
	/// </summary>
	private QuoteDto? _quote;
	private double? _lastValue;
	private double? _changePercentValue;
	private double? _bidValue;
	private decimal? _volumeValue;
	/// <summary>
	/// Flush writes these three only when the incoming quote carries the matching field, so a quote
	/// without average volume or volume rate keeps the earlier values.
	/// </summary>
	private decimal? _averageVolumeValue;
	private decimal? _volumeRateValue;
	private decimal? _averageVolumeRateValue;
	private long? _sharesOutstanding;

	public WatchlistRowViewModel(ContractDto contract)
	{
		Contract = contract;
		Symbol = ContractHelpers.GetDisplayName(contract);
		Description = $"{contract.SecurityType} · {ContractHelpers.GetListingExchange(contract)} · {contract.Currency}";
		Pending = new();
		// Each text column shows an em dash until Flush or UpdateMarketCap overwrites it.
		Last = "—";
		Change = "—";
		ChangePercent = "—";
		Bid = "—";
		Ask = "—";
		Volume = "—";
		AverageVolume = "—";
		VolumeRate = "—";
		AverageVolumeRate = "—";
		MarketCap = "—";
		// With no cells, GetCustomValue returns an empty string for every column id.
		Cells = [];
	}

	public ContractDto Contract { get; }
	public string Symbol { get; }
	public string Description { get; }
	public LatestValue<QuoteDto> Pending { get; }
	public CancellationTokenSource? Subscription { get; set; }
	public DateTimeOffset? HiddenSince { get; set; }
    public DateTimeOffset? LastQuoteAt { get; set; }
    public bool IsSnapshotRunning { get; set; }
    public DateTimeOffset? SnapshotRetryAt { get; set; }
    public DateTimeOffset? LiveRetryAt { get; set; }
	public bool IsUnavailable { get; set; }
	public string? LoggedError { get; set; }

	/// <summary>
	/// The "0" format prints whole seconds, so an interval of 30.4 seconds reads "30".
	/// </summary>
	public static string LineLimitedTip { get; } =
        "No free market data line: a snapshot, refreshed about every "
        + $"{MarketDataConstants.WatchlistSnapshotRefreshInterval.TotalSeconds:0} seconds";

    [ObservableProperty]
	public partial bool IsLineLimited { get; set; }

    [ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsSparklineUp))]
	public partial SparklineDto? Sparkline { get; set; }
	/// <summary>
	/// A missing sparkline counts as up; the attribute on Sparkline raises change notification for
	/// this property too.
	/// </summary>
	public bool IsSparklineUp => Sparkline is null || SparklineHelpers.IsUp(Sparkline);
	public bool IsSparklineLoading { get; set; }
	public DateTimeOffset? SparklineLoadedAt { get; set; }
	public DateTimeOffset? SparklineRetryAt { get; set; }

	public void MergeSparklinePrice(DateTimeOffset now)
    {
        // Merges only when a sparkline is loaded, a quote has been flushed and the helper gives a
        // live price for this security type; otherwise the sparkline is left unchanged.
        if (Sparkline is not null &&
            _quote is { } quote &&
            SparklineHelpers.GetLivePrice(quote, Contract.SecurityType) is { } price)
        {
            Sparkline = SparklineHelpers.MergePrice(Sparkline, price, now);
        }
    }

	[ObservableProperty]
	public partial string? Last { get; set; }

	[ObservableProperty]
	public partial string? Change { get; set; }

	[ObservableProperty]
	public partial string? ChangePercent { get; set; }

	[ObservableProperty]
	public partial string? Bid { get; set; }

	[ObservableProperty]
	public partial string? Ask { get; set; }

	[ObservableProperty]
	public partial string? Volume { get; set; }

	[ObservableProperty]
	public partial string? AverageVolume { get; set; }

	[ObservableProperty]
	public partial string? VolumeRate { get; set; }

	[ObservableProperty]
	public partial string? AverageVolumeRate { get; set; }

	[ObservableProperty]
	public partial string? MarketCap { get; set; }

	[ObservableProperty]
	public partial double? MarketCapValue { get; set; }

	public double? LastValue => _lastValue;
	public double? ChangePercentValue => _changePercentValue;
	public double? BidValue => _bidValue;
	public decimal? VolumeValue => _volumeValue;
	public decimal? AverageVolumeValue => _averageVolumeValue;
	public decimal? VolumeRateValue => _volumeRateValue;
	public decimal? AverageVolumeRateValue => _averageVolumeRateValue;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsPinned))]
	public partial int? PinIndex { get; set; }

	public bool IsPinned => PinIndex is not null;

	[ObservableProperty]
	public partial IReadOnlyList<WatchlistCellViewModel> Cells { get; set; }

	public string GetCustomValue(string columnId)
	{
		// The first cell with a matching id wins; no match or null text gives an empty string.
		return Cells.FirstOrDefault(x => x.ColumnId == columnId)?.Text ?? string.Empty;
	}

	[ObservableProperty]
	public partial bool IsUp { get; set; }

	[ObservableProperty]
	public partial bool IsDown { get; set; }

	[ObservableProperty]
	public partial bool IsDelayed { get; set; }

	[ObservableProperty]
	public partial string? Error { get; set; }

	public bool Flush()
	{
		// A null result means nothing is pending, and the method returns false without changing
		// any field.
		var quote = Pending.Take();
		if (quote is null)
		{
			return false;
		}

		var change = TickTypeHelpers.GetChange(quote);
	_lastValue = TickTypeHelpers.GetDisplayPrice(quote);
	_changePercentValue = TickTypeHelpers.GetChangePercent(quote);
	_bidValue = quote.Bid;
	_volumeValue = quote.Volume;
	Last = FormatHelpers.Price(_lastValue);
		// Three format sections cover positive, negative and zero: 1234.5 gives "+1,234.50",
		// -0.256 gives "-0.26", 0 gives "0.00", and null gives an em dash.
		Change = change?.ToString("+#,0.00;-#,0.00;0.00") ?? "—";
		ChangePercent = FormatHelpers.SignedPercent(_changePercentValue);
		Bid = FormatHelpers.Price(quote.Bid);
		Ask = FormatHelpers.Price(quote.Ask);
		Volume = FormatHelpers.Volume(quote.Volume);
		if (quote.AverageVolume is { } average)
		{
			_averageVolumeValue = average;
			AverageVolume = FormatHelpers.Volume(average);
			_averageVolumeRateValue = TickTypeHelpers.GetAverageVolumePerMinute(quote);
			AverageVolumeRate = FormatHelpers.Volume(_averageVolumeRateValue);
		}

		if (quote.VolumeRate is { } rate)
		{
			_volumeRateValue = (decimal)rate;
			VolumeRate = FormatHelpers.Volume(_volumeRateValue);
		}
		// Comparisons on a null change are false, so a null or zero change leaves both flags
		// false.
		IsUp = change > 0;
		IsDown = change < 0;
		IsDelayed = quote.IsDelayed;
		// A successfully applied quote clears any earlier error text.
		Error = null;
		// Stored before UpdateMarketCap, which reads this quote.
		_quote = quote;
		UpdateMarketCap();
		return true;
	}

	/// <summary>
	/// Returns raw values rather than formatted text, so numbers sort numerically; missing values
	/// and unlisted columns give null.
	/// </summary>
	public IComparable? GetSortKey(WatchlistSortColumn column)
	{
		return column switch
		{
			WatchlistSortColumn.Symbol => Symbol,
			WatchlistSortColumn.Last => _lastValue,
			WatchlistSortColumn.ChangePercent => _changePercentValue,
			WatchlistSortColumn.Bid => _bidValue,
			WatchlistSortColumn.Volume => _volumeValue,
			WatchlistSortColumn.AverageVolume => _averageVolumeValue,
			WatchlistSortColumn.VolumeRate => _volumeRateValue,
			WatchlistSortColumn.AverageVolumeRate => _averageVolumeRateValue,
			WatchlistSortColumn.MarketCap => MarketCapValue,
			_ => null
		};
	}

	/// <summary>
	/// Can be called before any Flush; market cap is then computed with a null quote.
	/// </summary>
	public void SetSharesOutstanding(long? shares)
	{
		_sharesOutstanding = shares;
		UpdateMarketCap();
	}

	private void UpdateMarketCap()
	{
		MarketCapValue = MarketCapHelpers.Compute(_sharesOutstanding, _quote);
		MarketCap = FormatHelpers.MarketCap(MarketCapValue);
	}
}
