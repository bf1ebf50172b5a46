/*
 * Registers the Fear & Greed widget with the workspace: its view model and view types, F as focus
 * key, and no required broker capabilities at this level, while the view model reports
 * requirements for its selected source through RequiredCapabilities.
 */
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.FearGreed;

public class FearGreedWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.FearGreed;

    public WidgetCategory Category => WidgetCategory.Mixed;

    public WidgetSourceMode SourceMode => WidgetSourceMode.Multiple;

    public BrokerCapabilities RequiredCapabilities => BrokerCapabilities.None;

    public string Title => "Fear & Greed";

    public string Icon => "M12,6A9,9 0 0,0 3,15H5A7,7 0 0,1 12,8A7,7 0 0,1 19,15H21A9,9 0 0,0 12,6Z M11,15L15.5,9.5L13,15.8A1.5,1.5 0 1,1 11,15Z";

    public Avalonia.Input.Key? FocusKey => Avalonia.Input.Key.F;

    public Type ViewModelType => typeof(FearGreedViewModel);

    public Avalonia.Controls.Control CreateView() => new FearGreedView();

    public Avalonia.Controls.Control? CreateTitle() => null;
}
