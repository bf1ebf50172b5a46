/*
 * Avalonia user control whose constructor loads its companion markup layout via
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace CYRINO.App.Widgets.Executions;

public partial class ExecutionsView : UserControl
{
    public ExecutionsView()
    {
        InitializeComponent();
    }
}
