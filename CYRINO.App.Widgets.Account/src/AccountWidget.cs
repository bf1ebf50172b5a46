/*
 * Describes the Account widget to the workspace (its tool, category, broker source mode, title,
 * icon and focus key) and builds its view, paired with AccountViewModel.
 */
using Avalonia.Controls; using Avalonia.Input;
using CYRINO.App.Workspace; using CYRINO.Contracts.Enums;
namespace CYRINO.App.Widgets.Account;
public class AccountWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.Account; public WidgetCategory Category => WidgetCategory.Ibkr; public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;
    public string Title => "Account"; public string Icon => "M12,3A4.5,4.5 0 1,1 12,12A4.5,4.5 0 1,1 12,3Z M3,21C3,16.5 7,14 12,14C17,14 21,16.5 21,21Z"; public Key? FocusKey => Key.A;
    public System.Type? ViewModelType => typeof(AccountViewModel);
    /// <summary>
    /// Each call builds a new AccountView, so no view instance is shared between callers.
    /// </summary>
    public Control CreateView() => new AccountView();
    public Control? CreateTitle() => null;
}
