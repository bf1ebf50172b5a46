/*
 * Wraps an optional hex color for a drawing color picker. A null hex means automatic color. Brush
 * is parsed from the normalized hex on first read, and is null when the hex is invalid.
 */
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.Contracts.Helpers;
using System.Windows.Input;

namespace CYRINO.App.Widgets.Chart;

public class ChartDrawingColorItem(string? hex, ICommand? command = null)
{
	public string? Hex => hex;

	public IBrush? Brush => field ??= ToBrush(hex);

	public bool IsAuto => hex == null;

	public ICommand? Command => command;

	public static IBrush? ToBrush(string? hex)
	{
		return hex != null && ChartDrawingHelpers.IsValidColor(hex)
			? new ImmutableSolidColorBrush(Color.Parse(ChartDrawingHelpers.NormalizeColor(hex)))
			: null;
	}
}
