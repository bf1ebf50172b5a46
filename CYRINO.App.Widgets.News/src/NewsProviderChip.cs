/*
 * Models one news provider as a toggleable, bindable chip. It derives a key, label, category brush
 * and tooltip from the provider record, and holds UI state: source on/off, selection, group start,
 * problem text, view mode and broad-tape availability. Setting Problem re-raises Tip and
 * HasProblem. Setting Mode or HasBroadTape re-raises IsDimmed, which checks the current mode
 * against the provider's Live or History capability.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.News;

public partial class NewsProviderChip : ObservableObject {
    /// <summary>
    /// New chips start with the source switched on and selected.
    /// </summary>
    public NewsProviderChip(NewsProviderDto provider) {
        Provider = provider;
        Key = NewsHelpers.GetProviderKey(provider);
        IsSourceOn = true;
        IsSelected = true;
    }

    public NewsProviderDto Provider { get; }
    public string Key { get; }
    public string Label => Provider.Code;
    public WidgetCategory SourceCategory => NewsHelpers.GetSourceCategory(Provider.SourceId);
    public IBrush? SourceBrush => WidgetCategoryBrushes.Get(SourceCategory);
    public bool IsIbkr => SourceCategory == WidgetCategory.Ibkr;

    [ObservableProperty]
    public partial bool StartsGroup { get; set; }

    [ObservableProperty]
    public partial bool IsSourceOn { get; set; }

    /// <summary>
    /// For SourceId "x" the tip is the name followed by " · X". Otherwise NewsHelpers.GetSourceTip
    /// receives the source id and a "Name (Code)" string. A non-null Problem is appended on its own
    /// line.
    /// </summary>
    public string Tip =>
        (Provider.SourceId == "x" ? Provider.Name + " · X" : NewsHelpers.GetSourceTip(Provider.SourceId, Provider.Name + " (" + Provider.Code + ")")) +
        (Problem != null ? "\n" + Problem : string.Empty);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Tip), nameof(HasProblem))]
    public partial string? Problem { get; set; }

    public bool HasProblem => Problem != null;

    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDimmed))]
    public partial bool? HasBroadTape { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDimmed))]
    public partial NewsMode Mode { get; set; }

    /// <summary>
    /// In Linked mode the chip dims when HasBroadTape is explicitly false (null does not dim it) or
    /// the provider lacks Live. In Search mode it dims without History. Other modes never dim.
    /// </summary>
    public bool IsDimmed => Mode switch {
        NewsMode.Linked => HasBroadTape == false || !Provider.Capabilities.HasFlag(NewsSourceCapabilities.Live),
        NewsMode.Search => !Provider.Capabilities.HasFlag(NewsSourceCapabilities.History),
        _ => false
    };
}
