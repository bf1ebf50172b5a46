/*
 * Represents a drawing toolbar entry. Its label, command and optional drawing kind are fixed,
 * while the tooltip, active state and enabled state raise change notifications.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Enums;
using System.Windows.Input;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartDrawingToolItem(string label, string toolTip, string icon, ICommand command, ChartDrawingKind? kind = null) : ObservableObject
{
	public string Label => label;
	/// <summary>
	/// The icon's path text is parsed into a Geometry on first read and then cached, so any parse
	/// error appears at that point.
	/// </summary>
	public Geometry Icon => field ??= Geometry.Parse(icon);

	public ICommand Command => command;
	public ChartDrawingKind? Kind => kind;
	public bool IsTool { get; init; }

	[ObservableProperty]
	public partial string? ToolTip { get; set; } = toolTip;

	[ObservableProperty]
	public partial bool IsActive { get; set; }

	[ObservableProperty]
	public partial bool IsEnabled { get; set; } = true;
}
