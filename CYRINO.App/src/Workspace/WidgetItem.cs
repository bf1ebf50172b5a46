using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Workspace;

/// <summary>
/// One widget instance in a workspace: its content, where it is docked, its frame state (active, current, pinned,
/// fullscreen, floating placement), its link group and its data sources.
/// </summary>
public partial class WidgetItem : ObservableObject
{
    /// <summary>
    /// Null when the content does not implement IWidgetSources. The source list then comes from the
    /// defaults for SourceMode and the active broker.
    /// </summary>
    private readonly IWidgetSources? _sources;
    /// <summary>
    /// A copy of the selection taken before any saved placement is loaded. LoadSelection and
    /// SaveSelection measure saved choices against it.
    /// </summary>
    private readonly IReadOnlyList<string> _defaultSources;

    public WidgetItem(string id, WorkspaceTool tool, object? content)
    {
        Id = id;
        Tool = tool;
        Content = content;
        // Title and icon are looked up through WidgetCatalog, so constructing an item for a tool
        // with no definition throws.
        Title = WidgetCatalog.GetTitle(tool);
        Icon = Geometry.Parse(WidgetCatalog.GetIcon(tool));
        SourceMode = WidgetCatalog.Get(tool).SourceMode;
        _sources = content as IWidgetSources;
        // ToList copies the selection, so later selection changes do not move the baseline.
        _defaultSources = _sources?.SelectedSources.ToList() ?? [];
        if (_sources != null) _sources.SourcesChanged += RefreshSources;
        if (content is ILinkable linkable)
            linkable.Link.PropertyChanged += (_, _) => { OnPropertyChanged(nameof(LinkBrush)); OnPropertyChanged(nameof(LinkTip)); };
        // Builds SourceItems now instead of waiting for the first SourcesChanged or broker change.
        RefreshSources();
    }

    public string Id { get; set; }
    public WorkspaceTool Tool { get; }
    public object? Content { get; }
    public WorkspaceViewModel? Workspace { get; set; }
    public string Title { get; }
    public Geometry Icon { get; }
    public WidgetSourceMode SourceMode { get; }

