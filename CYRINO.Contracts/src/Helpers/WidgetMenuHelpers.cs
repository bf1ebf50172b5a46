using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>Shared widget-menu grouping and naming rules.</summary>
public static class WidgetMenuHelpers
{
    /// <summary>Title shown in palettes and in the Windows menu.</summary>
    public static string GetCategoryTitle(WidgetCategory category) => category switch
    {
        WidgetCategory.Ibkr => "Interactive Brokers",
        WidgetCategory.Tools => "Tools",
        WidgetCategory.Mixed => "Interactive Brokers + own sources",
        _ => category.ToString()
    };

    /// <summary>Submenu a category belongs to. Mixed sits under Interactive Brokers.</summary>
    public static WidgetCategory GetMenuSection(WidgetCategory category) => category == WidgetCategory.Mixed
        ? WidgetCategory.Ibkr
        : category;

    /// <summary>Splits the section order into category groups, keeping a <c>null</c> separator where the order had one between items of a group.</summary>
    public static IReadOnlyList<(WidgetCategory Category, IReadOnlyList<WorkspaceTool?> Items)> Group(
        IReadOnlyList<WorkspaceTool?> order,
        Func<WorkspaceTool, WidgetCategory> categoryOf)
    {
        // Groups come out in enum declaration order, not in the order their first item appears in
        // the section order; empty groups are dropped.
        List<(WidgetCategory Category, IReadOnlyList<WorkspaceTool?> Items)> result = [];

        foreach (WidgetCategory category in Enum.GetValues<WidgetCategory>())
        {
            List<WorkspaceTool?> items = [];
            bool separator = false;

            foreach (WorkspaceTool? tool in order)
            {
                if (tool is not WorkspaceTool value)
                {
                    // A separator only counts once this group already has an item, so a leading
                    // separator, or one before any of this category's tools, adds nothing.
                    separator = items.Count > 0;
                    continue;
                }

                if (categoryOf(value) != category)
                {
                    continue;
                }

                // Several separators in a row still produce one null, and a trailing separator
                // never adds one because it is only written before a following item.
                if (separator)
                {
                    items.Add(null);
                }

                separator = false;
                items.Add(value);
            }

            if (items.Count > 0)
            {
                result.Add((category, items));
            }
        }

        return result;
    }
}
