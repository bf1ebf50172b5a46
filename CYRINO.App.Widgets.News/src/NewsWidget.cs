/*
 * Supplies the workspace with the News widget's fixed metadata (tool, category, multiple-source
 * mode, title, icon, N focus key and view model type) and factories for its controls. Each factory
 * call builds a new NewsView or TickerTitle, so the definition holds no per-widget state.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.App.Controls;
using CYRINO.App.Widgets.News;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

// ReSharper disable once CheckNamespace
namespace CYRINO.App.Widgets.News;

/// <summary>
/// Widget definition for the News ticker widget.
/// </summary>
public class NewsWidget : IWidgetDefinition
{
    /// <inheritdoc />
    public WorkspaceTool Tool => WorkspaceTool.News;

    /// <inheritdoc />
    public WidgetCategory Category => WidgetCategory.Mixed;

    /// <inheritdoc />
    public WidgetSourceMode SourceMode => WidgetSourceMode.Multiple;

    /// <inheritdoc />
    public string Title => "News";

    /// <inheritdoc />
    public string Icon => "M3,4H19V18A2,2 0 0,0 21,20H5A2,2 0 0,1 3,18Z M5,6V18H17V6Z M6,7H11V11H6Z M12,7H16V8H12Z M12,9H16V10H12Z M6,12H16V13H6Z M6,14H16V15H6Z M6,16H13V17H6Z M19,8H21V18A1,1 0 0,1 20,19A1,1 0 0,1 19,18Z";

    /// <inheritdoc />
    public Key? FocusKey => Key.N;

    /// <inheritdoc />
    public Type? ViewModelType => typeof(NewsViewModel);

    /// <inheritdoc />
    public Control CreateView()
    {
        // A new view is returned on every call, so separate widget instances never share one
        // control.
        return new NewsView();
    }

    public Control CreateTitle()
    {
        // The title control is likewise created per call rather than cached.
        return new TickerTitle()
        {
            CommitOnLostFocus = true
        };
    }
}
