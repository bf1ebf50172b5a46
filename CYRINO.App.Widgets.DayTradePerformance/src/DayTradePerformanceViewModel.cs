using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.DayTradePerformance;

/// <summary>
/// ViewModel for the day's P&amp;L curve and its trades.
/// </summary>
public partial class DayTradePerformanceViewModel : ConnectedViewModelBase
{
	/// <inheritdoc/>
	public DayTradePerformanceViewModel(
		ITradeJournalManager journal,
		IFlexImportManager flexImport,
		IConnectionManager connectionManager,
		AccountStore accountStore,
		SettingsNavigator settingsNavigator,
		DisplayTimeStore displayTime,
		ILogger<DayTradePerformanceViewModel> logger) : base(connectionManager, logger)
	{
		DisplayTime = displayTime;
		// A zone change only reformats the trade rows and the note. The curve and the day buttons
		// are left alone.
		displayTime.ZoneChanged += LoadTrades;
		_journal = journal;
		_flexImport = flexImport;
		_settingsNavigator = settingsNavigator;
		flexImport.StatusChanged += OnFlexStatusChanged;
		Store = accountStore;
		// This is set before the store and journal handlers are attached. Its change handler runs
		// Reload, so the dependencies above have to be assigned first.
		SelectedDay = journal.Today;
		//A different account is a different curve and trade list
		accountStore.PropertyChanged += OnStoreChanged;
		//A shared trade sheet just landed on this machine as files, worth reading
		journal.FillsChanged += OnFillsChanged;
		//New end point on the curve
		journal.PnlChanged += OnPnlChanged;
	}

	/// <summary>
	/// The shared account scope.
	/// </summary>
	public AccountStore Store { get; }

	/// <summary>
	/// The shared rendering clock.
	/// </summary>
	public DisplayTimeStore DisplayTime { get; }

	/// <summary>
	/// The current day's trades, most recent first.
	/// </summary>
	public ObservableCollection<TradeRowViewModel> Trades { get; } = [];

	/// <summary>
	/// The day shown.
	/// </summary>
	[ObservableProperty]
	public partial DateOnly SelectedDay { get; set; }

	/// <summary>
	/// The shown day for display, with a today marker when it is one.
	/// </summary>
	[ObservableProperty]
	public partial string DayText { get; set; } = string.Empty;

	/// <summary>
	/// True when there is an earlier day with data.
	/// </summary>
	[ObservableProperty]
	public partial bool CanGoPrevious { get; set; }

	/// <summary>
	/// True when there is a later day with data.
	/// </summary>
	[ObservableProperty]
	public partial bool CanGoNext { get; set; }

	/// <summary>
	/// True when showing today.
	/// </summary>
	[ObservableProperty]
	public partial bool IsToday { get; set; } = true;

	/// <summary>
	/// The day's running realized P&amp;L, for the chart.
	/// </summary>
	[ObservableProperty]
	public partial IReadOnlyList<PnlSampleDto> Curve { get; set; } = [];

	/// <summary>
	/// Where the curve ended, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string CurvePnl { get; set; } = "—";

	/// <summary>
	/// True when the curve ended positive.
	/// </summary>
	[ObservableProperty]
	public partial bool CurveUp { get; set; }

	/// <summary>
	/// True when the curve ended negative.
	/// </summary>
	[ObservableProperty]
	public partial bool CurveDown { get; set; }

	/// <summary>
	/// The curve's highest point, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string CurveHigh { get; set; } = "—";

	/// <summary>
	/// The curve's lowest point, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string CurveLow { get; set; } = "—";

	/// <summary>
	/// How far the curve fell back from a peak, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string MaxDrawdown { get; set; } = "—";

	/// <summary>
	/// The day's net P&amp;L, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string NetPnl { get; set; } = "—";

	/// <summary>
	/// True when the day was positive.
	/// </summary>
	[ObservableProperty]
	public partial bool NetUp { get; set; }

	/// <summary>
	/// True when the day was negative.
	/// </summary>
	[ObservableProperty]
	public partial bool NetDown { get; set; }

	/// <summary>
	/// How many trades there were, formatted with the wins and losses.
	/// </summary>
	[ObservableProperty]
	public partial string TradeCount { get; set; } = "—";

