/*
 * Immutable value bundling a center view's id, name, root node and widgets.
 */
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
namespace CYRINO.App.Workspace;
public sealed record CenterViewTransfer(string Id, string Name, CenterNodeDto Root, IReadOnlyList<WidgetItem> Widgets);
