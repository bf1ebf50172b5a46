/*
 * Avalonia user control that loads its layout from the paired markup file.
 */
using Avalonia.Controls;

namespace CYRINO.App.Widgets.Heatmap;

public partial class HeatmapView : UserControl
{
    /// <summary>
    /// InitializeComponent must run here, or the markup-defined content never appears.
    /// </summary>
    public HeatmapView() => InitializeComponent();
}