    /// <summary>Asks the view to give the widget's body keyboard focus.</summary>
    public event Action? FocusRequested;
    public void RequestFocus() => FocusRequested?.Invoke();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDocked), nameof(IsCenter), nameof(IsSide), nameof(IsFloating), nameof(IsOpen), nameof(CanPin))]
    public partial WidgetDock? Dock { get; set; }

    public bool IsOpen => Dock != null;
    public bool IsCenter => Dock == WidgetDock.Center;
    public bool IsFloating => Dock == WidgetDock.Floating;
    public bool IsSide => Dock is WidgetDock.Left or WidgetDock.Right or WidgetDock.Bottom;
    /// <summary>
    /// Only side docks count as docked. Center and floating widgets are open but not docked.
    /// </summary>
    public bool IsDocked => IsSide;

    [ObservableProperty] public partial bool IsActive { get; set; }
    [ObservableProperty] public partial bool IsCurrent { get; set; }
    [ObservableProperty] public partial bool IsFloatMinimized { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(FullscreenTip))]
    public partial bool IsFullscreen { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(PinTip))]
    public partial bool IsPinned { get; set; } = true;

    /// <summary>
    /// Pinning is offered only for the Left, Right and Bottom docks.
    /// </summary>
    public bool CanPin => IsSide;
    public string PinTip => IsPinned ? "Unpin: collapse when focus leaves" : "Pin: stay open when focus leaves";
    public string FullscreenTip => IsFullscreen ? "Exit fullscreen (Ctrl+Shift+F)" : "Fullscreen (Ctrl+Shift+F)";

    [ObservableProperty] public partial bool IsShown { get; set; }
    /// <summary>
    /// Forwarded only to content that implements IWidgetVisibility. Other content is never told
    /// when it is shown.
    /// </summary>
    partial void OnIsShownChanged(bool value) => (Content as IWidgetVisibility)?.SetShown(value);

    [ObservableProperty] public partial BrokerKind ActiveBroker { get; set; }
    /// <summary>
    /// The default source list depends on ActiveBroker, so a broker change rebuilds the items.
    /// </summary>
    partial void OnActiveBrokerChanged(BrokerKind value) => RefreshSources();

    /// <summary>Why the active broker can't serve this widget; null when it can.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusMessage), nameof(HasStatusMessage))]
    public partial string? UnavailableText { get; set; }
    /// <summary>
    /// Null and empty both mean the widget is available.
    /// </summary>
    partial void OnUnavailableTextChanged(string? value)
    {
        (Content as IWidgetVisibility)?.SetAvailable(string.IsNullOrEmpty(value));
        // Availability feeds the default source list, so the items are rebuilt here as well.
        RefreshSources();
    }

    /// <summary>
    /// Normalises an empty string to null so HasStatusMessage is false for it.
    /// </summary>
    public string? StatusMessage => string.IsNullOrEmpty(UnavailableText) ? null : UnavailableText;
    public bool HasStatusMessage => StatusMessage != null;

    /// <summary>
    /// Null in any of these means no saved value.
    /// </summary>
    public double? FloatX { get; set; }
    public double? FloatY { get; set; }
    public double? FloatWidth { get; set; }
    public double? FloatHeight { get; set; }
    public WindowPlacementState? FloatState { get; set; }
    public WindowScreenDto? FloatScreen { get; set; }
    public double? SideWidth { get; set; }
    public double? BottomHeight { get; set; }

    [RelayCommand] private void Close() => Workspace?.Close(this);
    [RelayCommand] private void ToggleFullscreen() => Workspace?.ToggleFullscreen(this);
    [RelayCommand] private void TogglePin() => IsPinned = !IsPinned;

    // Link group
    public bool CanLink => Content is ILinkable;
    public IBrush LinkBrush => LinkGroupBrushes.Get((Content as ILinkable)?.Link.Group ?? LinkGroup.None);
    public string LinkTip => (Content as ILinkable)?.Link.Group is { } group and not LinkGroup.None ? $"Linked: {group} group" : "Not linked";
    [RelayCommand] private void SetLinkGroup(LinkGroup group) { if (Content is ILinkable linkable) linkable.Link.Group = group; }

    // Sources
    public ObservableCollection<WidgetSourceItem> SourceItems { get; } = new();
    public IEnumerable<WidgetSourceItem> BrokerSources => SourceItems.Where(x => x.Kind == WidgetSourceKind.Broker);
    public IEnumerable<WidgetSourceItem> ProviderSources => SourceItems.Where(x => x.Kind != WidgetSourceKind.Broker);
    public bool HasBrokerSources => BrokerSources.Any();
    public bool HasProviderSources => ProviderSources.Any();
    /// <summary>
    /// Both IsSingleSource and IsMultiSource are false with no source items, which hides the picker
    /// in either mode.
    /// </summary>
    public bool IsSingleSource => SourceMode == WidgetSourceMode.Single && SourceItems.Count > 0;
    public bool IsMultiSource => SourceMode == WidgetSourceMode.Multiple && SourceItems.Count > 0;
    public Geometry? SourceIcon => SourceItems.FirstOrDefault(x => x.IsSelected)?.Icon;
    /// <summary>
    /// With nothing selected this is true, so an empty selection never counts as unavailable.
    /// </summary>
    public bool IsSourceAvailable => SourceItems.Where(x => x.IsSelected).All(x => x.IsAvailable);
    public string? SourceTip => SourceItems.Count == 0 ? null : WidgetSourceHelpers.GetToolTip(GetSources(), GetSelected(), SourceMode);
    public string? SourceBadge => WidgetSourceHelpers.GetExtraBadge(GetSelected().Count);
    public bool HasSourceBadge => SourceBadge != null;

    /// <summary>Single-source pick: the chosen source on, every other off.</summary>
    public void SelectSource(string id)
    {
        // An id that matches no source turns every source off.
        if (_sources == null) return;
        foreach (var source in _sources.Sources) _sources.SetSourceSelected(source.Id, source.Id == id);
    }

    public void LoadSources(WidgetPlacementDto placement)
    {
        if (_sources == null) return;
        // Every source is then set explicitly on or off, so a selection left from before the load
        // cannot remain.
        var selected = WidgetSourceHelpers.LoadSelection(_sources.Sources, placement.Sources, SourceMode, _defaultSources);
        foreach (var source in _sources.Sources) _sources.SetSourceSelected(source.Id, selected.Contains(source.Id));
    }

    public void SaveSources(WidgetPlacementDto placement)
    {
        // Without IWidgetSources nothing is written and placement.Sources keeps its previous
        // value.
        if (_sources != null) placement.Sources = WidgetSourceHelpers.SaveSelection(_sources.SelectedSources, _defaultSources);
    }

    private IReadOnlyList<WidgetSourceDto> GetSources() =>
        _sources?.Sources ?? WidgetSourceHelpers.GetDefaultSources(SourceMode, ActiveBroker, string.IsNullOrEmpty(UnavailableText));

    /// <summary>
    /// Without IWidgetSources every default source counts as selected.
    /// </summary>
    private IReadOnlyCollection<string> GetSelected() =>
        _sources?.SelectedSources ?? GetSources().Select(x => x.Id).ToList();

    private void RefreshSources()
    {
        var sources = GetSources();
        var selected = GetSelected();
        // Walks backwards so RemoveAt does not shift the indices still to be visited.
        for (var i = SourceItems.Count - 1; i >= 0; i--)
            if (sources.All(x => x.Id != SourceItems[i].Id)) SourceItems.RemoveAt(i);
        foreach (var source in sources)
        {
            // Existing items are updated in place rather than replaced, so bound views keep the
            // same instances.
            if (SourceItems.FirstOrDefault(x => x.Id == source.Id) is { } item) item.Update(source, selected.Contains(source.Id));
            else SourceItems.Add(new WidgetSourceItem(source, selected.Contains(source.Id), OnSourceToggled));
        }
        // These properties are all derived from SourceItems and the selection, so they are raised
        // by hand after every rebuild.
        foreach (var name in new[] { nameof(BrokerSources), nameof(ProviderSources), nameof(HasBrokerSources), nameof(HasProviderSources),
                     nameof(IsSingleSource), nameof(IsMultiSource), nameof(SourceIcon), nameof(IsSourceAvailable), nameof(SourceTip),
                     nameof(SourceBadge), nameof(HasSourceBadge) })
            OnPropertyChanged(name);
    }

    /// <summary>
    /// Only forwards the toggle. The resulting SourcesChanged event is what rebuilds the items.
    /// </summary>
    private void OnSourceToggled(WidgetSourceItem source, bool on) => _sources?.SetSourceSelected(source.Id, on);
}
