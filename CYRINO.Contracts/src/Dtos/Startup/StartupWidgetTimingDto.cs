/*
 * Holds one tool's startup timings: the view-model and view counts, their summed and worst
 * milliseconds, and TotalMs as the two sums added.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Startup;

public class StartupWidgetTimingDto
{
    public WorkspaceTool Tool { get; set; }
    public int ViewModels { get; set; }
    public double ViewModelMs { get; set; }
    public double ViewModelMaxMs { get; set; }
    public int Views { get; set; }
    public double ViewMs { get; set; }
    public double ViewMaxMs { get; set; }
    public double TotalMs => ViewModelMs + ViewMs;
}
