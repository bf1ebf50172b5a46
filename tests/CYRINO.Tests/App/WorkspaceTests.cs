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
    public Task WidgetDocksFloatsAndReturnsToTheCenter() => AppHost.RunAsync(() =>
    {
        var workspace = Create(new LayoutDto());
        var positions = workspace.Spawn(WorkspaceTool.Positions);

        workspace.Drop(positions, WidgetDock.Right);
        Assert.Contains(positions, workspace.Right);
        Assert.Same(positions, workspace.RightActive);

        workspace.Drop(positions, WidgetDock.Floating);
        Assert.True(positions.IsFloating);
        Assert.Contains(positions, workspace.Floating);
        Assert.DoesNotContain(positions, workspace.Right);
        Assert.Null(workspace.RightActive);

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
        var layout = new LayoutDto();
        workspace.FillLayout(layout);

        settings.SaveLayout(layout);
        var restored = Create(settings.GetLayout());

        Assert.Equal(workspace.Widgets.Select(x => (x.Id, x.Tool, x.Dock)).OrderBy(x => x.Id),
            restored.Widgets.Select(x => (x.Id, x.Tool, x.Dock)).OrderBy(x => x.Id));
        Assert.Equal(workspace.LeftActive!.Id, restored.LeftActive!.Id);
        var copy = restored.Find(floating.Id)!;
        Assert.Equal((120d, 480d), (copy.FloatX, copy.FloatWidth));
        Assert.Equal(CenterLayoutHelpers.GetWidgetIds(workspace.CenterRoot), CenterLayoutHelpers.GetWidgetIds(restored.CenterRoot));
        return Task.CompletedTask;
    });
}
