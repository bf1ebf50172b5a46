using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Controls;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.OptionChain;

/// <summary>
/// Option chain widget definition.
/// </summary>
public class OptionChainWidget : IWidgetDefinition
{
    /// <inheritdoc />
    public WorkspaceTool Tool => WorkspaceTool.OptionChain;

    /// <inheritdoc />
    public WidgetCategory Category => WidgetCategory.Ibkr;

    /// <inheritdoc />
    public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;

    /// <inheritdoc />
    public BrokerCapabilities RequiredCapabilities => BrokerCapabilities.Options;

    /// <inheritdoc />
    public string Title => "Option chain";

    /// <inheritdoc />
    public string Icon => "M3,4H21V8H3Z M3,10H11V14H3Z M13,10H21V14H13Z M3,16H11V20H3Z M13,16H21V20H13Z";

    /// <inheritdoc />
    public Key? FocusKey => Key.C;

    /// <inheritdoc />
    public Type? ViewModelType => typeof(OptionChainViewModel);

    /// <inheritdoc />
    public Control CreateView() => new OptionChainView();

    /// <inheritdoc />
    public Control CreateTitle() => new TickerTitle { CommitOnLostFocus = true };
}
