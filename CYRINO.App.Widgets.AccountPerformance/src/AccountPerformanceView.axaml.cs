/*
 * Avalonia user control whose constructor only builds the layout declared in its markup.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using CYRINO.App.Controls;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.AccountPerformance;

namespace CYRINO.App.Widgets.AccountPerformance;

public partial class AccountPerformanceView : UserControl
{
    public AccountPerformanceView()
    {
        // This must run before anything touches the controls declared in the markup.
        InitializeComponent();
    }
}
