/*
 * Stores a chart indicator instance's id, label and visibility as read-only values.
 */
namespace CYRINO.App.Widgets.Chart;

public class ChartIndicatorItem(string instanceId, string label, bool isVisible)
{
	public string InstanceId => instanceId;
	public string Label => label;
	public bool IsVisible => isVisible;
}
