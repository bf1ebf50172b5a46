/*
 * Carries chart template settings and a name to save them under; Overwrite is false unless set,
 * and Settings starts as a new instance.
 */
using CYRINO.Contracts.Dtos.ChartTemplates;

namespace CYRINO.Contracts.Requests.ChartTemplates;

public class SaveChartTemplateRequest
{
    public bool Overwrite { get; set; }

    public string Name { get; set; } = string.Empty;

    public ChartTemplateSettingsDto Settings { get; set; } = new();
}
