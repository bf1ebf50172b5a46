/*
 * Describes the order ticket widget to the workspace. It supplies the tool, category, broker
 * source mode, title, icon path geometry and the B focus key, and builds the view plus a title
 * control bound to "Title".
 */
using Avalonia.Controls;

using Avalonia.Input;

using CYRINO.App.Workspace;

using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.OrderTicket;

public class OrderTicketWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.OrderTicket;
    public WidgetCategory Category => WidgetCategory.Ibkr;
    public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;
    public string Title => "Order ticket";
    public string Icon => "M2,12L12,2H21C21.6,2 22,2.4 22,3V12L12,22Z M17,5A2,2 0 1,1 17,9A2,2 0 1,1 17,5Z";
    public Key? FocusKey => Key.B;
    public Type ViewModelType => typeof(OrderTicketViewModel);
    public Control CreateView() => new OrderTicketView();
    public Control CreateTitle() => WidgetTitles.Bound("Title");
}
