using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using CYRINO.App.Helpers;
#nullable enable
namespace CYRINO.App.Widgets.News;
public partial class NewsView : UserControl
{
    private static Button BuildTickerButton()
    {
        var button = new Button();
        button.Classes.Add("ticker");
        // The "pending" class toggles with IsPending, so styles can mark the ticker while its data
        // loads.
        button.BindClass("pending", new Binding("IsPending"), null);
        button.Bind(ContentControl.ContentProperty, new Binding("Ticker"));
        button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        button.Bind(ToolTip.TipProperty, new Binding("ToolTip"));
        // Without this, a disabled button (command cannot execute) would show no tooltip, since
        // Avalonia suppresses tooltips on disabled controls by default.
        ToolTip.SetShowOnDisabled(button, true);
        button.Bind(TickerDragDrop.ContractProperty, new Binding("Contract"));
        return button;
    }
}
