using Avalonia.Controls;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Workspace;

/// <summary>
/// Creates a widget's view from its catalog entry, with the widget's content
/// as the view's data context.
/// </summary>
public static class WidgetViewFactory
{
    public static Control Create(WidgetItem widget)
    {
        // A new view is created on every call; the widget's Content becomes its DataContext so
        // bindings resolve against it.
        var view = WidgetCatalog.Get(widget.Tool).CreateView();
        view.DataContext = widget.Content;
        return view;
    }

    /// <summary>
    /// The widget's own title-bar content (<see cref="WidgetCatalogDefinition.CreateTitle"/>),
    /// or null when it keeps the shell's title text.
    /// </summary>
    public static Control? CreateTitle(WidgetItem widget)
    {
        // A null title means the widget keeps the shell's title text, so no data context is set.
        var title = WidgetCatalog.Get(widget.Tool).CreateTitle();
        if (title is null)
            return null;

        title.DataContext = widget.Content;
        return title;
    }
}
