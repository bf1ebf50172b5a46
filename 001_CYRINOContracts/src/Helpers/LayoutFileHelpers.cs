using System.Text.Json;
using CYRINO.Contracts.Dtos.ChartTemplates;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

/// <summary>Layout files: the layout with the chart templates and the default template.</summary>
public static class LayoutFileHelpers
{
    public const string Format = "LimitlessTrading.Layout";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public static string SerializeFile(LayoutEntity layout, List<ChartTemplateEntity> templates, string? defaultChartTemplateId) =>
        JsonSerializer.Serialize(new LayoutFileEntity
        {
            Format = Format,
            Version = 1,
            Layout = layout,
            ChartTemplates = templates,
            DefaultChartTemplateId = defaultChartTemplateId,
        }, JsonOptions);

    /// <summary>Null for malformed JSON.</summary>
    public static LayoutFileEntity? ParseFile(string json)
    {
        try { return JsonSerializer.Deserialize<LayoutFileEntity>(json, JsonOptions); }
        catch (JsonException) { return null; }
    }

    public static IReadOnlyList<ChartTemplateDto> GetChartTemplates(LayoutFileEntity file) =>
        [.. (file.ChartTemplates ?? []).Where(x => x != null).Select(x => ChartTemplateHelpers.ToDto(x, null))];

    /// <summary>
    /// Adds the file's templates to the settings; one with a stored template's name replaces that
    /// template's settings. The file's default template becomes the default.
    /// </summary>
    public static (int Added, int Replaced) ImportChartTemplates(SettingsEntity settings, LayoutFileEntity file)
    {
        var templates = ChartTemplateHelpers.GetTemplates(settings);
        int added = 0, replaced = 0;
        foreach (var source in (file.ChartTemplates ?? []).Where(x => x != null))
        {
            var dto = ChartTemplateHelpers.ToDto(source, null);
            var name = dto.Name.Trim();
            var stored = ChartTemplateHelpers.FindByName(templates, name);
            var entity = ChartTemplateHelpers.ToEntity(stored?.Id ?? Guid.NewGuid().ToString("N"), name, dto.Settings);
            if (stored != null)
            {
                templates[templates.IndexOf(stored)] = entity;
                replaced++;
            }
            else
            {
                templates.Add(entity);
                added++;
            }
            if (source.Id != null && source.Id == file.DefaultChartTemplateId)
                settings.DefaultChartTemplateId = entity.Id;
        }
        return (added, replaced);
    }
}
