/*
 * Manages the chart templates kept in the settings entity and the JSON files used to import and
 * export them. Stored entities are turned into DTOs through the mappers, and older template
 * versions are upgraded on the way out. Names are checked, trimmed and made unique
 * case-insensitively. Settings are validated, compared with a chart's current settings and merged
 * with it. Indicator copies and comparisons share one cap on the number of indicators.
 */
using CYRINO.Contracts.DtoMappings.ChartTemplates;
using CYRINO.Contracts.Dtos.ChartTemplates;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Helpers;

public static class ChartTemplateHelpers
{
    /// <summary>
    /// Caps how many indicators are copied or compared. GetSettingsError keeps its own constant
    /// with the same value of 16.
    /// </summary>
    private const int MaxIndicators = 16;

    /// <summary>
    /// Mutates the settings: a missing list is created and null entries are dropped. The live list
    /// is returned, so additions and removals by callers persist in the settings.
    /// </summary>
    public static List<ChartTemplateEntity> GetTemplates(SettingsEntity settings)
    {
        settings.ChartTemplates ??= [];
        settings.ChartTemplates.RemoveAll(x => x is null);
        return settings.ChartTemplates;
    }

    public static ChartTemplateDto ToDto(ChartTemplateEntity template, string? defaultId)
    {
        ChartTemplateDto dto = new ChartTemplateDtoMapper().ToMapped(template);
        // A null default id never marks a template as default.
        dto.IsDefault = defaultId != null && template.Id == defaultId;

        // Version 1 templates with a timeframe but no period get the Auto period.
        if (template.Version < 2)
        {
            if (dto.Settings.Timeframe is not null)
            {
                dto.Settings.Period ??= ChartPeriod.Auto;
            }
        }
        // Templates older than version 3 have a volume indicator added to their indicator list, if
        // they have one. Templates without an indicator list are left alone.
        if (template.Version < 3)
        {
            if (dto.Settings.Indicators is { } indicators) dto.Settings.Indicators = IndicatorHelpers.AddVolume(indicators);
        }

        return dto;
    }

    public static ChartTemplateDto? GetDto(SettingsEntity settings, string id)
    {
        ChartTemplateEntity? template = GetTemplates(settings).FirstOrDefault(x => x.Id == id);
        return template is null ? null : ToDto(template, settings.DefaultChartTemplateId);
    }

    public static ChartTemplateEntity ToEntity(string id, string name, ChartTemplateSettingsDto settings)
    {
        // New entities are stamped as version 3, so ToDto applies none of the upgrade steps to
        // them.
        return new ChartTemplateEntityMapper().ToMapped(new ChartTemplateDto { Id = id, Name = name, Version = 3, Settings = settings });
    }