	/// <summary>
	/// Wins as a percentage of decided trades, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string WinRate { get; set; } = "—";

	/// <summary>
	/// The average winning trade's net P&amp;L, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string AverageWin { get; set; } = "—";

	/// <summary>
	/// The average losing trade's net P&amp;L, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string AverageLoss { get; set; } = "—";

	/// <summary>
	/// Wins against losses, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string ProfitFactor { get; set; } = "—";

	/// <summary>
	/// The biggest single winning trade, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string LargestWin { get; set; } = "—";

	/// <summary>
	/// The biggest single losing trade, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string LargestLoss { get; set; } = "—";

	/// <summary>
	/// Expected profit per trade, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string Expectancy { get; set; } = "—";

	/// <summary>
	/// The price P&amp;L before the day's fees, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string GrossPnl { get; set; } = "—";

	/// <summary>
	/// The day's summed fees, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string Commissions { get; set; } = "—";

	/// <summary>
	/// How many fills there were, plus any trades that never closed, formatted.
	/// </summary>
	[ObservableProperty]
	public partial string TradesText { get; set; } = "—";

	/// <summary>
	/// Where the fills come from, and how current they are.
	/// </summary>
	[ObservableProperty]
	public partial string TradesNote { get; set; } = string.Empty;

	/// <summary>
	/// Why Flex data is missing, as a link to settings. Null when there is nothing wrong.
	/// </summary>
	[ObservableProperty]
	public partial string? FlexBanner { get; set; }

	/// <summary>
	/// Whether the banner is a problem rather than a suggestion.
	/// </summary>
	[ObservableProperty]
	public partial bool FlexBannerIsWarning { get; set; }

	/// <summary>
	/// Opens settings on the trade sheet section.
	/// </summary>
	[RelayCommand]
	public void SetUpFlex() => _settingsNavigator.Open("Account history");

	/// <summary>
	/// Shows the previous day with data.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanGoPrevious))]
	public void PreviousDay()
	{
		// The day list is read fresh on each click, so a day that arrived since the buttons were
		// last updated is still reached.
		DateOnly? d = TradeJournalHelpers.GetPreviousDay(_journal.GetDays(), SelectedDay);
		// A null result leaves the day unchanged. This can happen if the list shrank after
		// CanGoPrevious was set.
		if (d is DateOnly day) { SelectedDay = day; }
	}

	/// <summary>
	/// Shows the next day with data.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanGoNext))]
	public void NextDay()
	{
		DateOnly? d = TradeJournalHelpers.GetNextDay(_journal.GetDays(), SelectedDay);
		if (d is DateOnly day) { SelectedDay = day; }
	}

	/// <summary>
	/// Shows today.
	/// </summary>
	[RelayCommand]
	public void Today() => SelectedDay = _journal.Today;

	/// <summary>
	/// Pulls the latest trade sheet and reads it, for when the time until the next pull is wasted.
	/// </summary>
	[RelayCommand]
	public async Task RefreshAsync()
	{
		//Kick the fetch, don't hang on it, and don't await the pool thread it parks on
		Task.Run(() => _flexImport.ImportNowAsync());
		// The journal read goes ahead at once without waiting for the import. A sheet that lands
		// later arrives through FillsChanged.
		try
		{
			await _journal.RecordExecutionsAsync();
			ErrorMessage = null;
		}
		catch (Exception ex)
		{
			Logger.LogCaught(ex, LogLevel.Warning);
			// The error is only shown, not rethrown. The view below still reloads from whatever
			// the journal already holds.
			ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
		}
		// This reloads whether the read worked or failed, so the buttons and stats match the
		// journal either way.
		Reload();
	}

	/// <inheritdoc/>
	public override void Dispose()
	{
		// Each handler added in the constructor is removed here. Any that are missed would keep
		// the shared stores and managers holding on to this view model.
		Store.PropertyChanged -= OnStoreChanged;
		DisplayTime.ZoneChanged -= LoadTrades;
		_journal.FillsChanged -= OnFillsChanged;
		_journal.PnlChanged -= OnPnlChanged;
		_flexImport.StatusChanged -= OnFlexStatusChanged;
		base.Dispose();
	}

	/// <inheritdoc/>
	protected override void OnConnected(CancellationToken session) => Reload();

	/// <inheritdoc/>
	protected override void OnDisconnected() => Reload();

