using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Exceptions;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.ChartDrawings;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel
{
	/// <summary>
	/// Arm a drawing tool for the next drawing; the same tool again disarms it, and Esc puts the
	/// tool (or the pending confirmation, or the selection) back down.
	/// </summary>
	[RelayCommand]
	public void SelectDrawingTool(ChartDrawingToolItem? item)
	{
		var kind = item?.Kind;
		// The kind is read before the guard, but nothing changes unless drawing mode is on and the
		// item is a real tool.
		if (item == null || !item.IsTool || !IsDrawingMode) return;

		// Arming the tool that is already armed, or any tool while there is nothing to draw on,
		// leaves no tool armed. A tool item with a null kind (the cursor) always disarms.
		ActiveDrawingKind = kind != null && kind != ActiveDrawingKind && CanDraw
			? item.Kind
			: null;
	}

	/// <summary>Stop drawing unless the keep-drawing toggle holds the tool armed.</summary>
	public void EndDrawingTool()
	{
		if (!KeepDrawingTool)
			ActiveDrawingKind = null;
	}

	/// <summary>A drawing can only be placed while there is a chart with bars to draw on.</summary>
	public bool CanDraw => _contract != null && Bars.Count > 0;

	/// <summary>Save a drawing of this symbol.</summary>
	public ChartDrawingDto? AddDrawing(ChartDrawingKind kind, IReadOnlyList<ChartDrawingPointDto> points, string? text = null)
	{
		// The tool is put down before the checks, so a failed or refused save still ends a
		// one-shot drawing.
		EndDrawingTool();

		var contract = _contract;
		if (contract == null || !CanDraw) return null;

		try
		{
			var created = _chartDrawingManager.Create(new CreateChartDrawingRequest
			{
				Broker = contract.Broker!,
				InstrumentKey = contract.InstrumentKey!,
				ConId = contract.ConId,
				Kind = kind,
				Points = points.ToList(),
				Text = text,
			});
			// The list is reloaded before selecting, so the selected id refers to a drawing
			// already in Drawings.
			LoadDrawings();

			// With keep-drawing on the tool stays armed and the new drawing is not selected, so
			// the next click starts another drawing rather than editing this one.
			if (!ActiveDrawingKind.HasValue)
				SelectedDrawingId = created.Id;

			return created;
		}
		catch (DrabeTiaBadRequestException exc)
		{
			Logger.LogCaught(exc, LogLevel.Information, "AddDrawing");
			ErrorMessage = ErrorMessageHelpers.ToUserMessage(exc);
			return null;
		}
	}

	/// <summary>Save a drawing's edited shape/text.</summary>
	public void UpdateDrawing(string id, IReadOnlyList<ChartDrawingPointDto> points, string? text = null)
	{
		try
		{
			_chartDrawingManager.Update(new UpdateChartDrawingRequest
			{
				Id = id,
				Points = points.ToList(),
				Text = text
			});
		}
		catch (DrabeTiaBadRequestException exc)
		{
			Logger.LogCaught(exc, LogLevel.Information, "UpdateDrawing");
			ErrorMessage = ErrorMessageHelpers.ToUserMessage(exc);
		}
		finally
		{
			// Reloading in finally puts the edited drawing back to its saved shape when the update
			// is refused, as well as showing it after a save.
			LoadDrawings();
		}
	}

	/// <summary>The loaded drawing with the given id, or null.</summary>
	public ChartDrawingDto? GetDrawing(string id) => Drawings.FirstOrDefault(x => x.Id == id);

	/// <summary>
	/// Delete the selected drawing (Delete key, or the strip button).
	/// </summary>
	[RelayCommand]
	public void DeleteSelectedDrawing()
	{
		var id = SelectedDrawingId;
		// A drawing is protected both by the chart-wide lock and by its own lock; either one
		// blocks the delete.
		if (id == null || DrawingsLocked || (SelectedDrawing?.IsLocked ?? false)) return;

		// The selection is cleared before the delete so nothing keeps pointing at a drawing that
		// no longer exists.
		SelectedDrawingId = null;
		_chartDrawingManager.Delete(id);

		LoadDrawings();
	}

	/// <summary>
	/// Arm the remove-all confirmation; nothing is removed until the confirmation is accepted.
	/// </summary>
	[RelayCommand]
	public void AskRemoveAllDrawings()
	{
		if (HasDrawings) IsConfirmingRemoveAllDrawings = true;
	}

	/// <summary>Remove all drawings of this symbol, as confirmed.</summary>
	[RelayCommand]
	public void ConfirmRemoveAllDrawings()
	{
		// The confirmation and selection are cleared even when there is no chart, so the prompt
		// never stays open.
		IsConfirmingRemoveAllDrawings = false;
		SelectedDrawingId = null;
		var contract = _contract;
		if (contract != null) _chartDrawingManager.DeleteAll(ContractHelpers.GetInstrumentId(contract));

		LoadDrawings();
	}

	/// <summary>Back out of the remove-all confirmation without removing anything.</summary>
	[RelayCommand]
	public void CancelRemoveAllDrawings() => IsConfirmingRemoveAllDrawings = false;

	/// <summary>Toggle whether this symbol's drawings are locked (no selecting/moving/deleting).</summary>
	[RelayCommand]
	public void ToggleDrawingsLocked() => DrawingsLocked = !DrawingsLocked;

	/// <summary>Toggle whether this symbol's drawings are hidden.</summary>
	[RelayCommand]
	public void ToggleDrawingsHidden() => DrawingsHidden = !DrawingsHidden;

	/// <summary>Toggle whether points snap to the bar's OHLC values.</summary>
	[RelayCommand]
	public void ToggleDrawingMagnet() => DrawingMagnet = !DrawingMagnet;

	/// <summary>Toggle whether the drawing tools stay armed for several drawings (Esc puts one down).</summary>
	[RelayCommand]
	public void ToggleKeepDrawingTool() => KeepDrawingTool = !KeepDrawingTool;

	/// <summary>Undo the last drawing change of this symbol (Ctrl+Z).</summary>
	[RelayCommand]
	public void UndoDrawing() => StepDrawingHistory(true);

	/// <summary>Redo this chart's last undone drawing change (Ctrl+Y).</summary>
	[RelayCommand]
	public void RedoDrawing() => StepDrawingHistory(false);

	private void StepDrawingHistory(bool undo)
	{
		var contract = _contract;
		if (contract == null) return;

		// Undo or redo closes a pending remove-all prompt, which could otherwise be confirmed
		// against a different set of drawings.
		IsConfirmingRemoveAllDrawings = false;

		var instrumentId = ContractHelpers.GetInstrumentId(contract);
		var changed = undo
			? _chartDrawingManager.Undo(instrumentId)
			: _chartDrawingManager.Redo(instrumentId);

		// The manager reports whether anything changed; with nothing left to undo or redo no
		// reload is done.
		if (changed) LoadDrawings();
	}

	/// <summary>
	/// Step down from the innermost drawing state (tool, confirmation, selection), for the
	/// focused chart's Esc handling.
	/// </summary>
	private bool CancelDrawingTool()
	{
		// Esc steps down one level per press, innermost first: armed tool, then the remove-all
		// prompt, then the selection. The return value tells the caller whether Esc was used.
		if (ActiveDrawingKind.HasValue)
		{
			ActiveDrawingKind = null;
			return true;
		}

		if (IsConfirmingRemoveAllDrawings)
		{
			IsConfirmingRemoveAllDrawings = false;
			return true;
		}

		if (SelectedDrawingId != null)
		{
			SelectedDrawingId = null;
			return true;
		}

		return false;
	}

	/// <summary>
	/// The drawing service reloaded this symbol (a change made elsewhere) - refresh on the UI
	/// thread, coalesced into one reload per burst.
	/// </summary>
	private void OnDrawingsChangedElsewhere()
	{
		// Only the first call in a burst posts a reload; later calls see the flag already set and
		// return, so many change notices collapse into one LoadDrawings on the UI thread.
		if (Interlocked.Exchange(ref _drawingsQueued, 1) == 0)
			Dispatcher.UIThread.Post(() =>
			{
				// The flag is cleared before reloading, so a change that lands during this reload
				// posts a fresh one instead of being dropped.
				Interlocked.Exchange(ref _drawingsQueued, 0);
				// The post can run after the view model is disposed; the check stops a reload
				// against a torn-down chart.
				if (!_disposed) LoadDrawings();
			});
	}

	/// <summary>Reload this symbol's drawings from the drawing service.</summary>
	private void LoadDrawings()
	{
		var contract = _contract;
		// Without a chart the list is emptied rather than kept, so drawings of a previous symbol
		// are not shown.
		Drawings = contract == null
			? Array.Empty<ChartDrawingDto>()
			: _chartDrawingManager.GetDrawings(ContractHelpers.GetInstrumentId(contract));
	}

	/// <summary>Enable or disable the drawing toolbox with chart availability.</summary>
	private void RefreshDrawingTools()
	{
		var canDraw = CanDraw;
		// Only real tools follow chart availability; the cursor (null kind) and the action buttons
		// keep their own enabled state.
		foreach (var item in DrawingToolItems.Where(x => x.IsTool && x.Kind != null))
			item.IsEnabled = canDraw;

		// An armed tool is put down when the chart loses its bars, so a click cannot try to place
		// a drawing with no bars.
		if (!canDraw) ActiveDrawingKind = null;

		RefreshDrawingActions();
	}

	/// <summary>Refresh the drawing action/edit buttons' availability and states from the current selection and chart.</summary>
	private void RefreshDrawingActions()
	{
		var actions = _drawingActions;
		// Returns early until CreateDrawingTools has built the action items.
		if (actions == null) return;

		var contract = _contract;
		var instrumentId = contract != null ? ContractHelpers.GetInstrumentId(contract) : null;

		// Undo and redo history is kept per instrument, so the buttons follow the current symbol.
		actions.Undo.IsEnabled = instrumentId != null && _chartDrawingManager.CanUndo(instrumentId);
		actions.Redo.IsEnabled = instrumentId != null && _chartDrawingManager.CanRedo(instrumentId);

		actions.Magnet.IsActive = DrawingMagnet;
		actions.Magnet.ToolTip = DrawingMagnet
			? "Magnet on: points snap to the bar's open, high, low or close (click to turn off)"
			: "Magnet: snap points to the bar's open, high, low or close";

		actions.Keep.IsActive = KeepDrawingTool;
		actions.Keep.ToolTip = KeepDrawingTool
			? "Keep drawing on: a tool stays armed after each drawing (Esc puts it down)"
			: "Keep drawing: keep a tool armed for several drawings";

		// Same rule as DeleteSelectedDrawing, so the button is only enabled when the delete would
		// go through.
		actions.Delete.IsEnabled = SelectedDrawingId != null && !DrawingsLocked && SelectedDrawing?.IsLocked != true;
		actions.RemoveAll.IsEnabled = HasDrawings;

		actions.Lock.IsActive = DrawingsLocked;
		actions.Lock.ToolTip = DrawingsLocked
			? "Unlock drawings: select, move and delete them again"
			: "Lock drawings: no selecting, moving or deleting them one by one";

		actions.Hide.IsActive = DrawingsHidden;
		actions.Hide.ToolTip = DrawingsHidden
			? "Show drawings"
			: "Hide drawings";
	}

	/// <summary>The drawing toolbox's sub toolbars, including the disabled actions filled in by RefreshDrawingActions.</summary>
	private List<ChartDrawingToolGroup> CreateDrawingTools()
	{
		// The cursor item (null kind) is always enabled; drawing tools need a chart with bars.
		ChartDrawingToolItem Tool(string label, string toolTip, string icon, ChartDrawingKind? kind) => new(label, toolTip, icon, SelectDrawingToolCommand, kind)
		{
			IsTool = true,
			IsActive = kind == ActiveDrawingKind,
			IsEnabled = kind == null || CanDraw,
		};

		var deleteDrawing = new ChartDrawingToolItem("Delete", "Delete the selected drawing (Delete)", "M5,7 H19 M10,7 V4 H14 V7 M7,7 L8,20 H16 L17,7 M10,11 V16 M14,11 V16", DeleteSelectedDrawingCommand, null);

		var removeAllDrawings = new ChartDrawingToolItem("Remove all", "Remove all drawings of this symbol", "M5,7 H19 M10,7 V4 H14 V7 M7,7 L8,20 H16 L17,7 M10,11 L14,16 M14,11 L10,16", AskRemoveAllDrawingsCommand, null);

		var lockDrawings = new ChartDrawingToolItem("Lock", "", "M6,11 H18 V21 H6 Z M8,11 V8 A4,4 0 0,1 16,8 V11", ToggleDrawingsLockedCommand, null);

		var hideDrawings = new ChartDrawingToolItem("Hide", "", "M2,12 C5,6 19,6 22,12 C19,18 5,18 2,12 Z M9,12 A3,3 0 1,0 15,12 A3,3 0 1,0 9,12 M4,4 L20,20", ToggleDrawingsHiddenCommand, null);

		var magnetDrawings = new ChartDrawingToolItem("Magnet", "", "M6,4 V12 A6,6 0 0,0 18,12 V4 M6,4 H10 V12 A2,2 0 0,0 14,12 V4 H18 M6,8 H10 M14,8 H18", ToggleDrawingMagnetCommand, null);

		var keepDrawing = new ChartDrawingToolItem("Keep drawing", "", "M4,20 L4,16 L14,6 L18,10 L8,20 Z M17,3 A4,4 0 0,1 21,7 M19,2 L21,3 L20,5", ToggleKeepDrawingToolCommand, null);

		var undoDrawing = new ChartDrawingToolItem("Undo", "Undo (Ctrl+Z)", "M9,14 L4,9 L9,4 M4,9 H15 A5,5 0 0,1 15,19 H11", UndoDrawingCommand, null)
		{
			IsEnabled = false,
		};

		var redoDrawing = new ChartDrawingToolItem("Redo", "Redo (Ctrl+Y)", "M15,14 L20,9 L15,4 M20,9 H9 A5,5 0 0,0 9,19 H13", RedoDrawingCommand, null)
		{
			IsEnabled = false,
		};

		// The action items are kept so RefreshDrawingActions can update their state and tooltips
		// later without rebuilding the groups.
		_drawingActions = new DrawingActions(magnetDrawings, keepDrawing, undoDrawing, redoDrawing, deleteDrawing, removeAllDrawings, lockDrawings, hideDrawings);

		List<ChartDrawingToolGroup> groups =
	[
		new([Tool("Cursor", "Cursor: select a drawing, drag it or its points to edit (Esc)", "M7,3 L7,19 L11,15 L14,21 L16,20 L13,14 L18,14 Z", null)]),
		new(
		[
			Tool("Trend line", "Trend line: click two points (or drag)", "M7.4,16.6 L16.6,7.4 M4,18 A2,2 0 1,0 8,18 A2,2 0 1,0 4,18 M16,6 A2,2 0 1,0 20,6 A2,2 0 1,0 16,6", ChartDrawingKind.TrendLine),
			Tool("Ray", "Ray: from the first point through the second, on to the edge", "M7.4,16.6 L22,2 M4,18 A2,2 0 1,0 8,18 A2,2 0 1,0 4,18 M13,11 A2,2 0 1,0 17,11 A2,2 0 1,0 13,11", ChartDrawingKind.Ray),
			Tool("Extended line", "Extended line: through two points, to both edges", "M2,22 L22,2 M6,16 A2,2 0 1,0 10,16 A2,2 0 1,0 6,16 M14,8 A2,2 0 1,0 18,8 A2,2 0 1,0 14,8", ChartDrawingKind.ExtendedLine),
			Tool("Horizontal line", "Horizontal line: click a price", "M2,12 L10,12 M14,12 L22,12 M10,12 A2,2 0 1,0 14,12 A2,2 0 1,0 10,12", ChartDrawingKind.HorizontalLine),
			Tool("Horizontal ray", "Horizontal ray: from the clicked point to the right", "M8,12 L22,12 M4,12 A2,2 0 1,0 8,12 A2,2 0 1,0 4,12", ChartDrawingKind.HorizontalRay),
			Tool("Vertical line", "Vertical line: click a time", "M12,2 L12,10 M12,14 L12,22 M10,12 A2,2 0 1,0 14,12 A2,2 0 1,0 10,12", ChartDrawingKind.VerticalLine),
			Tool("Arrow", "Arrow: click where it starts, then where it points", "M5,19 L19,5 M11,5 L19,5 L19,13", ChartDrawingKind.Arrow),
		]),
		new([Tool("Parallel channel", "Parallel channel: two points for the trend line, a third for its parallel", "M3,15 L15,3 M9,21 L21,9", ChartDrawingKind.ParallelChannel)]),
		new(
		[
			Tool("Rectangle", "Rectangle: two opposite corners", "M4,6 H20 V18 H4 Z", ChartDrawingKind.Rectangle),
			Tool("Ellipse", "Ellipse: two opposite corners of its box", "M2,12 A10,7 0 1,0 22,12 A10,7 0 1,0 2,12", ChartDrawingKind.Ellipse),
			Tool("Triangle", "Triangle: click three corners", "M12,4 L21,20 L3,20 Z", ChartDrawingKind.Triangle),
		]),
		new(
		[
			Tool("Fib retracement", "Fibonacci retracement: from the start of the move to its end", "M3,4 H21 M3,9 H21 M3,14 H21 M3,20 H21 M5,20 L19,4", ChartDrawingKind.FibRetracement),
			Tool("Fib extension", "Trend-based Fibonacci extension: the move's start, its end, then where the next leg starts", "M2,20 L7,8 L11,15 M13,4 H22 M13,9 H22 M13,14 H22 M13,19 H22", ChartDrawingKind.FibExtension),
		]),
		new(
		[
			Tool("Price range", "Price range: measure the change between two prices", "M4,3 H20 M4,21 H20 M12,6 V18 M9,9 L12,6 L15,9 M9,15 L12,18 L15,15", ChartDrawingKind.PriceRange),
			Tool("Date range", "Date range: measure the bars and time between two points", "M3,4 V20 M21,4 V20 M6,12 H18 M9,9 L6,12 L9,15 M15,9 L18,12 L15,15", ChartDrawingKind.DateRange),
		]),
		new(
		[
			Tool("Text", "Text: click where the note goes, type it, Enter", "M5,5 H19 M12,5 V20 M9,20 H15", ChartDrawingKind.Text),
			Tool("Brush", "Brush: draw freehand while the button is held", "M3,17 C6,10 9,20 12,13 S18,6 21,9", ChartDrawingKind.Brush),
		]),
		new([magnetDrawings, keepDrawing]),
		new([undoDrawing, redoDrawing]),
		new([deleteDrawing, removeAllDrawings, lockDrawings, hideDrawings]),
	];

		// Fills in the empty tooltips and the enabled and active states of the action items built
		// above.
		RefreshDrawingActions();
		return groups;
	}

	/// <summary>The drawing selected on the chart.</summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(SelectedDrawingBrush), nameof(SelectedDrawingHasColor), nameof(SelectedDrawingHasLineStyle), nameof(SelectedDrawingIsFib), nameof(SelectedDrawingLocked), nameof(SelectedDrawingLockToolTip))]
	public partial ChartDrawingDto? SelectedDrawing { get; set; }

	[ObservableProperty]
	public partial bool IsStyleBarVisible { get; set; }

	[ObservableProperty]
	public partial string? SelectedDrawingColorText { get; set; }

	/// <summary>The selected drawing's stroke color as a brush.</summary>
	public IBrush SelectedDrawingBrush => ChartDrawingColorItem.ToBrush(SelectedDrawing?.Style.Color);

	/// <summary>
	/// Some drawing kinds have no colour or line style; these flags let the style bar show only the
	/// controls that apply.
	/// </summary>
	public bool SelectedDrawingHasColor => SelectedDrawing is { } drawing && ChartDrawingHelpers.HasColor(drawing.Kind);

	public bool SelectedDrawingHasLineStyle => SelectedDrawing is { } drawing && ChartDrawingHelpers.HasLineStyle(drawing.Kind);

	public bool SelectedDrawingIsFib => SelectedDrawing is { } drawing && ChartDrawingHelpers.IsFib(drawing.Kind);

	public bool SelectedDrawingLocked => SelectedDrawing?.IsLocked ?? false;

	public string SelectedDrawingLockToolTip => SelectedDrawingLocked
		? "Unlock: move, reshape and delete it again"
		: "Lock: no moving, reshaping or deleting it";

	/// <summary>Color choices for the selected drawing.</summary>
	public IReadOnlyList<ChartDrawingColorItem> DrawingColors => field ??=
	[
		.. ChartDrawingConstants.Colors.Select(x => new ChartDrawingColorItem(x, SetSelectedDrawingColorCommand)),
	];

	/// <summary>Line width choices for the selected drawing.</summary>
	public IReadOnlyList<ChartDrawingLineOption> DrawingLineWidths => field ??=
	[
		.. ChartDrawingConstants.LineWidths.Select(x => new ChartDrawingLineOption(x.ToString("0.#", CultureInfo.CurrentCulture) + " px", x, ChartDrawingLineStyle.Solid, SetSelectedDrawingLineWidthCommand)),
	];
}
