/*
 * Shows a stock universe as a heatmap. When streams start, it loads the stock list through the
 * heatmap manager and builds one tile per contract id. It then runs a background watch that only
 * enqueues quote, share and pass updates. A dispatcher timer drains that queue on the UI thread
 * through Flush, which changes tiles, rebuilds the visible list only when a weight changes, and
 * bumps Revision once per batch. The SEC toggle switches tiles between market-cap sizing and no
 * shares, and restarts a running watch. Selection is shared with linked widgets through
 * ContractLink.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Heatmap;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Telemetry;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Heatmap;

public partial class HeatmapViewModel : ConnectedViewModelBase, ILinkable, IWidgetState, IWidgetSources
{
	private readonly IHeatmapManager _heatmapManager;
	private readonly DisplayTimeStore _displayTime;
	private readonly TimeProvider _timeProvider;

	/// <summary>Gathers the updates arriving from the watch thread and hands them to the UI a batch at a time.</summary>
	private readonly ConcurrentQueue<HeatmapUpdateDto> _pending = new();
	private readonly DispatcherTimer _flushTimer;

	private IReadOnlyList<HeatmapStockDto>? _stocks;
	/// <summary>
	/// Keyed by ConId, so a repeated ConId in the loaded list keeps only its last tile. Updates for
	/// ids missing here are dropped in Flush.
	/// </summary>
	private readonly Dictionary<int, HeatmapTile> _tiles = [];
	/// <summary>
	/// Non-null only while a watch runs. Flush uses it to decide whether to refresh progress text,
	/// and SetSourceSelected uses it to decide whether to restart.
	/// </summary>
	private CancellationTokenSource? _watch;
	private bool _isLoading;

	/// <summary>False keeps the broker snapshots but skips the per-listing SEC share lookups.</summary>
	private bool _secOn = true;

	private int _pass;
	private int _passTotal;
	/// <summary>Listings read in the current pass.</summary>
	private int _passRead;
	private int _streamed;
	private HeatmapUpdateDto? _lastCompleted;

	/// <summary>
	/// Holds only tiles with a positive weight, rebuilt as a new list so the binding sees a change.
	/// </summary>
	[ObservableProperty]
	public partial IReadOnlyList<HeatmapTile> Tiles { get; private set; } = [];

	/// <summary>
	/// Bumped whenever tile contents or selection change, so the view can redraw once per batch
	/// rather than per tile property.
	/// </summary>
	[ObservableProperty]
	public partial int Revision { get; private set; }

	[ObservableProperty]
	public partial HeatmapTile? Selected { get; private set; }

	[ObservableProperty]
	public partial string? StatusText { get; private set; }

	[ObservableProperty]
	public partial string? FreshnessText { get; private set; }

	/// <summary>The active broker first, then SEC EDGAR, which enriches its listings.</summary>
	public IReadOnlyList<WidgetSourceDto> Sources =>
	[
		WidgetSourceHelpers.CreateBroker(ActiveBroker, IsConnected),
		WidgetSourceHelpers.CreateSecEdgar()
	];

	public IReadOnlyCollection<string> SelectedSources => _secOn ? ["ibkr", "sec"] : ["ibkr"];

	public event Action? SourcesChanged;

	public ContractLink Link { get; }

	public HeatmapUniverse Universe { get; }

	public HeatmapViewModel(
		IHeatmapManager heatmapManager,
		IConnectionManager connectionManager,
		LinkGroupStore linkGroupStore,
		DisplayTimeStore displayTime,
		TimeProvider timeProvider,
		ILogger<HeatmapViewModel> logger) : base(connectionManager, logger)
	{
		_heatmapManager = heatmapManager;
		_displayTime = displayTime;
		_timeProvider = timeProvider;

		Link = new ContractLink(linkGroupStore, () => Selected?.Contract);
		Link.ContractReceived += OnContractReceived;

		// Started only by StartWatch and stopped by StopWatch, so queued updates reach tiles only
		// while a watch is running or during StopWatch's final Flush.
		_flushTimer = new DispatcherTimer(HeatmapConstants.RedrawInterval, DispatcherPriority.Background, (_, _) =>
		{
			using var flushScope = UiTelemetry.Measure("ui.heatmap.flush");
			Flush();
		});

		StatusText = HeatmapHelpers.GetTitle(Universe) + " loads when connected.";
	}

	[RelayCommand]
	private void SelectTile(HeatmapTile? tile)
	{
		if (tile is null) return;

		Selected = tile;
		Revision++;
		Link.Publish(tile.Contract);
	}

	// ----- connection lifecycle -----

	protected override void OnStreamsStarted(CancellationToken streams)
	{
		// On the first start the stock list is loaded, and LoadAsync starts the watch itself.
		// Later starts reuse the cached list and go straight to the watch.
		if (_stocks is null)
			_ = LoadAsync(streams);
		else
			StartWatch(streams);
	}

	protected override void OnStreamsStopped() => StopWatch();

	// ----- load + watch -----

	private async Task LoadAsync(CancellationToken streams)
	{
		// Stops a second load when streams restart while an earlier load is still awaiting.
		if (_isLoading) return;

		_isLoading = true;
		ErrorMessage = null;

		var title = HeatmapHelpers.GetTitle(Universe);
		StatusText = $"Loading {title}…";

		try
		{
			var stocks = await _heatmapManager.LoadStocksAsync(Universe, new UiProgress(this, title, streams), streams);
			_stocks = stocks;

			// Tiles is not rebuilt here; tiles first appear once a Flush sees a weight change or
			// the SEC setting is toggled.
			foreach (var stock in stocks)
				_tiles[stock.Contract.ConId] = new HeatmapTile(stock) { SizeByMarketCap = _secOn };

			StatusText = $"{title} · {stocks.Count} stocks · reading quotes…";

			// Streams may have stopped or restarted during the await, so this checks again and
			// uses the current token, not the one the load began with.
			if (IsStreaming) StartWatch(StreamsToken);
		}
		catch (OperationCanceledException ex) { Logger.LogCancelled(ex, nameof(LoadAsync)); StatusText = null; }
		catch (Exception ex)
		{
			Logger.LogCaught(ex, LogLevel.Warning, nameof(LoadAsync));
			ErrorMessage = ex.ToUserMessage();
			StatusText = null;
		}
		finally
		{
			_isLoading = false;
		}
	}

	/// <summary>Starts the quote pass over the stocks already loaded, replacing any pass already running.</summary>
	private void StartWatch(CancellationToken streams)
	{
		StopWatch();

		var stocks = _stocks;
		if (stocks is not { Count: > 0 }) return;

		// Linked so stopping streams cancels the watch, while StopWatch can still cancel this pass
		// on its own.
		_watch = CancellationTokenSource.CreateLinkedTokenSource(streams);
		var token = _watch.Token;
		// Captured so the background loop keeps the setting it began with; a toggle restarts the
		// watch instead of changing it mid-run.
		var withCaps = _secOn;
		_pass = 0;

		_flushTimer.Start();

		// The loop runs off the UI thread and only enqueues, leaving all tile changes to Flush on
		// the UI thread.
		_ = Task.Run(async () =>
		{
			try
			{
				await foreach (var update in _heatmapManager.WatchAsync(stocks, withCaps, token).ConfigureAwait(false))
					_pending.Enqueue(update);
			}
			catch (OperationCanceledException ex) { Logger.LogCancelled(ex, nameof(StartWatch)); }
			catch (Exception ex)
			{
				Logger.LogCaught(ex, LogLevel.Warning, nameof(StartWatch));
				// Skipped if the watch was cancelled before the post ran, so a stopped pass does
				// not show a late error.
				Dispatcher.UIThread.Post(() => { if (!token.IsCancellationRequested) ErrorMessage = ex.ToUserMessage(); });
			}
		}, CancellationToken.None);
	}

	private void StopWatch()
	{
		if (_watch is null) return;

		_watch.Cancel();
		_watch.Dispose();
		_watch = null;
		_flushTimer.Stop();

		// Drains what is still queued before clearing the streamed flags; with _watch already
		// null, Flush leaves the status text to the line below.
		Flush();

		foreach (var tile in _tiles.Values)
			tile.IsStreamed = false;
		_streamed = 0;

		StatusText = IsConnected ? "Paused while hidden." : "Paused: not connected.";
		Revision++;
	}

	/// <summary>Turning SEC off clears the shares outstanding; a running watch restarts with the new setting.</summary>
	public void SetSourceSelected(string id, bool selected)
	{
		// Only the "sec" id can be toggled; other ids and unchanged states are ignored.
		if (id != "sec" || selected == _secOn) return;

		SetSecOn(selected);

		// A running watch restarts so the new setting reaches the manager; otherwise the next
		// StartWatch picks it up.
		if (_watch is not null && IsStreaming)
			StartWatch(StreamsToken);
	}

	public void LoadState(WidgetPlacementDto placement)
	{
		var on = WidgetSourceHelpers.LoadSelection(Sources, placement.Sources, WidgetSourceMode.Multiple, AllSourceIds).Contains("sec");
		if (on != _secOn)
			SetSourceSelected("sec", on);
	}

	public void SaveState(WidgetPlacementDto placement) => placement.Sources = WidgetSourceHelpers.SaveSelection(SelectedSources, AllSourceIds);

	private static IReadOnlyList<string> AllSourceIds => ["ibkr", "sec"];

	private void SetSecOn(bool on)
	{
		_secOn = on;

		foreach (var tile in _tiles.Values)
		{
			tile.SizeByMarketCap = on;
			if (!on) tile.SharesOutstanding = null;
		}

		var rebuilt = new List<HeatmapTile>();
		// Rebuilt without a weight check because changing the sizing mode can change every weight.
		rebuilt.AddRange(_tiles.Values.Where(x => x.Weight > 0));
		Tiles = rebuilt;

		Revision++;
		SourcesChanged?.Invoke();
	}

	/// <summary>Moves the updates queued since the last tick into the tile model, then raises one change for the whole
	/// batch.</summary>
	public void Flush()
	{
		var changed = false;
		var weightChanged = false;

		while (_pending.TryDequeue(out var update))
		{
			switch (update.Kind)
			{
				case HeatmapUpdateKind.Shares:
					// Share updates still queued from a pass that began with SEC on are ignored
					// once it is off.
					if (!_secOn || !_tiles.TryGetValue(update.ConId, out var cap)) continue;

					var capWeight = cap.Weight;
					cap.SharesOutstanding = update.SharesOutstanding;
					// Compares the weight before and after, so the list is rebuilt only when a
					// weight really moved.
					weightChanged |= cap.Weight != capWeight;
					changed = true;
					break;

				case HeatmapUpdateKind.Quote:
					if (!_tiles.TryGetValue(update.ConId, out var tile))
						continue;

					var weight = tile.Weight;
					tile.Last = update.Last;
					tile.Close = update.Close;
					tile.IsStreamed = update.IsStreamed;
					tile.UpdatedText = _displayTime.Format(update.At, "HH:mm:ss");
					weightChanged |= tile.Weight != weight;
					changed = true;

					// Only non-streamed quotes count toward the pass progress; streamed ones come
					// from live data.
					if (!update.IsStreamed) _passRead++;
					break;

				case HeatmapUpdateKind.PassStarted:
					_pass = update.Pass;
					_passTotal = update.PassCount;
					_passRead = 0;
					_streamed = update.Streamed;
					break;

				case HeatmapUpdateKind.PassFinished:
					_lastCompleted = update;
					_streamed = update.Streamed;
					break;
			}
		}

		if (weightChanged)
		{
			var rebuilt = new List<HeatmapTile>();
			rebuilt.AddRange(_tiles.Values.Where(x => x.Weight > 0));
			Tiles = rebuilt;
		}

		if (changed) Revision++;
		if (_watch is not null) ShowProgress();
	}

	private void ShowProgress()
	{
		var title = HeatmapHelpers.GetTitle(Universe);
		var streamed = _streamed > 0 ? $" · {_streamed} live" : "";

		// Example: pass 2, 37 of 50 read, 4 live gives "pass 2: 37 / 50 · 4 live". Math.Min keeps
		// the read count from passing the total.
		StatusText = _pass == 0
			? $"{title} · {Tiles.Count} / {_tiles.Count} stocks · starting…"
			: $"{title} · {Tiles.Count} / {_tiles.Count} stocks · pass {_pass}: {Math.Min(_passRead, _passTotal)} / {_passTotal}{streamed}";

		var pass = _lastCompleted;
		if (pass is null)
		{
			FreshnessText = _pass > 0 ? "First pass running…" : null;
			return;
		}

		// Measured against the injected TimeProvider, so the age can be controlled in tests.
		var age = _timeProvider.GetUtcNow() - pass.At;
		FreshnessText = $"Updated {_displayTime.Format(pass.At, "HH:mm:ss")} · {FormatSpan(age)} ago · pass took {FormatSpan(pass.PassDuration)}";
	}

	/// <summary>
	/// Under a minute, whole seconds clamped at 0 for negative spans; otherwise, for example, 125 s
	/// becomes "2 min 5 s".
	/// </summary>
	private static string FormatSpan(TimeSpan span) =>
		span.TotalSeconds < 60 ? $"{Math.Max(0, (int)span.TotalSeconds)} s" : $"{(int)span.TotalMinutes} min {span.Seconds} s";

	private void OnContractReceived(ContractDto contract)
	{
		// A contract without a tile clears the selection, because GetValueOrDefault gives null.
		Selected = _tiles.GetValueOrDefault(contract.ConId);
		Revision++;
	}

	public override void Dispose()
	{
		Link.Dispose();
		// Cancels any background watch and stops the flush timer before the base class is
		// disposed.
		StopWatch();
		base.Dispose();
	}

	private sealed class UiProgress(HeatmapViewModel owner, string title, CancellationToken load) : IProgress<HeatmapProgressDto>
	{
		public void Report(HeatmapProgressDto value)
		{
			Dispatcher.UIThread.Post(() =>
			{
				// Post runs later, so reports that arrive after the load was cancelled or finished
				// are dropped rather than overwriting the status.
				if (!load.IsCancellationRequested && owner._isLoading)
					owner.StatusText = $"Loading {title} · {value.Done} / {value.Total}";
			});
		}
	}
}
