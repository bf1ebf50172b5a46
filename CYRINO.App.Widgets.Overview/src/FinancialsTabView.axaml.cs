using Avalonia.Controls;

namespace CYRINO.App.Widgets.Overview;

/// <summary>The Financials tab: valuation figures over the SEC statements, annual or quarterly.</summary>
public partial class FinancialsTabView : UserControl
{
    public FinancialsTabView()
    {
        InitializeComponent();
    }
}
