using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.GammaExposure;

/// <summary>
/// Per-symbol dealer gamma exposure widget: net, call, put, spot and flip
/// metrics across all strikes or a single expiration.
/// </summary>
public class GammaExposureWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.GammaExposure;
    public WidgetCategory Category => WidgetCategory.Ibkr;
    /// <summary>
    /// Follows the workspace's selected symbol rather than holding its own fixed source.
    /// </summary>
    public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;

    /// <summary>
    /// Available only when the broker provides market data.
    /// </summary>
    public BrokerCapabilities RequiredCapabilities => BrokerCapabilities.MarketData;

    public string Title => "Gamma exposure";

    /// <summary>
    /// Path geometry: a horizontal axis with bars above and below it.
    /// </summary>
    public string Icon =>
        "M3,11H21V13H3Z " +
        "M5,5H8V11H5Z " +
        "M10,8H13V11H10Z " +
        "M15,13H18V19H15Z " +
        "M10,13H13V16H10Z";

    public Key? FocusKey => Key.G;

    public Type ViewModelType => typeof(GammaExposureViewModel);

    public Control CreateView() => new GammaExposureView();

    /// <summary>
    /// Commits the ticker when focus leaves the title.
    /// </summary>
    public Control CreateTitle() => new Controls.TickerTitle { CommitOnLostFocus = true };
}
