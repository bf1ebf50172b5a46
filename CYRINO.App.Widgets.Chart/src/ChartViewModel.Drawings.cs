using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// The drawing layer: the drawing list, the drawing tools and the editing state (active tool, selection, global lock and hide modes).
/// </summary>
public partial class ChartViewModel
{
	private ChartDrawingToolItem? _drawingModeItem;
	private IReadOnlyList<ChartDrawingToolGroup>? _drawingToolGroups;

	#region Observable Properties

	/// <summary>
	/// The chart's drawings. Replaced wholesale so Avalonia re-renders the overlay.
	/// </summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(HasDrawings), nameof(RemoveAllDrawingsPrompt), nameof(HiddenDrawingCount), nameof(HasHiddenDrawings))]
	public partial IReadOnlyList<ChartDrawingDto> Drawings { get; set; } = Array.Empty<ChartDrawingDto>();

	/// <summary>
	/// Whether the chart has any drawings.
	/// </summary>
	public bool HasDrawings => Drawings.Count > 0;

	/// <summary>
	/// The number of hidden drawings.
	/// </summary>
	public int HiddenDrawingCount => Drawings.Count(x => x.IsHidden);

	/// <summary>
	/// Whether any drawing is hidden.
	/// </summary>
	public bool HasHiddenDrawings => HiddenDrawingCount > 0;

	/// <summary>
	/// Whether drawing snaps to the bars' prices.
	/// </summary>
	[ObservableProperty]
	public partial bool DrawingMagnet { get; set; }

	/// <summary>
	/// Whether drawing stays armed after each drawing instead of dropping back to normal chart interaction.
	/// </summary>
	[ObservableProperty]
	public partial bool KeepDrawingTool { get; set; }

	/// <summary>
	/// The effective style new drawings are drawn with.
	/// </summary>
	[ObservableProperty]
	public partial ChartDrawingStyleDto? ActiveDrawingStyle { get; set; }

	/// <summary>
	/// Whether the chart is in drawing mode, where pointer events draw and edit instead of panning the chart.
	/// </summary>
	[ObservableProperty]
	public partial bool IsDrawingMode { get; set; }

	/// <summary>
	/// The drawing tool armed while in drawing mode, or null when the mouse tool is active.
	/// </summary>
	[ObservableProperty]
	public partial ChartDrawingKind? ActiveDrawingKind { get; set; }

	/// <summary>
	/// The id of the selected drawing; null when nothing is selected.
	/// </summary>
	[ObservableProperty]
	public partial string SelectedDrawingId { get; set; }

	/// <summary>
	/// Whether every drawing on the chart is locked. A global mode above the per-drawing locks; toggling it doesn't touch the per-drawing locks.
	/// </summary>
	[ObservableProperty]
	public partial bool DrawingsLocked { get; set; }

	/// <summary>
	/// Whether every drawing on the chart is hidden. A global mode above the per-drawing hidden flags; toggling it doesn't touch the per-drawing hidden flags.
	/// </summary>
	[ObservableProperty]
	public partial bool DrawingsHidden { get; set; }

	/// <summary>
	/// Whether the confirmation prompt for removing every drawing is showing.
	/// </summary>
	[ObservableProperty]
	public partial bool IsConfirmingRemoveAllDrawings { get; set; }

	#endregion

	#region Properties

	/// <summary>
	/// The prompt for the remove-all-drawings confirmation.
	/// </summary>
	public string RemoveAllDrawingsPrompt => $"Remove all {Drawings.Count} drawing{(Drawings.Count == 1 ? "" : "s")} of {_contract?.Symbol ?? "this symbol"}?";

	/// <summary>
	/// The drawings toggle in the tool rail.
	/// </summary>
	public ChartDrawingToolItem DrawingModeItem => _drawingModeItem ??= new(
		"Draw", "Drawing mode: trend lines, shapes, Fibonacci, measures, notes (tools at the chart's left)", DrawingModeIcon, ToggleDrawingModeCommand);

	/// <summary>
	/// The drawing tools, grouped so related tools sit together. Built once.
	/// </summary>
	public IReadOnlyList<ChartDrawingToolGroup> DrawingToolGroups => _drawingToolGroups ??= CreateDrawingTools();

	/// <summary>
	/// Every drawing tool, flattened from <see cref="DrawingToolGroups"/>.
	/// </summary>
	private IEnumerable<ChartDrawingToolItem> DrawingToolItems => DrawingToolGroups.SelectMany(x => x.Items);

	#endregion

	#region Methods

	/// <summary>
	/// Toggles drawing mode.
	/// </summary>
	[RelayCommand]
	public void ToggleDrawingMode()
	{
		// Flips the mode only; the armed tool, selection and the global lock and hide modes are
		// left as they are, so turning drawing mode back on finds them unchanged. The tool rail
		// item reaches this through the generated ToggleDrawingModeCommand, which DrawingModeItem
		// captures once when it is first read.
		IsDrawingMode = !IsDrawingMode;
	}

	#endregion
}
