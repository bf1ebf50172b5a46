/*
 * Represents one editable Fibonacci level row: its value text, whether it is shown, and its chosen
 * color. The constructor builds the color choices as an Auto entry, then the constant palette,
 * then the given color if the palette lacks it, and preselects the matching choice.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Constants;
using System.Linq;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartFibLevelItem : ObservableObject
{
	public ChartFibLevelItem(ChartViewModel owner, string valueText, bool isVisible, string? color)
	{
		Owner = owner;
		ValueText = valueText;
		IsVisible = isVisible;
		List<ChartDrawingColorItem> colors =
		[
			new(null),
			.. ChartDrawingConstants.Colors.Select(x => new ChartDrawingColorItem(x)),
		];

		// Appending a missing color keeps First below from throwing. A null color matches the Auto
		// entry, and any other color is now in the list, compared without regard to case.
		if (color != null && colors.All(x => !string.Equals(x.Hex, color, StringComparison.OrdinalIgnoreCase)))
			colors.Add(new ChartDrawingColorItem(color));

		Colors = colors;
		SelectedColor = colors.First(x => string.Equals(x.Hex, color, StringComparison.OrdinalIgnoreCase));
	}

	public ChartViewModel Owner { get; }
	public IReadOnlyList<ChartDrawingColorItem> Colors { get; }

	[ObservableProperty]
	public partial string ValueText { get; set; }

	[ObservableProperty]
	public partial bool IsVisible { get; set; }

	[ObservableProperty]
	public partial ChartDrawingColorItem? SelectedColor { get; set; }
}
