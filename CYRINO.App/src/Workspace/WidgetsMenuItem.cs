/*
 * Builds the Widgets menu from a fixed ordered list of tools, grouped into sections by the
 * category each tool maps to. Each section opens with a disabled title item, and null entries
 * inside a section become separators. Clicking a tool item raises ToolClicked with that tool, and
 * the final fullscreen item raises FullscreenClicked. Tool items are kept by tool so that a later
 * Capabilities change can show or hide them.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using Separator = Avalonia.Controls.Separator;

namespace CYRINO.App.Workspace;

/// <summary>
/// File-menu listing of the widget catalog: one item per widget, grouped by
/// menu section, followed by the fullscreen command.
/// </summary>
public class WidgetsMenuItem : MenuItem
{
    // The definition; null entries = separator positions.
    private static readonly WorkspaceTool?[] Order =
    [
        WorkspaceTool.Chart,
        WorkspaceTool.Account,
        WorkspaceTool.AccountPerformance,
        WorkspaceTool.Positions,
        WorkspaceTool.Orders,
        WorkspaceTool.Messages,
        WorkspaceTool.PropRules,
        WorkspaceTool.Executions,

        null,
        WorkspaceTool.Calendar,
        WorkspaceTool.Overview,
        WorkspaceTool.DayTradePerformance,
        WorkspaceTool.GammaExposure,
        WorkspaceTool.Heatmap,
        WorkspaceTool.FearGreed,
        WorkspaceTool.News,
        WorkspaceTool.OrderTicket,
        WorkspaceTool.Watchlist,
        WorkspaceTool.Notes,
        WorkspaceTool.OptionChain,

        null,
        WorkspaceTool.Depth,
        WorkspaceTool.Browser,
        WorkspaceTool.Community,
    ];

    // Entries of Order grouped by menu section; null entries = separator positions.
    public static IReadOnlyList<(WidgetCategory Category, IReadOnlyList<WorkspaceTool?> Tools)> Sections { get; } =
        WidgetMenuHelpers.Group(Order, x => WidgetMenuHelpers.GetMenuSection(WidgetCatalog.GetCategory(x)));

    public WidgetsMenuItem()
    {
        Header = "Widgets";
        Icon = MenuIcon("MenuWidgetsIcon");
        AutomationProperties.SetAutomationId(this, "Menu.Widgets");

        foreach (var (category, tools) in Sections)
        {
            // Sections after the first get a separator before them, so the menu never starts with
            // a separator.
            if (Items.Count > 0)
                Items.Add(new Separator());
            // Disabled, so the category title shows as a heading that cannot be clicked.
            Items.Add(new MenuItem { Header = WidgetMenuHelpers.GetCategoryTitle(category), IsEnabled = false });

            foreach (var nullable in tools)
            {
                // A null entry adds only a separator; continue skips building a tool item for it.
                if (nullable is not { } tool)
                {
                    Items.Add(new Separator());
                    continue;
                }

                var item = new MenuItem { Header = WidgetCatalog.GetTitle(tool) };
                item.Icon = new PathIcon { Classes = { "menu" }, Data = Avalonia.Media.Geometry.Parse(WidgetCatalog.GetIcon(tool)) };
                // The id uses the enum member name, for example "Menu.Widgets.Chart".
                AutomationProperties.SetAutomationId(item, $"Menu.Widgets.{tool}");
                // The handler captures this iteration's tool, so each item reports its own tool.
                item.Click += (_, _) => ToolClicked?.Invoke(tool);
                // The indexer overwrites, so a tool listed twice keeps only its last item here,
                // and only that item's visibility follows Capabilities.
                _toolItems[tool] = item;
                Items.Add(item);
            }
        }

        // The fullscreen command always comes last, after a separator, whatever the sections hold.
        Items.Add(new Separator());
        var fullscreen = new MenuItem { Header = "Fullscreen widget" };
        fullscreen.Icon = MenuIcon("FrameFullscreenIcon");
        fullscreen.Click += (_, _) => FullscreenClicked?.Invoke();
        Items.Add(fullscreen);
    }

    /// <summary>
    /// A menu icon drawn from a geometry resource; the dynamic binding picks
    /// up theme changes.
    /// </summary>
    private static PathIcon MenuIcon(string key) => new()
    {
        Classes = { "menu" },
        [!PathIcon.DataProperty] = new DynamicResourceExtension(key),
    };

    // Items whose widget needs a capability the broker lacks are hidden.
    public static readonly StyledProperty<BrokerCapabilities> CapabilitiesProperty =
        AvaloniaProperty.Register<WidgetsMenuItem, BrokerCapabilities>(nameof(Capabilities), unchecked((BrokerCapabilities)(-1)));

    public BrokerCapabilities Capabilities
    {
        get => GetValue(CapabilitiesProperty);
        set => SetValue(CapabilitiesProperty, value);
    }

    // Widget items by tool, so a capability change can show or hide them.
    private readonly Dictionary<WorkspaceTool, MenuItem> _toolItems = [];

    public event Action<WorkspaceTool>? ToolClicked;
    public event Action? FullscreenClicked;

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // This runs only when Capabilities actually changes, since the registered default (every
        // bit set) is not a change. Until then every tool item keeps its default visibility.
        if (change.Property == CapabilitiesProperty)
            foreach (var (tool, item) in _toolItems)
                item.IsVisible = Capabilities.Supports(WidgetCatalog.GetRequiredCapabilities(tool));
    }

    /// <summary>
    /// Without this, Avalonia would look for a theme keyed to this subclass; with it, the item is
    /// styled as a plain MenuItem.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(MenuItem);
}
