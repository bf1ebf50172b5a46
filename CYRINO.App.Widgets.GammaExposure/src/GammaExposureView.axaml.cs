using Avalonia.Controls;

namespace CYRINO.App.Widgets.GammaExposure;

/// <summary>The net gamma exposure of the chosen options, its figures above its chart.</summary>
public partial class GammaExposureView : UserControl
{
    /// <summary>
    /// Loads the XAML layout; the bindings need a GammaExposureViewModel as DataContext.
    /// </summary>
    public GammaExposureView() { InitializeComponent(); }
}