    public static ChartTemplateEntity? FindByName(IEnumerable<ChartTemplateEntity> templates, string name)
    {
        // Matching trims the searched name and ignores case; the first match wins.
        return templates.FirstOrDefault(x => string.Equals(x.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public static string GetFreeName(string name, IEnumerable<string> existing)
    {
        // Existing names are compared case-insensitively, so "trend" blocks "Trend".
        HashSet<string> names = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);
        name = name.Trim();
        if (!names.Contains(name)) return name;
        for (int i = 2; ; i++)
        {
            string suffix = $" ({i})";
            // Suffixes start at 2. If the base plus the suffix would exceed 64 characters, the
            // base is cut and trailing spaces are trimmed. For example, a taken "Trend" becomes
            // "Trend (2)", or "Trend (3)" if that is also taken. The loop ends at the first free
            // candidate.
            string candidate = (name.Length + suffix.Length > 64 ? name[..(64 - suffix.Length)].TrimEnd() : name) + suffix;
            if (!names.Contains(candidate)) return candidate;
        }
    }

    public static string? GetNameError(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return ValidationCodes.ChartTemplateValidationCodes.CHTVC_001.GetValidationMessage();
        // Length is measured after trimming, matching the 64-character limit used by GetFreeName.
        if (name.Trim().Length > 64) return ValidationCodes.ChartTemplateValidationCodes.CHTVC_002.GetValidationMessage(64);
        return null;
    }

    /// <summary>
    /// Returns the first problem found, with the label placed in the message. A settings object
    /// with no indicator list skips all indicator checks.
    /// </summary>
    public static string? GetSettingsError(string label, ChartTemplateSettingsDto settings)
    {
        const int maxIndicators = 16;

        if (settings.Timeframe is { } timeframe && !Enum.IsDefined(timeframe))
            return ValidationCodes.ChartTemplateValidationCodes.CHTVC_008.GetValidationMessage(label);
        if (settings.Period is { } period && !Enum.IsDefined(period))
            return ValidationCodes.ChartTemplateValidationCodes.CHTVC_014.GetValidationMessage(label);
        if (settings.RightMargin is { } rightMargin && (!double.IsFinite(rightMargin) || rightMargin < 0))
            return ValidationCodes.ChartTemplateValidationCodes.CHTVC_012.GetValidationMessage(label);
        if (settings.Indicators is not { } indicators) return null;
        if (indicators.Count > maxIndicators)
            return ValidationCodes.ChartTemplateValidationCodes.CHTVC_009.GetValidationMessage(label, maxIndicators);

        foreach (IndicatorInstanceDto instance in indicators)
        {
            if (string.IsNullOrWhiteSpace(instance.DefinitionId))
                return ValidationCodes.ChartTemplateValidationCodes.CHTVC_010.GetValidationMessage(label);

            // Every input value must be finite; the input's name is reported with the error.
            foreach ((var name, var value) in instance.Inputs)
            {
                if (!double.IsFinite(value))
                    return ValidationCodes.ChartTemplateValidationCodes.CHTVC_011.GetValidationMessage(label, name);
            }
        }

        return null;
    }

    /// <summary>
    /// Keeps at most the first 16 indicators. It builds new input and colour dictionaries, so edits
    /// to the copies don't reach the source. A null PlotColors stays null.
    /// </summary>
    public static List<IndicatorInstanceDto> CopyIndicators(IEnumerable<IndicatorInstanceDto> indicators)
    {
        return indicators.Take(MaxIndicators).Select(x => new IndicatorInstanceDto
        {
            DefinitionId = x.DefinitionId,
            Inputs = new Dictionary<string, double>(x.Inputs),
            IsVisible = x.IsVisible,
            PlotColors = x.PlotColors is null ? null : new Dictionary<string, uint>(x.PlotColors),
        }).ToList();
    }

    /// <summary>
    /// Only properties set on the template are compared; a null template property matches any chart
    /// value. The right margin is compared after clamping to zero, as Merge does.
    /// </summary>
    public static bool Matches(ChartTemplateSettingsDto template, ChartTemplateSettingsDto chart)
    {
        if (template.Timeframe is { } timeframe && chart.Timeframe != timeframe) return false;
        if (template.Period is { } period && chart.Period != period) return false;
        if (template.RightMargin is { } rightMargin && chart.RightMargin != Math.Max(0, rightMargin)) return false;
        if (template.ShowEconomicEvents is { } showEconomicEvents && chart.ShowEconomicEvents != showEconomicEvents) return false;
        if (template.UseRegularTradingHours is { } regularTradingHours && chart.UseRegularTradingHours != regularTradingHours) return false;
        if (template.ShowPreviousClose is { } previousClose && chart.ShowPreviousClose != previousClose) return false;
        if (template.FilterBadPrints is { } filterBadPrints && chart.FilterBadPrints != filterBadPrints) return false;
        if (template.Indicators is not { } indicators) return true;
        // A chart with no indicators counts as an empty list. The comparison depends on order and
        // uses only the template's first 16 indicators.
        List<IndicatorInstanceDto> actual = chart.Indicators ?? [];
        List<IndicatorInstanceDto> desired = [.. indicators.Take(MaxIndicators)];
        return actual.Count == desired.Count && actual.Zip(desired).All(x => IndicatorMatches(x.First, x.Second));
    }

    /// <summary>
    /// True only when the template sets every property and the chart matches all of them.
    /// </summary>
    public static bool IsUpToDate(ChartTemplateSettingsDto template, ChartTemplateSettingsDto chart)
    {
        return template.Timeframe is not null
            && template.Period is not null
            && template.RightMargin is not null
            && template.Indicators is not null
            && template.ShowEconomicEvents is not null
            && template.UseRegularTradingHours is not null
            && template.ShowPreviousClose is not null
            && template.FilterBadPrints is not null
            && Matches(template, chart);
    }

    /// <summary>
    /// Chart values take precedence, template values fill gaps, and fixed defaults cover the rest.
    /// The right margin is clamped at zero: chart null and template -5 gives 0.
    /// </summary>
    public static ChartTemplateSettingsDto Merge(ChartTemplateSettingsDto template, ChartTemplateSettingsDto chart)
    {
        return new ChartTemplateSettingsDto
        {
            Timeframe = chart.Timeframe ?? template.Timeframe,
            Period = chart.Period ?? template.Period,
            RightMargin = Math.Max(0, chart.RightMargin ?? (template.RightMargin ?? 0)),
            Indicators = (chart.Indicators ?? template.Indicators ?? []).ToList(),
            ShowEconomicEvents = chart.ShowEconomicEvents ?? template.ShowEconomicEvents ?? true,
            UseRegularTradingHours = chart.UseRegularTradingHours ?? template.UseRegularTradingHours ?? false,
            ShowPreviousClose = chart.ShowPreviousClose ?? template.ShowPreviousClose ?? true,
            FilterBadPrints = chart.FilterBadPrints ?? template.FilterBadPrints ?? false,
        };
    }

    private static bool IndicatorMatches(IndicatorInstanceDto a, IndicatorInstanceDto b)
    {
        return a.DefinitionId == b.DefinitionId
            && a.IsVisible == b.IsVisible
            && DictionaryEquals(a.Inputs, b.Inputs)
            && DictionaryEquals(a.PlotColors ?? [], b.PlotColors ?? []);
    }

    private static bool DictionaryEquals<T>(IReadOnlyDictionary<string, T> a, IReadOnlyDictionary<string, T> b)
    {
        // Equal counts, plus every key of a found in b with an equal value, prove both maps hold
        // the same entries.
        return a.Count == b.Count && a.All(x => b.TryGetValue(x.Key, out T? value) && EqualityComparer<T>.Default.Equals(x.Value, value));
    }

    public static string SerializeFile(IEnumerable<ChartTemplateEntity> templates)
    {
        // Wraps the templates with a format tag and file version 3 before writing them as indented
        // JSON.
        return System.Text.Json.JsonSerializer.Serialize(new ChartTemplateFileEntity
        {
            Format = "SeltaRa.ChartTemplates",
            Version = 3,
            Templates = templates.ToList(),
        }, FileJsonOptions);
    }

    public static ChartTemplateFileEntity? ParseFile(string json)
    {
        // Malformed JSON returns null instead of throwing. Other exceptions still propagate.
        try { return System.Text.Json.JsonSerializer.Deserialize<ChartTemplateFileEntity>(json, FileJsonOptions); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    public static string GetFileName(string templateName)
    {
        // Adds the Windows-reserved characters to the platform's set so names stay portable. Each
        // such character becomes an underscore, so "A/B" gives "A_B.json".
        HashSet<char> invalid = Path.GetInvalidFileNameChars().Concat(['/', '\\', ':', '*', '?', '"', '<', '>', '|']).ToHashSet();
        string name = new(templateName.Trim().Select(x => invalid.Contains(x) ? '_' : x).ToArray());
        // A name that is empty after trimming falls back to "chart-templates".
        return $"{(name.Length > 0 ? name : "chart-templates")}.json";
    }

    /// <summary>
    /// Shared by export and import. Output uses camel-case names and string enums, and omits nulls.
    /// Input tolerates any name casing, comments and trailing commas.
    /// </summary>
    internal static readonly System.Text.Json.JsonSerializerOptions FileJsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        ReadCommentHandling = System.Text.Json.JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
    };
}
