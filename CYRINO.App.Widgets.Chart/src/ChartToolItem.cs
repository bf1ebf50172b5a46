/*
 * Holds one chart tool entry for binding, with its tool, label, tooltip and icon path fixed at
 * construction and two observable flags, active and enabled, that can change later.
 */
using CYRINO.Contracts.Enums;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartToolItem : ObservableObject
{
    private readonly ChartViewModel owner;
    private readonly ChartTool tool;
    private readonly string label;
    private readonly string toolTip;
    private readonly string icon;
    /// <summary>
    /// Stays null until Icon is first read, then caches the geometry parsed from the icon string so
    /// it is parsed only once.
    /// </summary>
    private Geometry? iconGeometry;

    public ChartToolItem(ChartViewModel owner, ChartTool tool, string label, string toolTip, string icon)
    {
        this.owner = owner;
        this.tool = tool;
        this.label = label;
        this.toolTip = toolTip;
        this.icon = icon;
    }

    public ChartViewModel Owner => owner;

    public ChartTool Tool => tool;

    public string Label => label;

    public string ToolTip => toolTip;

    public Geometry Icon => iconGeometry ??= Geometry.Parse(icon);

    /// <summary>
    /// The toolkit's source generator implements these partial properties and raises change
    /// notifications, so bound views update.
    /// </summary>
    [ObservableProperty]
    public partial bool IsActive { get; set; }
    [ObservableProperty]
    public partial bool IsEnabled { get; set; }
}
