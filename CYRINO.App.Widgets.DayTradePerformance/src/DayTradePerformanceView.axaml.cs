/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace CYRINO.App.Widgets.DayTradePerformance;

public partial class DayTradePerformanceView : UserControl
{
    public DayTradePerformanceView()
    {
        // Named child controls exist only after this call returns.
        InitializeComponent();
    }
}
