/*
 * Drives a gamma exposure widget. An underlying comes from the link group at construction, from
 * the Link, or from the title editor, and each new one runs LoadExpirationsAsync, which resets the
 * view and fills Expirations. Choosing an expiration, the Refresh command, the start of the
 * streams and the RefreshSchedule callback all lead to StartReading, which cancels any earlier
 * read and then launches ReadAsync against the gamma exposure manager. Two token sources, _load
 * and _reading, are replaced on each restart so that results from stale work are dropped. Each
 * assignment of Exposure is turned into display text by ShowExposure.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.GammaExposure;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.GammaExposure;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.GammaExposure;

//	ViewModel for the gamma exposure (GEX) widget.  Given the underlying — a stock or an index,
//	taken from the widget's own ContractLink — it lists every listed expiration day, and when
//	one is selected it reads the whole chain of it into a per-strike GEX profile from which it
//	shows the net dealer exposure, the gamma flip and the max-pain magnet.  It re-reads the chain
//	on a timer while the streams are up.

/// <summary>
///	Connected vm.  Owns the underlying link, the expiration list the server gives for the
///	underlying, the refresh interval and the rolling exposure readout.
/// </summary>
public partial class GammaExposureViewModel : ConnectedViewModelBase, ILinkable, ITickerTitled, IWidgetState
{
	private readonly IGammaExposureManager	_gammaExposureManager;
	private readonly IOptionChainManager	_optionChainManager;
	private readonly IContractManager		_contractManager;
	private readonly DisplayTimeStore		_displayTime;
	private readonly RefreshSchedule		_schedule;

	/// <summary>
	/// Current underlying. The Link's getter lambda reads it lazily, and it is replaced only when a
	/// contract with a different instrument id arrives.
	/// </summary>
	private ContractDto						? _underlying;
	/// <summary>
	/// _load guards the expiration listing and _reading guards the exposure read. Each is cancelled
	/// and disposed before it is replaced.
	/// </summary>
	private CancellationTokenSource			? _load;
	private CancellationTokenSource			? _reading;

	/// <summary>
	///	The underlying link.
	/// </summary>
	public ContractLink	Link { get; }

	/// <summary>
	///	Editor behind the widget's title.
	/// </summary>
	public TickerTitleEditor	TickerEditor { get; }

	/// <summary>
	///	Intervals the chain can be re-read at.
	/// </summary>
	public IReadOnlyList<RefreshIntervalOption>	RefreshIntervals { get; }

	/// <summary>
	///	Every expiration the server gives for the underlying.
	/// </summary>
	public ObservableCollection<ExpirationOption>	Expirations { get; } = [];

	[ObservableProperty]
	private string							title = "Gamma exposure";

	[ObservableProperty]
	private RefreshIntervalOption?			selectedRefreshInterval;

	[ObservableProperty]
	private ExpirationOption?				selectedExpiration;

	[ObservableProperty]
	private GammaExposureDto?				exposure;

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(RefreshCommand))]
	private bool							isReading;

	[ObservableProperty]
	private string?							progressText;

	[ObservableProperty]
	private string?							infoText;

	[ObservableProperty]
	private string?							netText;

	[ObservableProperty]
	private bool							isNetPositive;

	[ObservableProperty]
	private string?							callsText;

	[ObservableProperty]
	private string?							putsText;

	[ObservableProperty]
	private string?							spotText;

	[ObservableProperty]
	private string?							flipText;

	[ObservableProperty]
	private string?							magnetText;

	[ObservableProperty]
	private string?							coverageText;

	//	 Ctors
	//  ==========================================================================================

	public GammaExposureViewModel(IGammaExposureManager gammaExposureManager,
							IOptionChainManager optionChainManager,
							IContractManager    contractManager,
							IConnectionManager	connectionManager,	LinkGroupStore      linkGroupStore,
							DisplayTimeStore	displayTime,		TimeProvider        timeProvider,
							ILogger<GammaExposureViewModel>	logger) : base(connectionManager, logger)
	{
		_gammaExposureManager	= gammaExposureManager;
		_optionChainManager		= optionChainManager;
		_contractManager		= contractManager;
		_displayTime			= displayTime;

		List<RefreshIntervalOption> intervals = [];
		intervals.AddRange(GammaExposureHelpers.RefreshIntervals.Select(x => new RefreshIntervalOption(x)));

		RefreshIntervals		= intervals.AsReadOnly();
		// This is set before _schedule exists, so OnSelectedRefreshIntervalChanged skips the
		// schedule here. The object initializer below applies the interval instead.
		SelectedRefreshInterval	= RefreshIntervals.First(x => x.Interval == GammaExposureRefreshInterval.OneMinute);

		_schedule = new RefreshSchedule(timeProvider, OnRefreshDue)
		{
			Interval = GammaExposureHelpers.GetRefreshInterval(SelectedRefreshInterval.Interval),
		};

		Link = new ContractLink(linkGroupStore, () => _underlying);
		Link.ContractReceived += OnContractReceived;

		TickerEditor = new TickerTitleEditor(contractManager, () => IsConnected,
										/* openTicker   */ OpenTickerAsync,
										/* openContract */ OpenContract);

		// Seeds the underlying from whatever the link group already holds, so the first load has
		// something to show.
		_underlying = linkGroupStore.Get(Link.Group);

		_ = LoadExpirationsAsync();
	}

	//	IWidgetState impl
	//  ======================================================================================

	public void	LoadState(WidgetPlacementDto placement)
	{
		GammaExposureRefreshInterval	interval = GammaExposureHelpers.ResolveRefreshInterval(placement.GammaExposureRefreshInterval);

		// First throws if the resolved interval has no matching option in RefreshIntervals.
		SelectedRefreshInterval = RefreshIntervals.First(x => x.Interval == interval);
	}

	public void	SaveState(WidgetPlacementDto placement)
	{
		// The null-forgiving operator relies on OnSelectedRefreshIntervalChanged, which replaces
		// null with the one-minute option.
		placement.GammaExposureRefreshInterval = SelectedRefreshInterval!.Interval;
	}

	//	Commands
	//  ==========================================================================================

	[RelayCommand(CanExecute = nameof(CanRefresh))]
	private void	Refresh()
	{
		StartReading();
	}

	/// <summary>
	/// Keeps Refresh disabled while a read runs. The NotifyCanExecuteChangedFor on isReading makes
	/// the command query this again.
	/// </summary>
	private bool	CanRefresh() => !IsReading;

	//	ConnectedViewModelBase impl
	//  ==========================================================================================

	protected override void	OnConnected(CancellationToken session)
	{
		_ = LoadExpirationsAsync();
	}

	protected override void	OnDisconnected()
	{
		// Both pending jobs are cancelled. OnConnected lists the expirations afresh rather than
		// resuming them.
		CancelLoad();
		StopReading();
	}

	protected override void	OnStreamsStarted(CancellationToken streams)
	{
		// A read starts here only when nothing is displayed yet. Otherwise the schedule decides
		// when the next read is due.
		if (Exposure is null)
			StartReading();
		_schedule.Resume();
	}

	protected override void	OnStreamsStopped()
	{
		_schedule.Pause();
		// This is checked before StopReading, which clears IsReading. A read cut off partway
		// leaves the schedule marked stale.
		if (IsReading)
			_schedule.MarkStale();
		StopReading();
	}

	//	Dispose
	//  ==========================================================================================

	public override void	Dispose()
	{
		_schedule.Dispose();
		Link.Dispose();
		CancelLoad();
		StopReading();
		base.Dispose();
	}

	//	Editing
	//  ==========================================================================================

	public async Task	OpenTickerAsync(string ticker)
	{
		ErrorMessage = null;
		try
		{
			ContractDto	contract = await _contractManager.ResolveTickerAsync(ticker);
			ShowUnderlying(contract);
		}
		catch (Exception exception)
		{
			Logger.LogCaught(exception);
			ErrorMessage = exception.ToUserMessage();
		}
	}

	public void	OpenContract(ContractDto contract)
	{
		_contractManager.AddRecentContract(contract);
		ShowUnderlying(contract);
	}

	private void	ShowUnderlying(ContractDto contract)
	{
		// The contract is applied locally before it is published. If the published contract comes
		// back through ContractReceived, the same-instrument check turns it into a no-op.
		OnContractReceived(contract);
		Link.Publish(contract);
	}

	private void	OnContractReceived(ContractDto contract)
	{
		if (contract.HasSameInstrumentId(_underlying))
			return;

		_underlying = contract;
		_ = LoadExpirationsAsync();
	}

	/// <summary>
	///	Shows the current underlying and lists its expirations — or says why it can't.
	/// </summary>
	private async Task	LoadExpirationsAsync()
	{
		// Any earlier listing is cancelled, so its await sees a cancelled token and leaves the new
		// list alone.
		CancelLoad();
		StopReading();

		CancellationTokenSource	load = _load = new();
		CancellationToken		token = load.Token;

		// Clearing the selection fires OnSelectedExpirationChanged, whose StartReading returns
		// early while SelectedExpiration is null.
		SelectedExpiration	= null;
		Expirations.Clear();
		Exposure			= null;
		ErrorMessage		= null;

		// Captured once so the whole load works on one underlying even if _underlying changes
		// during the await.
		ContractDto?	underlying = _underlying;

		Title = underlying is null ? "Gamma exposure" : underlying.GetDisplayName();

		if (underlying is null)
		{
			InfoText = "Pick a stock or index in a widget of the same link group.";
			return;
		}
		if (!underlying.SupportsOptionChain())
		{
			InfoText = $"{underlying.GetDisplayName()} has no options.";
			return;
		}
		InfoText = null;
		// The title and info text are still shown while offline. OnConnected runs this method
		// again to fetch the list.
		if (!IsConnected)
			return;

		try
		{
			IReadOnlyList<OptionExpirationDto>	expirations = await _optionChainManager.GetExpirationsAsync(underlying, token);
			// A newer load or a disconnect cancelled this one, so its result would belong to an
			// outdated underlying.
			if (token.IsCancellationRequested)
				return;

			DateTime	today = _displayTime.Now.Date;
			//	Every listed day is on offer.
			foreach (OptionExpirationDto expiration in expirations)
				Expirations.Add(new ExpirationOption(expiration, today));
			// Selecting the first entry triggers the first read through
			// OnSelectedExpirationChanged. An empty list leaves the selection null, and nothing is
			// read.
			SelectedExpiration = Expirations.FirstOrDefault();
		}
		catch (OperationCanceledException exception)
		{
			Logger.LogCancelled(exception);
		}
		catch (Exception exception)
		{
			Logger.LogCaught(exception);
			ErrorMessage = exception.ToUserMessage();
		}
	}

	//	Reading
	//  ==========================================================================================

	private void	OnRefreshDue()
	{
		//	Only while the streams are up, and never overlap a read already in flight.
		if (!IsStreaming || IsReading)
			return;
		StartReading();
	}

	private void	StartReading()
	{
		StopReading();
		// StopReading has already run, so an unmet precondition leaves the widget idle with
		// IsReading false.
		if (!IsStreaming || _underlying is null || SelectedExpiration is null)
			return;

		_schedule.MarkRefreshed();

		// Linked to StreamsToken so the read also stops when the streams go down, not only when
		// StopReading is called.
		CancellationTokenSource	reading = _reading = CancellationTokenSource.CreateLinkedTokenSource(StreamsToken);
		CancellationToken		token = reading.Token;

		GetGammaExposureRequest	request = new()
		{
			Underlying = _underlying,
			Expiration = SelectedExpiration.Expiration.Expiration,
			TradingClass = SelectedExpiration.Expiration.TradingClass,
		};

		_ = ReadAsync(request, token);
	}

	private async Task	ReadAsync(GetGammaExposureRequest request, CancellationToken cancellationToken)
	{
		IsReading	= true;
		ProgressText = "Reading the chain…";

		try
		{
			GammaExposureDto	result = await _gammaExposureManager.GetGammaExposureAsync(request, new UiProgress(this, cancellationToken), cancellationToken);

			// A cancelled read may still complete. Its result is dropped so it cannot overwrite
			// the exposure for a newer expiration.
			if (!cancellationToken.IsCancellationRequested)
			{
				Exposure = result;
				ErrorMessage = null;
			}
		}
		catch (OperationCanceledException exception)
		{
			Logger.LogCancelled(exception);
		}
		catch (Exception exception)
		{
			Logger.LogCaught(exception);
			if (!cancellationToken.IsCancellationRequested)
				ErrorMessage = exception.ToUserMessage();
		}
		finally
		{
			// These are left alone on cancellation because StopReading has already reset them, and
			// a newer read may now own IsReading. Resetting them here would wipe that read's
			// progress.
			if (!cancellationToken.IsCancellationRequested)
			{
				IsReading = false;
				ProgressText = null;
			}
		}
	}

	private void	StopReading()
	{
		_reading?.Cancel();
		_reading?.Dispose();
		// Set to null so that later calls and Dispose do not cancel or dispose the same source
		// twice.
		_reading = null;
		IsReading = false;
		ProgressText = null;
	}

	private void	CancelLoad()
	{
		_load?.Cancel();
		_load?.Dispose();
		_load = null;
	}

	private void	ShowExposure(GammaExposureDto? exposure)
	{
		NetText			= exposure is null ? null : GammaExposureHelpers.FormatExposure(exposure.NetExposure);
		// A null exposure lifts the comparison to a nullable one, which yields false. For example,
		// -2.5e9 also gives false, while 0 gives true.
		IsNetPositive	= exposure?.NetExposure >= 0;
		CallsText		= exposure is null ? null : GammaExposureHelpers.FormatExposure(exposure.CallExposure);
		PutsText		= exposure is null ? null : GammaExposureHelpers.FormatExposure(exposure.PutExposure);
		SpotText		= exposure is null ? null : FormatHelpers.Price(exposure.SpotPrice);
		// With no exposure, or no flip level, the pattern match fails and a dash is shown instead
		// of null.
		FlipText		= exposure?.GammaFlip is double flip ? FormatHelpers.Price(flip) : "—";
		MagnetText		= exposure?.Magnet is double magnet ? FormatHelpers.Price(magnet) : "—";
		CoverageText	= exposure is null ? null
						: $"{exposure.OptionsReceived} / {exposure.OptionsRequested} options · {_displayTime.Format(exposure.ReadAt, "HH:mm:ss")}";
	}

	//	Property changed handlers
	//  ==========================================================================================

	partial void	OnSelectedRefreshIntervalChanged(RefreshIntervalOption? value)
	{
		// Null is never kept. It is swapped for the one-minute option, which enters this handler
		// again with a non-null value.
		if (value is null)
			SelectedRefreshInterval = RefreshIntervals.First(x => x.Interval == GammaExposureRefreshInterval.OneMinute);
		else if (_schedule is not null)
			_schedule.Interval = GammaExposureHelpers.GetRefreshInterval(value.Interval);
	}

	partial void	OnSelectedExpirationChanged(ExpirationOption? value)
	{
		//	The read in flight is for the expiration being left, so it goes.
		Exposure = null;
		StartReading();
	}

	/// <summary>
	/// Every assignment of Exposure refreshes the display texts, including the null set by a load
	/// or an expiration switch, which clears them.
	/// </summary>
	partial void	OnExposureChanged(GammaExposureDto? value)	{ ShowExposure(value); }

	//	Progress impl
	//  ==========================================================================================

	/// <summary>
	///	Posts a batch's tally back onto the UI thread — unless the read was cancelled or is no
	///	longer running by then, in which case it says nothing.
	/// </summary>
	private sealed class UiProgress : IProgress<GammaExposureProgressDto>
	{
		private readonly GammaExposureViewModel	_owner;
		private readonly CancellationToken		_reading;

		public	UiProgress(GammaExposureViewModel owner, CancellationToken reading)
		{
			_owner		= owner;
			_reading	= reading;
		}

		public void	Report(GammaExposureProgressDto value)
		{
			// The property write is queued onto the Avalonia UI thread rather than done in the
			// caller's context.
			Avalonia.Threading.Dispatcher.UIThread.Post(
				() =>
				{
					if (!_reading.IsCancellationRequested && _owner.IsReading)
						_owner.ProgressText = $"Reading options {value.Done} / {value.Total}";
				});
		}
	}
}
