using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Charts;
using CYRINO.Contracts.Requests.Orders;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// Loads bars for the committed contract and keeps the last one filling in live.
/// <see cref="Bars"/>, <see cref="IsIntraday"/>, <see cref="BarStyle"/>, <see cref="LastPrice"/>,
/// <see cref="Footprint"/> and <see cref="FootprintVersion"/> form the state the view binds.
/// </summary>
public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ITickerDropTarget, IWidgetSources
{
	/// <summary>
	/// Loads the footprint columns over <paramref name="request"/>'s range and keeps them abreast of live trades and
	/// new bars. Does nothing unless the style uses footprints, the broker has historical trades, and the request is
	/// intraday. A broker that can tell which side each trade hit supplies the sides; otherwise they're assigned
	/// with the tick rule, and the status line notes it.
	/// </summary>
	private async Task LoadFootprintAsync(GetBarsRequest request, CancellationToken loadToken)
	{
		// Any earlier footprint load is stopped first, so a style or contract change never leaves
		// two loads feeding the same chart.
		StopFootprint();

		if (!FootprintHelpers.UsesTrades(BarStyle) || !Supports(BrokerCapabilities.TradeTape) || loadToken.IsCancellationRequested)
		{
			return;
		}

		var contract = request.Contract;
		// The first failing condition wins, so the status line shows one reason only; null means
		// the footprint can load.
		_footprintUnavailable = !ChartTimeframeHelpers.IsIntraday(request.Timeframe) ? "intraday timeframes only" :
				contract.SecurityType == "CASH" ? "forex has no trades" :
				!IsConnected ? "not connected" :
				Bars.Count == 0 ? "no bars" :
				null;
		if (_footprintUnavailable is not null)
		{
			_status.Rebuild();
			return;
		}

		// Linked to the bars load so a new bars request also cancels this footprint's tick lookup,
		// trade stream and backfill.
		var footprintLoad = CancellationTokenSource.CreateLinkedTokenSource(loadToken);
		_footprintLoad = footprintLoad;
		var cancellationToken = footprintLoad.Token;
		double tickSize;
		try
		{
			tickSize = await _footprintManager.GetTickSizeAsync(contract, cancellationToken);
		}
		catch (Exception ex) when (cancellationToken.IsCancellationRequested)
		{
			LogHelpers.LogCancelled(Logger, ex);
			return;
		}
		catch (Exception ex)
		{
			LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
			// Any other failure falls back to the nominal tick size so the columns still build
			// instead of the load ending.
			tickSize = FootprintHelpers.GetTickSize(0);
		}

		// The tick lookup can finish after cancellation without throwing, so the token is checked
		// again before building.
		if (cancellationToken.IsCancellationRequested)
		{
			return;
		}

		var now = _timeProvider.GetUtcNow();
		// Truncated to the whole second, e.g. 10:15:42.731 becomes 10:15:42.000, so the columns
		// start on a second boundary.
		var validFrom = new DateTimeOffset(now.UtcTicks - (now.UtcTicks % TimeSpan.TicksPerSecond), TimeSpan.Zero);

		// Declared before assignment so the change callback can capture the instance and compare
		// it with the current Footprint.
		ChartFootprint? footprint = null;
		footprint = new ChartFootprint(request.Timeframe, tickSize, validFrom,
				FootprintHelpers.GetSessionStart(Bars, DisplayTime.Zone) ?? validFrom,
				() => _live?.Bars ?? Bars,
				_timeProvider, () =>
				{
					// A replaced footprint may still raise changes from its stream or backfill;
					// those must not bump the version or rebuild the status.
					if (!ReferenceEquals(Footprint, footprint))
					{
						return;
					}

					FootprintVersion++;
					_status.Rebuild();
				});

		Footprint = footprint;
		_footprintRequest = request;
		// A visible range the view reported before this footprint existed is applied now, so the
		// columns on screen build first.
		if (_footprintVisible is { } visible)
		{
			_ = footprint.SetVisible(visible.From, visible.To);
		}

		_status.Rebuild();

		// The live stream runs beside the backfill rather than after it, so trades arriving during
		// paging aren't missed; the same token stops both.
		_ = Task.Run(() => StreamFootprintTradesAsync(contract, footprint, cancellationToken), CancellationToken.None);

		await BackfillFootprintAsync(request, footprint, cancellationToken);
	}

	/// <summary>
	/// The view calls this whenever the user scrolls, zooms or autoscales the chart; <paramref name="from"/>..<paramref name="to"/>
	/// is the visible time range, and the footprints over it turn back on screen (built and loaded).
	/// </summary>
	public void ShowFootprintBars(DateTimeOffset from, DateTimeOffset to)
	{
		_footprintVisible = (from, to);
		// SetVisible returning false means nothing newly needs building, so no backfill pass or
		// status rebuild is started.
		if (Footprint is not { } footprint || !footprint.SetVisible(from, to))
		{
			return;
		}

		// A scroll can need older columns after a backfill has ended; it restarts paging with the
		// load's token so a new load still cancels it.
		if (_footprintRequest is { } request && _footprintLoad is { } load)
		{
			_ = BackfillFootprintAsync(request, footprint, load.Token);
		}

		_status.Rebuild();
	}

	/// <summary>
	/// Pages back through the recorded days and the broker's history, prepending older columns until the trades run
	/// out or every column built so far has them. One pass at a time per footprint.
	/// </summary>
	private async Task BackfillFootprintAsync(GetBarsRequest request, ChartFootprint footprint, CancellationToken cancellationToken)
	{
		// Only one paging pass runs per footprint; a second call while one is running returns at
		// once and leaves the running pass to finish.
		if (ReferenceEquals(_footprintPaging, footprint) || cancellationToken.IsCancellationRequested)
		{
			return;
		}

		_footprintPaging = footprint;
		try
		{
			for (; ; )
			{
				// Recorded days are used before the broker's history, which is paged only once
				// they are exhausted.
				if (footprint.GetNextRecordedDay() is { } recordedDay)
				{
					await AddRecordedFootprintDayAsync(request.Contract, footprint, recordedDay, cancellationToken);
					if (cancellationToken.IsCancellationRequested)
					{
						return;
					}

					continue;
				}

				// A null page end means the columns are complete or the trades have run out, which
				// ends the pass.
				if (footprint.GetNextPageEnd() is not { } before)
				{
					break;
				}

				var trades = await _footprintManager.GetTradesAsync(new GetFootprintTradesRequest { Contract = request.Contract, Before = before }, cancellationToken);
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				// The page's end is passed with its trades so the footprint knows which span the
				// page covered, even when it held no trades.
				footprint.AddPage(trades, before);
			}
		}
		catch (Exception ex) when (cancellationToken.IsCancellationRequested)
		{
			LogHelpers.LogCancelled(Logger, ex);
			return;
		}
		catch (Exception ex)
		{
			// History failures are shown as information, not errors; the columns already built
			// stay, and StopBackfill ends further paging.
			_messageLogManager.Add(MessageSeverity.Information, nameof(Chart), ContractHelpers.GetDisplayName(request.Contract) + ": footprint history unavailable (" +
					ErrorMessageHelpers.ToUserMessage(ex) + ")", ex);
			footprint.StopBackfill();
		}
		finally
		{
			// Clear the marker only if it's still this footprint's, so a newer footprint's running
			// pass isn't marked as finished.
			if (ReferenceEquals(_footprintPaging, footprint))
			{
				_footprintPaging = null;
			}
		}

		// The status is rebuilt only for the footprint still shown; a replaced one must not
		// overwrite the current note.
		if (ReferenceEquals(Footprint, footprint))
		{
			_status.Rebuild();
		}
	}

	private async Task AddRecordedFootprintDayAsync(ContractDto contract, ChartFootprint footprint,
			DateTimeOffset day, CancellationToken cancellationToken)
	{
		IReadOnlyList<FootprintTapeRangeDto> ranges;
		try
		{
			ranges = await _footprintManager.GetRecordedTradesAsync(contract, day, day.AddDays(1), cancellationToken);
		}
		catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
		{
			LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
			ranges = [];
		}

		// Registers the day with no trades first, so a day with no recorded ranges still counts as
		// done and isn't requested again.
		footprint.AddRecorded(day, []);
		foreach (var range in ranges)
		{
			foreach (var slice in FootprintTapeHelpers.Slice(range, 1000))
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				// Slices are added one at a time, yielding to the UI thread at background priority
				// after each, so a large day doesn't freeze the chart.
				footprint.AddRecorded(day, [slice]);
				await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => { }, Avalonia.Threading.DispatcherPriority.Background);
			}
		}
	}

	/// <summary>
	/// The status line's footprint note: how far the columns go back, and anything impaired (an unavailable
	/// footprint, live trades, or exact sides).
	/// </summary>
	private string GetFootprintStatus()
	{
		if (!FootprintHelpers.UsesTrades(BarStyle))
		{
			return string.Empty;
		}

		// Both styles share this code; only the word in the note differs.
		var mode = BarStyle == ChartBarStyle.VolumeProfile ? "profile" : "footprint";
		if (_footprintUnavailable is not null)
		{
			return " · " + mode + ": " + _footprintUnavailable;
		}

		if (Footprint is not { } footprint)
		{
			return string.Empty;
		}

		var completeFrom = footprint.GetCompleteFrom();
		var (loadedBars, totalBars) = footprint.GetVisibleProgress();
		string footprintState;
		// When no pass is running or paging has ended, the note shows coverage only: none when it
		// reaches the session start, otherwise its start time, or "partial".
		if (!ReferenceEquals(_footprintPaging, footprint) || footprint.GetNextPageEnd() is null)
		{
			footprintState = completeFrom is { } recordedComplete && recordedComplete <= footprint.SessionStart
					? " · " + mode
					: completeFrom is { } recordedCoverage
							? " · " + mode + " from " + DisplayTime.FormatDayTime(recordedCoverage, "HH:mm", "d MMM HH:mm")
							: " · " + mode + " partial";
		}
		else if (loadedBars < totalBars)
		{
			// While paging, the columns on screen are reported first since they are the ones the
			// user sees building.
			footprintState = $" · {mode} loading… {loadedBars}/{totalBars} bars on screen complete";
		}
		else if (completeFrom is { } coverage)
		{
			footprintState = $" · {mode} from {DisplayTime.FormatDayTime(coverage, "HH:mm", "d MMM HH:mm")}, loading…";
		}
		else
		{
			footprintState = $" · {mode} loading…";
		}

		var status = footprintState;
		// A live-stream failure outranks a quotes failure, so only one caveat is shown.
		if (_footprintLiveError is not null)
		{
			status += " (not live: " + _footprintLiveError + ")";
		}
		else if (_footprintQuotesError is not null)
		{
			status += " (sides by tick rule)";
		}

		return status;
	}

	/// <summary>
	/// Applies the settings document's imbalance figure, clamped to 110%–1000%.
	/// </summary>
	private void ApplyFootprintSettings(int imbalancePercent)
	{
		// E.g. 300 becomes 3.0; 50 is raised to 1.1 and 5000 lowered to 10.0.
		FootprintImbalanceRatio = Math.Clamp(imbalancePercent, 110, 1000) / 100.0;
	}

	/// <summary>
	/// What the chart draws as open orders: the loaded commodity's resting orders and its position's protection
	/// prices (stop-loss and take-profit) as their own lines.
	/// </summary>
	[ObservableProperty]
	public partial IReadOnlyList<ChartOrderLineDto> OrderLines { get; set; } = [];

	/// <summary>
	/// The loaded commodity's tick size, for rounding dragged prices onto the ladder; nominal until it's known.
	/// </summary>
	[ObservableProperty]
	public partial double OrderTickSize { get; set; } = FootprintHelpers.DefaultTickSize;

	/// <summary>
	/// The confirmation prompt while a dragged line awaits an answer; null otherwise.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsConfirmingOrderMove))]
	public partial string? OrderMovePrompt { get; private set; }

	/// <summary>
	/// Whether a dragged line is awaiting confirmation, which dims the chart behind it.
	/// </summary>
	public bool IsConfirmingOrderMove => OrderMovePrompt is not null;

	/// <summary>
	/// True while the modified order is out at the broker and its answer isn't in yet; both buttons rest until then.
	/// </summary>
	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(ConfirmOrderMoveCommand), nameof(RevertOrderMoveCommand))]
	public partial bool IsSendingOrderMove { get; private set; }

	/// <summary>
	/// Asks for confirmation of a line dropped at <paramref name="price"/>: an order's new limit, or a position's new
	/// stop-loss or take-profit. Ignored while another drag awaits its answer.
	/// </summary>
	public void RequestOrderMove(string lineId, double price)
	{
		// Only one drag can await an answer; a second drop is ignored rather than replacing the
		// pending prompt.
		if (_pendingMove is not null)
		{
			return;
		}

		var line = OrderLines.FirstOrDefault(x => x.Id == lineId);
		// Protection lines belong to positions, not orders, so they go their own way before the
		// order lookup.
		if (line is { IsProtection: true })
		{
			RequestProtectionMove(line, price);
			return;
		}

		if (line is null || FindOrder(lineId) is not { } order)
		{
			return;
		}

		if (!line.CanMove)
		{
			ErrorMessage = line.MoveBlockedReason;
			return;
		}

		// A non-positive price or the current limit isn't a change, so nothing is prompted.
		if (price <= 0 || price == order.LimitPrice)
		{
			return;
		}

		ErrorMessage = null;
		// Order moves carry no position or protection values; the position fields stay null.
		_pendingMove = new PendingOrderMove(order, lineId, price, false, 0, null, null, null, false);
		OrderMovePrompt = OrderHelpers.DescribeModification(order, price);
		UpdateOrderLines();
	}

	private void RequestProtectionMove(ChartOrderLineDto line, double price)
	{
		if (!_positions.TryGetValue(line.PositionKey, out var position))
		{
			return;
		}

		if (!line.CanMove)
		{
			ErrorMessage = line.MoveBlockedReason;
			return;
		}

		var current = line.IsStopLoss ? position.StopLoss : position.TakeProfit;
		if (price <= 0 || price == current)
		{
			return;
		}

		// Both triggers are computed here so the request sends the undragged one unchanged.
		var (stopLoss, takeProfit) = ChartOrderHelpers.GetMovedProtection(position, line.IsStopLoss, price);
		ErrorMessage = null;
		_pendingMove = new PendingOrderMove(null, line.Id, price, false, 0, position, stopLoss, takeProfit, line.IsStopLoss);
		OrderMovePrompt = "Change " + PositionProtectionHelpers.Describe(position, stopLoss, takeProfit);
		UpdateOrderLines();
	}

	/// <summary>
	/// Drops the pending drag, unless it's already sent or being sent.
	/// </summary>
	/// <returns>Whether there was a drag to drop.</returns>
	public bool CancelOrderMove()
	{
		// A sent move waits for the broker's confirmation in the order or position readings and
		// can't be reverted here.
		if (_pendingMove is not { IsSent: false } || IsSendingOrderMove)
		{
			return false;
		}

		ClearOrderMove();
		return true;
	}

	/// <summary>
	/// Both answers rest while the modification is being sent.
	/// </summary>
	private bool CanAnswerOrderMove() => !IsSendingOrderMove;

	[RelayCommand(CanExecute = nameof(CanAnswerOrderMove))]
	private void RevertOrderMove()
	{
		_ = CancelOrderMove();
	}

	/// <summary>
	/// Sends the dragged order's new limit price (or the dragged protection trigger) to the broker and logs the
	/// answer; on failure shows the error and drops the drag.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanAnswerOrderMove))]
	private async Task ConfirmOrderMoveAsync()
	{
		// Guards against a repeated confirm, such as a double click, before the command's
		// CanExecute updates.
		if (_pendingMove is not { IsSent: false } move || IsSendingOrderMove)
		{
			return;
		}

		if (move.Position is not null)
		{
			await SendProtectionMoveAsync(move);
			return;
		}

		IsSendingOrderMove = true;
		try
		{
			await _orderManager.ModifyOrderAsync(new() { Order = move.Order!, LimitPrice = (decimal)move.Price });
			_messageLogManager.Add(MessageSeverity.Information, "Orders", "New limit price sent for order " + move.Order!.OrderId + ": " +
					OrderHelpers.DescribeModification(move.Order, move.Price));
			// The move may have been dropped or replaced while awaiting the broker, so only the
			// same move is marked sent.
			if (_pendingMove == move)
			{
				// Kept as sent rather than cleared, so the line stays at the new price until the
				// readings show it.
				_pendingMove = move with { IsSent = true };
				OrderMovePrompt = null;
			}
		}
		catch (Exception ex)
		{
			var message = ErrorMessageHelpers.ToUserMessage(ex);
			// Broker and bad-request rejections name the order; other errors are shown as their
			// message alone.
			ErrorMessage = ex is BrokerRequestException or DrabeTiaBadRequestException ? $"Order {move.Order!.OrderId} not changed: {message}" : message;
			_messageLogManager.Add(MessageSeverity.Error, "Orders", $"New limit price for order {move.Order!.OrderId} ({OrderHelpers.FormatPrice(move.Price)}): {ErrorMessage}", ex);
			if (_pendingMove == move)
			{
				ClearOrderMove();
			}
		}
		finally
		{
			IsSendingOrderMove = false;
		}
	}

	/// <summary>
	/// Sends the dragged protection line's new trigger with the position's other trigger unchanged.
	/// </summary>
	private async Task SendProtectionMoveAsync(PendingOrderMove move)
	{
		var position = move.Position!;
		var description = PositionProtectionHelpers.Describe(position, move.StopLoss, move.TakeProfit);
		IsSendingOrderMove = true;
		try
		{
			await _orderManager.ModifyPositionProtectionAsync(new() { Position = position, StopLoss = move.StopLoss, TakeProfit = move.TakeProfit });
			_messageLogManager.Add(MessageSeverity.Information, "Orders", "Sent: " + description);
			if (_pendingMove == move)
			{
				_pendingMove = move with { IsSent = true };
				OrderMovePrompt = null;
			}
		}
		catch (Exception ex)
		{
			var message = ErrorMessageHelpers.ToUserMessage(ex);
			ErrorMessage = ex is BrokerRequestException or DrabeTiaBadRequestException ? $"{position.Symbol} not changed: {message}" : message;
			_messageLogManager.Add(MessageSeverity.Error, "Orders", "Not sent (" + description + "): " + ErrorMessage, ex);
			if (_pendingMove == move)
			{
				ClearOrderMove();
			}
		}
		finally
		{
			IsSendingOrderMove = false;
		}
	}

	/// <summary>
	/// Checks a dragged protection line against the refreshed positions: a sent one ends once the new trigger shows
	/// (allowing one stale reading), an unsent one is dropped if its position closed or its triggers changed
	/// meanwhile.
	/// </summary>
	private void OnPositionLinesChanged()
	{
		if (_disposed)
		{
			return;
		}

		if (_pendingMove is { Position: { } movedPosition } move)
		{
			_positions.TryGetValue(PositionHelpers.GetKey(movedPosition), out var position);
			var protection = move.MovesStopLoss ? position?.StopLoss : position?.TakeProfit;
			if (move.IsSent)
			{
				// A sent move survives one reading that still shows the old trigger, then ends on
				// the next reading whatever it shows.
				_pendingMove = position is not null && protection != move.Price && move.ReadingsSinceSent <= 0
						? move with { ReadingsSinceSent = move.ReadingsSinceSent + 1 }
						: null;
			}
			else if (position is null)
			{
				ClearOrderMove();
				ErrorMessage = OrderValidationCodes.OrderNoLongerOpen.GetValidationMessage();
			}
			else if ((position.StopLoss != movedPosition.StopLoss || position.TakeProfit != movedPosition.TakeProfit) && !IsSendingOrderMove)
			{
				ClearOrderMove();
				ErrorMessage = position.Symbol + "'s stop-loss or take-profit changed meanwhile; drag its line again.";
			}
		}

		UpdateOrderLines();
	}

	/// <summary>
	/// The same for orders: a sent move ends once the order rests at the new price (allowing one stale reading); an
	/// unsent one is dropped if its order is gone, done, or changed meanwhile.
	/// </summary>
	private void OnOpenOrdersChanged()
	{
		if (_disposed)
		{
			return;
		}

		if (_pendingMove is { Position: null } move)
		{
			var order = FindOrder(move.LineId);
			if (move.IsSent)
			{
				_pendingMove = order is not null && order.LimitPrice != move.Price && move.ReadingsSinceSent <= 0
						? move with { ReadingsSinceSent = move.ReadingsSinceSent + 1 }
						: null;
			}
			else if (order is null || OrderHelpers.IsDone(order.StatusKind))
			{
				ClearOrderMove();
				ErrorMessage = OrderValidationCodes.OrderNoLongerOpen.GetValidationMessage();
			}
			else if (order.LimitPrice != move.Order?.LimitPrice && !IsSendingOrderMove)
			{
				ClearOrderMove();
				ErrorMessage = $"Order {order.OrderId} changed meanwhile; drag its line again.";
			}
		}

		UpdateOrderLines();
	}

	private void ClearOrderMove()
	{
		_pendingMove = null;
		OrderMovePrompt = null;
		UpdateOrderLines();
	}

	private void ResetOrderLines()
	{
		// Sent or sending moves stay pending so their lines remain at the new price until the
		// readings confirm it.
		if (_pendingMove is { IsSent: false } && !IsSendingOrderMove)
		{
			_pendingMove = null;
			OrderMovePrompt = null;
		}

		UpdateOrderLines();
	}

	private void UpdateOrderLines()
	{
		var instrumentId = _contract is null ? string.Empty : ContractHelpers.GetInstrumentId(_contract);
		var account = _accountStore.SelectedAccount;
		(string Id, double Price)? pending = _pendingMove is { } move ? (move.LineId, move.Price) : null;
		OrderLines = [.. ChartOrderHelpers.GetOrderLines(_openOrders.Orders, instrumentId, account, _orderManager.GetModifyBlockReason, pending),
			.. ChartOrderHelpers.GetProtectionLines(_positions.Values, instrumentId, account, Capabilities, pending)];
		if (instrumentId.Length > 0)
		{
			LoadOrderTick(_contract);
		}
	}

	private void LoadOrderTick(ContractDto contract)
	{
		// Same instrument: the known tick size is kept, and no second lookup starts.
		if (_orderTickInstrumentId == ContractHelpers.GetInstrumentId(contract))
		{
			return;
		}

		_orderTickInstrumentId = ContractHelpers.GetInstrumentId(contract);
		// A nominal tick until the lookup returns, so prices aren't rounded on the previous
		// instrument's ladder.
		OrderTickSize = 0.01;
		_ = LoadOrderTickAsync(contract);
	}

	private async Task LoadOrderTickAsync(ContractDto contract)
	{
		double tickSize;
		try
		{
			tickSize = await _footprintManager.GetTickSizeAsync(contract);
		}
		catch (Exception ex)
		{
			LogHelpers.LogCaught(Logger, ex, LogLevel.Warning);
			// Clearing the id lets the next load of this contract retry the lookup.
			_orderTickInstrumentId = string.Empty;
			return;
		}

		// The contract may have changed while the lookup ran; a late answer for another instrument
		// is discarded.
		if (!_disposed && ContractHelpers.HasSameInstrumentId(_contract, contract))
		{
			OrderTickSize = tickSize;
		}
	}

	/// <summary>
	/// The new-order draft for a chart click's price; null while disconnected.
	/// </summary>
	public OrderDraftDto? GetClickOrder(OrderAction action, double? price)
	{
		return !IsConnected ? null : ChartOrderHelpers.GetClickOrderDraft(
					_contract, _accountStore.SelectedAccount, action, price, LastPrice, OrderTickSize, Capabilities);
	}

	/// <summary>
	/// The menu item's caption for the clicked price, pricing the order the way the ticket would price it as drafted.
	/// </summary>
	public string GetClickOrderLabel(OrderAction action, double? price)
	{
		// Without a positive click price and a positive last price, the order type can't be
		// priced, so the caption is just the side.
		if (price is not { } actual || actual <= 0 || LastPrice is not { } last || last <= 0)
		{
			return action == OrderAction.Buy ? "Buy" : "Sell";
		}

		return ChartOrderHelpers.GetClickOrderLabel(action, ChartOrderHelpers.GetClickOrderType(action, actual, last),
				actual, OrderTickSize);
	}

	/// <summary>
	/// Opens a new-order ticket for a chart click's price.
	/// </summary>
	public void OpenClickOrder(OrderAction action, double? price)
	{
		if (GetClickOrder(action, price) is { } draft)
		{
			_orderTicketNavigator.Open(draft);
		}
	}

	/// <summary>
	/// Whether the line belongs to an order the menu can modify or cancel.
	/// </summary>
	public bool CanEditOrder(string lineId)
	{
		return GetEditableOrder(lineId) is not null;
	}
}
