/*
 * Exercises the workspace model: spawning and closing widgets, fullscreen, docking to a side,
 * floating and the centre, moving a widget between two workspace windows by dragging its header,
 * and saving a layout through the settings manager and reading it back. Most tests build a
 * WorkspaceViewModel straight from an empty LayoutDto; the drag and save tests also start the
 * program's host for WorkspaceWindows and ISettingsManager.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.VisualTree;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Tests.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.Tests.App;

[Collection(nameof(AppDataCollection))]
public sealed class WorkspaceTests
{
    /// <summary>
    /// Passes a function that returns null for whatever it receives, and the layout to start from.
    /// </summary>
    private static WorkspaceViewModel Create(WorkspaceLayoutDto layout) => new(_ => null, layout);

    [Fact]
    public Task OpenedWidgetIsPlacedAndClosedWidgetLeaves() => AppHost.RunAsync(() =>
    {
        var workspace = Create(new LayoutDto());

        var orders = workspace.Spawn(WorkspaceTool.Orders);

        Assert.Contains(orders, workspace.Widgets);
        Assert.True(orders.IsOpen);
        Assert.Same(orders, workspace.CurrentWidget);
        workspace.Close(orders);
        Assert.DoesNotContain(orders, workspace.Widgets);
        Assert.False(orders.IsOpen);
        return Task.CompletedTask;
    });

    [Fact]
    public Task ClosingTheFullscreenWidgetLeavesTheWorkspaceUsable() => AppHost.RunAsync(() =>
    {
        var workspace = Create(new LayoutDto());
        var orders = workspace.Spawn(WorkspaceTool.Orders);
        workspace.ToggleFullscreen(orders);

        // Closing the widget that is fullscreen must clear both FullscreenWidget and CurrentWidget
        // rather than leave them pointing at a removed widget.
        workspace.Close(orders);

        Assert.Null(workspace.FullscreenWidget);
        Assert.Null(workspace.CurrentWidget);
        return Task.CompletedTask;
    });

    [Fact]
    public Task WidgetDraggedIntoAnotherWindowMovesThere() => AppHost.RunAsync(async () =>
    {
        using var app = new AppHost();
        var windows = app.Host.Services.GetRequiredService<WorkspaceWindows>();
        var second = windows.Open().Workspace;
        var notes = windows.Main.Spawn(WorkspaceTool.Notes);
        Window from = new() { Width = 500, Height = 400, Content = new WorkspaceView { DataContext = windows.Main } };
        Window to = new() { Width = 1200, Height = 800, Content = new WorkspaceView { DataContext = second } };
        from.Show();
        to.Show();
        // Frames are created after layout runs, so wait until the first window shows a WidgetFrame
        // before reading its position.
        await AppHost.WaitForAsync(() => from.GetVisualDescendants().OfType<WidgetFrame>().Any());
        // Point (40, 10) inside the frame is taken as its header; TranslatePoint turns it into the
        // first window's coordinates for the simulated mouse.
        var header = from.GetVisualDescendants().OfType<WidgetFrame>().First().TranslatePoint(new Point(40, 10), from)!.Value;

        // Pressed on the header, released over the second window, outside the first.
        from.MouseDown(header, MouseButton.Left);
        // x = 800 lies beyond the first window's width of 500 but within the second window's 1200.
        from.MouseMove(new Point(800, 400));
        from.MouseUp(new Point(800, 400), MouseButton.Left);

        // The move counts as done once the second workspace holds the widget; it must also have
        // left the first and appear in the second's centre tree.
        await AppHost.WaitForAsync(() => second.Widgets.Contains(notes));
        Assert.DoesNotContain(notes, windows.Main.Widgets);
        Assert.Contains(notes.Id, CenterLayoutHelpers.GetWidgetIds(second.SelectedView.Root));
        from.Close();
        to.Close();
    });

    [Fact]
    public Task WidgetDocksFloatsAndReturnsToTheCenter() => AppHost.RunAsync(() =>
    {
        var workspace = Create(new LayoutDto());
        var positions = workspace.Spawn(WorkspaceTool.Positions);

        // Docking right makes the widget that side's active one; floating it afterwards leaves the
        // right side empty, so RightActive becomes null.
        workspace.Drop(positions, WidgetDock.Right);
        Assert.Contains(positions, workspace.Right);
        Assert.Same(positions, workspace.RightActive);

        workspace.Drop(positions, WidgetDock.Floating);
        Assert.True(positions.IsFloating);
        Assert.Contains(positions, workspace.Floating);
        Assert.DoesNotContain(positions, workspace.Right);
        Assert.Null(workspace.RightActive);

        // Dropping to the centre takes the widget out of Floating and puts its Id into the centre
        // layout tree.
        workspace.Drop(positions, WidgetDock.Center);
        Assert.Empty(workspace.Floating);
        Assert.Contains(positions.Id, CenterLayoutHelpers.GetWidgetIds(workspace.CenterRoot));
        return Task.CompletedTask;
    });

    [Fact]
    public Task LayoutSurvivesASaveAndLoadThroughTheSettings() => AppHost.RunAsync(() =>
    {
        using var app = new AppHost();
        var settings = app.Host.Services.GetRequiredService<ISettingsManager>();
        var workspace = Create(new LayoutDto());
        var floating = workspace.Spawn(WorkspaceTool.Orders);
        workspace.Drop(floating, WidgetDock.Floating);
        floating.FloatX = 120;
        floating.FloatWidth = 480;
        workspace.Drop(workspace.Spawn(WorkspaceTool.Chart), WidgetDock.Center);
        workspace.Drop(workspace.Spawn(WorkspaceTool.Watchlist), WidgetDock.Left);
        // FillLayout writes the workspace into a fresh LayoutDto, which passes through SaveLayout
        // and GetLayout before a second workspace is built from it.
        var layout = new LayoutDto();
        workspace.FillLayout(layout);

        settings.SaveLayout(layout);
        var restored = Create(settings.GetLayout());

        // Widgets are compared as (Id, tool, dock) sorted by Id, so the order in which they are
        // restored does not matter.
        Assert.Equal(workspace.Widgets.Select(x => (x.Id, x.Tool, x.Dock)).OrderBy(x => x.Id),
            restored.Widgets.Select(x => (x.Id, x.Tool, x.Dock)).OrderBy(x => x.Id));
        Assert.Equal(workspace.LeftActive!.Id, restored.LeftActive!.Id);
        var copy = restored.Find(floating.Id)!;
        // Floating geometry must survive as well: X 120 and width 480, as set before saving.
        Assert.Equal((120d, 480d), (copy.FloatX, copy.FloatWidth));
        Assert.Equal(CenterLayoutHelpers.GetWidgetIds(workspace.CenterRoot), CenterLayoutHelpers.GetWidgetIds(restored.CenterRoot));
        return Task.CompletedTask;
    });
}
