using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.App.Controls;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;
using System;

namespace CYRINO.App.Widgets.Depth;

/// <summary>Level 2 order book, one contract per widget.</summary>
public class DepthWidget : IWidgetDefinition
{
    /// <inheritdoc />
    public WorkspaceTool Tool => WorkspaceTool.Depth;

    /// <inheritdoc />
    public WidgetCategory Category => WidgetCategory.Ibkr;

    /// <inheritdoc />
    public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;

    /// <inheritdoc />
    public BrokerCapabilities RequiredCapabilities => BrokerCapabilities.MarketDepth;

    /// <inheritdoc />
    public string Title => "Depth";

    /// <inheritdoc />
    public string Icon =>
        "M10,3H20V5H10Z M6,6H20V8H6Z M12,9H20V11H12Z " +
        "M4,13H14V15H4Z M4,16H18V18H4Z M4,19H10V21H4Z";

    /// <inheritdoc />
    public Key? FocusKey => Key.K;

    /// <inheritdoc />
    public Type ViewModelType => typeof(DepthViewModel);

    /// <inheritdoc />
    public Control CreateView() => new DepthView();

    /// <inheritdoc />
    public Control CreateTitle() => new TickerTitle { CommitOnLostFocus = true };
}
