/*
 * Describes one line width and dash style choice, with its command and an observable IsActive
 * flag. Dashes is copied from the style's dash pattern on first read and is null for a style
 * without one.
 */
using Avalonia.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Enums;
using System.Windows.Input;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartDrawingLineOption(string toolTip, double width, ChartDrawingLineStyle lineStyle, ICommand command) : ObservableObject
{
	public string ToolTip => toolTip;
	public double Width => width;

	public ChartDrawingLineStyle LineStyle => lineStyle;

	public AvaloniaList<double>? Dashes => field ??= CandlestickChart.GetDashes(lineStyle) is { } dashes ? [.. dashes] : null;

	public ICommand Command => command;

	[ObservableProperty]
	public partial bool IsActive { get; set; }
}
