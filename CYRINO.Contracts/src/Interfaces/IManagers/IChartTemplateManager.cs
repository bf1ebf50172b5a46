using CYRINO.Contracts.Dtos.ChartTemplates;
using CYRINO.Contracts.Requests.ChartTemplates;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Chart templates — named, full chart specifications with a click-to-apply default.
/// ChartManager applies the default to every new chart; the page raises <see cref="TemplateSaved"/>
/// so already-mounted charts adopt a saved default too.
/// </summary>
public interface IChartTemplateManager
{
    /// <summary>
    /// Carries the saved template itself, so a mounted chart can adopt it without a second lookup
    /// through GetTemplate.
    /// </summary>
    event Action<ChartTemplateDto> TemplateSaved;

    /// <summary>
    /// Returns the whole set with no filter or paging.
    /// </summary>
    IReadOnlyList<ChartTemplateDto> GetTemplates();
    /// <summary>
    /// Returns null for an unknown id, so a caller holding a stale id after Delete gets nothing
    /// rather than an exception.
    /// </summary>
    ChartTemplateDto? GetTemplate(string id);
    /// <summary>
    /// Also returns null when no template has the name. Import can leave copies under matching
    /// names, so an id is the stable handle and a name is not.
    /// </summary>
    ChartTemplateDto? FindByName(string name);

    /// <summary>The designated default, or null if none — ChartManager then applies its defaults.</summary>
    ChartTemplateDto? GetDefault();

    /// <summary>
    /// Save, UpdateSettings and Rename each return the template as stored. A caller should keep
    /// that result rather than the request it sent.
    /// </summary>
    ChartTemplateDto Save(SaveChartTemplateRequest request);
    ChartTemplateDto UpdateSettings(UpdateChartTemplateSettingsRequest request);
    ChartTemplateDto Rename(RenameChartTemplateRequest request);
    /// <summary>
    /// Delete and SetDefault key on the id alone and return nothing. Whether the template exists
    /// can only be checked beforehand through GetTemplate.
    /// </summary>
    void Delete(string id);
    void SetDefault(string id);

    /// <summary>Export selected templates (or all) as a JSON document for backup or sharing.</summary>
    string Export(IReadOnlyCollection<string>? ids = null);

    /// <summary>Import a JSON document; templates whose names match existing ones become copies. Returns what was imported.</summary>
    IReadOnlyList<ChartTemplateDto> Import(string json);
}
