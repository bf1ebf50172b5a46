/*
 * Describes a workspace widget by its tool, category, title, icon, view-model type and factories
 * for its view and title controls. Widgets that care about being shown or available can also
 * implement visibility callbacks. Helpers give each category a colour brush and build title text
 * bound to a property.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Workspace;

public interface IWidgetDefinition
{
    WorkspaceTool Tool { get; }
    WidgetCategory Category { get; }
    WidgetSourceMode SourceMode { get; }
    /// <summary>Broker capabilities required to run this widget.</summary>
    BrokerCapabilities RequiredCapabilities => BrokerCapabilities.None;
    string Title { get; }
    string Icon { get; }
    Key? FocusKey { get; }
    Type ViewModelType { get; }

    Control CreateView();
    Control CreateTitle();
}

public interface IWidgetVisibility
{
    void SetShown(bool isShown);
    /// <summary>
    /// The empty default body means implementers override this only when availability matters.
    /// </summary>
    void SetAvailable(bool isAvailable) { }
}

public static class WidgetCategoryBrushes
{
    /// <summary>
    /// Any category other than Tools falls back to the indigo brush.
    /// </summary>
    public static IBrush Get(WidgetCategory category) => category switch
    {
        WidgetCategory.Tools => Tools,
        _ => Ibkr,
    };

    /// <summary>
    /// These are single static instances shared by every caller.
    /// </summary>
    public static IBrush Ibkr { get; } = new SolidColorBrush(Color.Parse("#5C6BC0")); // indigo
    public static IBrush Tools { get; } = new SolidColorBrush(Color.Parse("#B8973A")); // gold
}

public static class WidgetTitles
{
        public static TextBlock Bound(string property)
    {
        var text = new TextBlock();
        text.Classes.Add("panelTitle");
        // The binding looks up the named property on the block's inherited DataContext.
        text[!TextBlock.TextProperty] = new Binding(property);
        return text;
    }
}
