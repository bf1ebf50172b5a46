/*
 * Exposes the main workspace of the shared WorkspaceWindows and forwards tool commands to it.
 * Layout filling combines the main workspace, the other windows and the last chart's settings.
 */
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.App.Widgets.Chart;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Pages.TradingPage;

public class TradingPageViewModel : ViewModelBase
{
    private readonly WorkspaceWindows _windows;

    public TradingPageViewModel(WorkspaceWindows windows)
    {
        _windows = windows;
        // Main can be replaced, and raising the change for Workspace makes bindings pick up the
        // new instance.
        _windows.MainChanged += () => OnPropertyChanged(nameof(Workspace));
    }

    public WorkspaceViewModel Workspace => _windows.Main;

    public void ShowTool(WorkspaceTool tool) => Workspace.Show(tool);

    public void SpawnTool(WorkspaceTool tool) => Workspace.Spawn(tool);

    public void FocusTool(WorkspaceTool tool) => Workspace.Focus(tool);

    public void ToggleTool(WorkspaceTool tool) => Workspace.Toggle(tool);

    public void ToggleFullscreen() => Workspace.ToggleFullscreen();

    public void CycleView(int step) => Workspace.CycleView(step);

    public void FillLayout(LayoutDto layout)
    {
        Workspace.FillLayout(layout);
        _windows.FillLayout(layout);
        // With several charts open, the last chart in Widgets order decides the layout's timeframe
        // and period; with none, these fields keep whatever the fills above wrote.
        if (Workspace.Widgets.Select(x => x.Content).OfType<ChartViewModel>().LastOrDefault() is { } chart)
        {
            layout.ChartTimeframe = chart.SelectedTimeframe.Value;
            layout.ChartPeriod = chart.SelectedPeriod.Value;
        }
    }

    public void RefreshAll() => _windows.RefreshAll();
}
