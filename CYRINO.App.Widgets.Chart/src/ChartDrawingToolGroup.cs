/*
 * Holds a read-only list of drawing tool items that are shown together.
 */
namespace CYRINO.App.Widgets.Chart;

public class ChartDrawingToolGroup(IReadOnlyList<ChartDrawingToolItem> items)
{
	public IReadOnlyList<ChartDrawingToolItem> Items => items;
}
