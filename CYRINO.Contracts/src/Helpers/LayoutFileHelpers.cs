using CYRINO.Contracts.Dtos.ChartTemplates;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// The layout file: the layout with the chart templates and the default template id, read and
/// written like the chart template files.
/// </summary>
public static class LayoutFileHelpers
{
    public static string SerializeFile(LayoutEntity layout, IEnumerable<ChartTemplateEntity> templates, string? defaultChartTemplateId)
    {
        return System.Text.Json.JsonSerializer.Serialize(new LayoutFileEntity
        {
            Format = "LimitlessTrading.Layout",
            Version = 1,
            Layout = layout,
            ChartTemplates = templates.ToList(),
            DefaultChartTemplateId = defaultChartTemplateId,
        }, ChartTemplateHelpers.FileJsonOptions);
    }

    /// <summary>Null for malformed JSON.</summary>
    public static LayoutFileEntity? ParseFile(string json)
    {
        try { return System.Text.Json.JsonSerializer.Deserialize<LayoutFileEntity>(json, ChartTemplateHelpers.FileJsonOptions); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    public static IEnumerable<ChartTemplateDto> GetChartTemplates(LayoutFileEntity file)
    {
        return (file.ChartTemplates ?? []).Where(x => x is not null).Select(x => ChartTemplateHelpers.ToDto(x, file.DefaultChartTemplateId));
    }

    /// <summary>
    /// A template whose name is stored already replaces that template, keeping its id; the others
    /// are added with new ids. The file's default template becomes the default.
    /// </summary>
    public static (int Added, int Replaced) ImportChartTemplates(SettingsEntity settings, LayoutFileEntity file)
    {
        List<ChartTemplateEntity> templates = ChartTemplateHelpers.GetTemplates(settings);
        int added = 0, replaced = 0;
        foreach (ChartTemplateDto template in GetChartTemplates(file))
        {
            ChartTemplateEntity? existing = ChartTemplateHelpers.FindByName(templates, template.Name);
            ChartTemplateEntity entity = ChartTemplateHelpers.ToEntity(existing?.Id ?? Guid.NewGuid().ToString("N"), template.Name.Trim(), template.Settings);
            if (existing is null)
            {
                templates.Add(entity);
                added++;
            }
            else
            {
                templates[templates.IndexOf(existing)] = entity;
                replaced++;
            }
            if (template.IsDefault)
                settings.DefaultChartTemplateId = entity.Id;
        }
        return (added, replaced);
    }
}
