/*
 * A named, versioned chart template whose Settings starts as a new empty object rather than null.
 */
namespace CYRINO.Contracts.Dtos.ChartTemplates;

public class ChartTemplateDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int Version { get; set; }
    public bool IsDefault { get; set; }
    public ChartTemplateSettingsDto Settings { get; set; } = new();
}
