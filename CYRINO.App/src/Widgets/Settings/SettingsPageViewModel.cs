/*
 * Builds a tree of settings pages, where each page holds tabs of setting items, and filters the
 * tree by a search query. Filter works from a page down into its child pages. A title match on a
 * page or a tab shows everything under it, and otherwise each item decides through its own
 * Matches. Each page rebuilds its VisibleTabs and VisibleChildren and reports whether anything
 * remains, so a parent drops children that end up empty. The constructor links each child to its
 * Parent and then runs a first pass with no query.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Settings;

public partial class SettingsTabViewModel : ObservableObject
{
    public SettingsTabViewModel(string title, params SettingItemViewModel[] items)
    {
        Title = title;
        Items = items;
        IsVisible = true;
    }

    public string Title { get; }

    public IReadOnlyList<SettingItemViewModel> Items { get; }

    [ObservableProperty]
    public partial bool IsVisible { get; set; }
}

public partial class SettingsPageViewModel : ObservableObject
{
    public ObservableCollection<SettingsPageViewModel> VisibleChildren { get; } = [];

    public ObservableCollection<SettingsTabViewModel> VisibleTabs { get; } = [];

    [ObservableProperty]
    public partial SettingsTabViewModel? SelectedTab { get; set; }

    [ObservableProperty]
    public partial bool IsExpanded { get; set; } = true;

    public SettingsPageViewModel(string title, IReadOnlyList<SettingsTabViewModel>? tabs = null, IReadOnlyList<SettingsPageViewModel>? children = null)
    {
        Title = title;
        Tabs = tabs ?? [];
        Children = children ?? [];
        foreach (SettingsPageViewModel child in Children)
        {
            child.Parent = this;
        }

        // This fills VisibleTabs and VisibleChildren, which start out empty. Children have already
        // run this in their own constructors and are filtered again here.
        Filter(null);
    }

    public string Title { get; }

    public IReadOnlyList<SettingsTabViewModel> Tabs { get; }

    public IReadOnlyList<SettingsPageViewModel> Children { get; }

    /// <summary>The page this one is nested under — null for a top level page.</summary>
    public SettingsPageViewModel? Parent { get; private set; }

    /// <summary>True for the section headers — they only group their child pages.</summary>
    public bool IsGroup => Tabs.Count == 0;

    /// <summary>The full trail of titles this page sits under.</summary>
    public string Path => Parent is null ? Title : $"{Parent.Path} › {Title}";

    public bool HasTabStrip => VisibleTabs.Count > 1;

    public bool Filter(string? query, bool showAll = false)
    {
        // showAll is passed down to child pages. If the query matches the page title "Audio",
        // every item in that page and in all its descendants is shown, even items that don't match
        // the query.
        showAll = showAll || TitleMatches(query, Title);
        VisibleTabs.Clear();
        foreach (SettingsTabViewModel tab in Tabs)
        {
            bool showTabItems = showAll || TitleMatches(query, tab.Title);
            foreach (SettingItemViewModel item in tab.Items)
            {
                item.IsVisible = showTabItems || item.Matches(query);
            }

            tab.IsVisible = tab.Items.Any(x => x.IsVisible);
            if (tab.IsVisible)
            {
                VisibleTabs.Add(tab);
            }
        }

        // The current tab stays selected while it is still visible. Otherwise the first visible
        // tab is selected, or null if no tab is visible.
        if (SelectedTab is null || !VisibleTabs.Contains(SelectedTab))
        {
            SelectedTab = VisibleTabs.FirstOrDefault();
        }

        // HasTabStrip is computed from VisibleTabs.Count, so its change notification has to be
        // raised by hand after the rebuild.
        OnPropertyChanged(nameof(HasTabStrip));

        VisibleChildren.Clear();
        foreach (SettingsPageViewModel child in Children)
        {
            if (child.Filter(query, showAll))
            {
                VisibleChildren.Add(child);
            }
        }

        // A group page has no tabs, so it stays in its parent's list only through a visible child.
        return VisibleTabs.Count > 0 || VisibleChildren.Count > 0;
    }

    private static bool TitleMatches(string? query, string title)
    {
        // A null or blank query never counts as a title match, so it never forces showAll.
        return !string.IsNullOrWhiteSpace(query) && SettingsSearchHelpers.Matches(query, title);
    }

    /// <summary>
    /// Searches depth-first. It returns this page if it shows a tab, otherwise the first visible
    /// descendant that does, or null if there is none.
    /// </summary>
    public SettingsPageViewModel? FirstPage => VisibleTabs.Count > 0 ? this : VisibleChildren.Select(x => x.FirstPage).FirstOrDefault(x => x is not null);
}
