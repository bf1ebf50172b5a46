/*
 * Carries new settings for the template with this Id; Settings starts as a new instance.
 */
using CYRINO.Contracts.Dtos.ChartTemplates;

namespace CYRINO.Contracts.Requests.ChartTemplates;

public class UpdateChartTemplateSettingsRequest
{
    public string Id { get; set; } = string.Empty;

    public ChartTemplateSettingsDto Settings { get; set; } = new();
}
