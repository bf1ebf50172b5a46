/*
 * Copies the layout part of a workspace window between entity and DTO in both directions: side
 * panel sizes, docked widget ids, widgets, center views, selected view and center node. The window
 * mappers set their own fields and then call Fill. Each overload writes into the target it is
 * given and returns that same object.
 */
namespace CYRINO.Contracts.DtoMappings.Settings;

using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Entities;

// Shared layout mapping for the workspace window mappers.
internal static class WorkspaceLayoutMapping
{
    /// <summary>
    /// The generic T lets a caller pass a subclass such as WorkspaceWindowDto and get it back typed
    /// as that subclass, without a cast.
    /// </summary>
    public static T Fill<T>(T target, WorkspaceLayoutEntity source)
        where T : WorkspaceLayoutDto
    {
        target.LeftWidth = source.LeftWidth;
        target.RightWidth = source.RightWidth;
        target.BottomHeight = source.BottomHeight;
        target.LeftWidgetId = source.LeftWidgetId;
        target.RightWidgetId = source.RightWidgetId;
        target.BottomWidgetId = source.BottomWidgetId;
        // Widgets and Views are rebuilt as new lists, with fresh element mappers on each call.
        // Both source lists must be non-null.
        target.Widgets = source.Widgets.Select(new WidgetPlacementDtoMapper().ToMapped).ToList();
        target.Views = source.Views.Select(new CenterViewDtoMapper().ToMapped).ToList();
        target.SelectedViewId = source.SelectedViewId;
        // A missing center node stays null; otherwise CenterNodeDtoMapper maps it.
        target.Center = source.Center is { } center ? new CenterNodeDtoMapper().ToMapped(center) : null;
        return target;
    }

    public static T Fill<T>(T target, WorkspaceLayoutDto source)
        where T : WorkspaceLayoutEntity
    {
        target.LeftWidth = source.LeftWidth;
        target.RightWidth = source.RightWidth;
        target.BottomHeight = source.BottomHeight;
        target.LeftWidgetId = source.LeftWidgetId;
        target.RightWidgetId = source.RightWidgetId;
        target.BottomWidgetId = source.BottomWidgetId;
        // The same rules apply in this direction: Widgets and Views must be non-null and become
        // new lists.
        target.Widgets = source.Widgets.Select(new WidgetPlacementEntityMapper().ToMapped).ToList();
        target.Views = source.Views.Select(new CenterViewEntityMapper().ToMapped).ToList();
        target.SelectedViewId = source.SelectedViewId;
        // A missing center node stays null here too.
        target.Center = source.Center is { } center ? new CenterNodeEntityMapper().ToMapped(center) : null;
        return target;
    }
}
