using Avalonia.Controls;

namespace CYRINO.App.Widgets.FearGreed;

public partial class FearGreedView : UserControl
{
    /// <summary>
    /// This view only loads its markup and holds no logic of its own.
    /// </summary>
    public FearGreedView() => InitializeComponent();
}
