/*
 * Avalonia user control code-behind whose content comes from its paired AXAML markup.
 */
using Avalonia.Controls;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartFibLevelRow : UserControl
{
    public ChartFibLevelRow()
    {
        // Loads the AXAML layout; its elements exist only after this call.
        this.InitializeComponent();
    }
}