	private void OnStoreChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(AccountStore.SelectedAccount)) { Reload(); }
	}

	//Timer tick or recompute, the journal just thought about fresh fills
	private void OnPnlChanged()
	{
		//A flood of ticks coalesces into one curve reload
		if (Interlocked.Exchange(ref _curveQueued, 1) == 0)
		{
			// The flag is cleared first thing inside the posted work, so a tick that arrives while
			// the curve is loading queues one more reload instead of being dropped.
			Avalonia.Threading.Dispatcher.UIThread.Post(() =>
			{
				Interlocked.Exchange(ref _curveQueued, 0);
				// Ticks only move today's end point, so a past day is left as it is and doesn't
				// need reloading.
				if (SelectedDay == _journal.Today) { LoadCurve(); }
			});
		}
	}

	//File changed on disk, the journal is parsing it now. A file that won't
	//parse mid write lands here with nothing new.
	private void OnFillsChanged()
	{
		//A copy lands as several writes in a row, one reload covers them
		if (Interlocked.Exchange(ref _tradesQueued, 1) == 0)
		{
			Avalonia.Threading.Dispatcher.UIThread.Post(() =>
			{
				// The flag is cleared before loading, so writes that land during the reload still
				// get a reload of their own after it.
				Interlocked.Exchange(ref _tradesQueued, 0);
				// The days go first, because new files can add or remove days and that changes
				// whether previous and next are allowed.
				LoadDays();
				LoadTrades();
			});
		}
	}

	/// <summary>
	/// The import status can change off the UI thread, and the note is a bound property, so it is
	/// posted to the UI thread. Every change posts its own reload, since rebuilding the note is
	/// cheap.
	/// </summary>
	private void OnFlexStatusChanged() =>
		Avalonia.Threading.Dispatcher.UIThread.Post(LoadNote);

	private void Reload()
	{
		LoadDays();
		LoadCurve();
		LoadTrades();
	}

	private void LoadDays()
	{
		IReadOnlyList<DateOnly> days = _journal.GetDays();
		DateOnly today = _journal.Today;
		// IsToday has to be set before the DayText line below, which reads it.
		IsToday = SelectedDay == today;
		CanGoPrevious = TradeJournalHelpers.GetPreviousDay(days, SelectedDay) is not null;
		CanGoNext = TradeJournalHelpers.GetNextDay(days, SelectedDay) is not null;
		// The current culture is used for the day and month names, so the text follows the user's
		// locale.
		string day = SelectedDay.ToString("ddd d MMM yyyy", System.Globalization.CultureInfo.CurrentCulture);
		DayText = IsToday ? $"{day} · today" : day;
	}

	private void LoadCurve()
	{
		//No account no curve, the journal charges every client's fills together
		IReadOnlyList<PnlSampleDto> curve = Store.SelectedAccount is string account
			? _journal.GetPnlCurve(SelectedDay, account)
			: [];
		Curve = curve;
		PnlCurveSummaryDto s = PnlCurveHelpers.Summarize(curve);
		CurvePnl = FormatHelpers.SignedMoney(s.Last);
		CurveUp = s.Last > 0;
		CurveDown = s.Last < 0;
		CurveHigh = FormatHelpers.SignedMoney(s.High);
		CurveLow = FormatHelpers.SignedMoney(s.Low);
		//How far it fell back from a peak, usually a loss
		MaxDrawdown = FormatHelpers.Money(s.MaxDrawdown);
	}

	private void LoadTrades()
	{
		// An account of null is passed straight through here, while the curve is left empty when
		// there is no account. The two can show different scopes.
		DayPerformanceDto d = _journal.GetDayPerformance(SelectedDay, Store.SelectedAccount);
		TradeStatsDto s = d.Stats;
		//Empty state reads as "no data" rather than "zero"
		bool any = s.TradeCount > 0;
		// The list is rebuilt rather than patched, so row order always follows the reversed
		// journal order.
		Trades.Clear();
		//Most recent first, and localized to the day shown
		foreach (RoundTripDto t in d.Trades.Reverse())
		{
			// Rows take the zone as it is now, so a ZoneChanged event has to run LoadTrades again
			// to localize them.
			Trades.Add(new TradeRowViewModel(t, DisplayTime.Zone));
		}
		NetPnl = any ? FormatHelpers.SignedMoney(s.NetPnl) : "—";
		NetUp = any && s.NetPnl > 0;
		NetDown = any && s.NetPnl < 0;
		TradeCount = any ? $"{s.TradeCount} ({s.Wins} W / {s.Losses} L)" : "—";
		// A null win rate, as when every trade broke even or there were none, shows a dash rather
		// than 0%.
		WinRate = s.WinRate?.ToString("0.0%", System.Globalization.CultureInfo.CurrentCulture) ?? "—";
		AverageWin = FormatHelpers.SignedMoney(s.AverageWin);
		AverageLoss = FormatHelpers.SignedMoney(s.AverageLoss);
		// A null factor with wins in it means there was no loss to divide by, so it reads as "no
		// losses" instead of infinity. With no wins at all it stays a dash.
		ProfitFactor = s.ProfitFactor?.ToString("0.00", System.Globalization.CultureInfo.CurrentCulture)
			?? (any && s.Wins > 0 ? "no losses" : "—");
		LargestWin = FormatHelpers.SignedMoney(s.LargestWin);
		LargestLoss = FormatHelpers.SignedMoney(s.LargestLoss);
		Expectancy = FormatHelpers.SignedMoney(s.Expectancy);
		GrossPnl = any ? FormatHelpers.SignedMoney(s.GrossPnl) : "—";
		Commissions = any ? FormatHelpers.Money(s.Commissions) : "—";
		string openNote = d.OpenTrades > 0 ? $" · {d.OpenTrades} still open (not counted)" : "";
		// There are three states. With closed trades, the fill count is shown. With fills but
		// nothing closed, that is said outright. With no fills, the day reads as empty.
		TradesText = any ? $"{d.FillCount} fills{openNote}"
			: d.FillCount > 0 ? $"No closed trades · {d.FillCount} fills{openNote}"
			: "No fills recorded for this day.";
		// The note is reloaded with the trades, because its wording depends on the same journal
		// read error.
		LoadNote();
	}

	private void LoadNote()
	{
		//With no personal token there is nothing to import, so nothing to chase
		if (!Supports(BrokerCapabilities.HistoryImport))
		{
			FlexBanner = null;
			FlexBannerIsWarning = false;
			//Another client's shared sheet isn't handed on, but there can be no
			//files for this client anyway, so its own read error is the note now.
			//A pointed-at folder names its own dialect so the note explains itself.
			TradesNote = _journal.ExecutionsError ?? (Supports(BrokerCapabilities.ExecutionsHistory) ? "Trades come from the broker's deals, read on connect and every few seconds." : null);
			return;
		}
		FlexImportStatusDto s = _flexImport.GetStatus();
		FlexBannerState? b = FlexStatusHelpers.GetBanner(s);
		FlexBanner = b?.Text;
		FlexBannerIsWarning = b?.IsWarning == true;
		// If the status gives no description of today, the journal's read error is the fallback.
		// If there is no error either, the note is left null.
		TradesNote = FlexStatusHelpers.DescribeTodayTrades(s, DisplayTime.Zone, DisplayTime.Now)
			//The sheet went, its error is the only thing left worth saying. Without
			//this the card just read "imported" by date and nobody knew why the
			//trades stopped.
			?? _journal.ExecutionsError;
	}

	//One queue reload per burst of changes
	private int _curveQueued;
	/// <summary>
	/// 0 means no reload is queued and 1 means one is already posted. It is only touched through
	/// Interlocked, because the events can fire from other threads.
	/// </summary>
	private int _tradesQueued;

	private readonly ITradeJournalManager _journal;
	private readonly IFlexImportManager _flexImport;
	private readonly SettingsNavigator _settingsNavigator;

	/// <summary>
	/// Every change of day, including the ones made by PreviousDay, NextDay and Today, rebuilds the
	/// buttons, the curve and the trades in one go.
	/// </summary>
	partial void OnSelectedDayChanged(DateOnly value) => Reload();

	partial void OnCanGoPreviousChanged(bool value) => PreviousDayCommand.NotifyCanExecuteChanged();

	partial void OnCanGoNextChanged(bool value) => NextDayCommand.NotifyCanExecuteChanged();

	/// <inheritdoc/>
	protected override void OnCapabilitiesChanged() => LoadNote();
}
