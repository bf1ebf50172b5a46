/*
 * Provides one static items-panel template, shared by all instances, that lays items out in a
 * horizontal row.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

namespace CYRINO.App.Workspace;

public partial class WorkspaceView : UserControl
{
    /// <summary>
    /// Each build of this template runs the lambda and creates a new StackPanel, so no panel
    /// instance is shared.
    /// </summary>
    private static readonly ITemplate<Panel?> HorizontalItemsPanel =
        new FuncTemplate<Panel?>(() => new StackPanel
        {
            Orientation = Orientation.Horizontal
        });
}
