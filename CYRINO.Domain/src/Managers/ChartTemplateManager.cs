/*
 * Keeps named chart templates inside the shared settings object from ISettingsRepository. Reads
 * pass a projection callback to Read, while writes load settings with Get, change the list that
 * ChartTemplateHelpers.GetTemplates returns, and then pass the whole settings object to Save. The
 * default template is kept as an id on settings, and every DTO is built with that id through
 * ToDto. Only Save and UpdateSettings raise TemplateSaved. Export and Import move templates to and
 * from a serialized file string.
 */
using DrabeTia.Exceptions;
using DrabeTia.Validation.Domain;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Dtos.ChartTemplates;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.ChartTemplates;

namespace CYRINO.Domain.Managers;

public class ChartTemplateManager : IChartTemplateManager
{
    private readonly ISettingsRepository _settingsRepository;

    public ChartTemplateManager(ISettingsRepository settingsRepository)
    {
        _settingsRepository = settingsRepository;
    }

    /// <summary>
    /// Raised with the resulting DTO only after Save or UpdateSettings has persisted; handlers run
    /// synchronously before the method returns.
    /// </summary>
    public event Action<ChartTemplateDto>? TemplateSaved;

    #region IChartTemplateManager Members

    public IReadOnlyList<ChartTemplateDto> GetTemplates()
    {
        return _settingsRepository.Read<IReadOnlyList<ChartTemplateDto>>(settings =>
        {
            var templates = new List<ChartTemplateDto>();
            // Sorted by name, case-insensitive under the current culture, so "alpha" comes before
            // "Beta"; each DTO gets the default id.
            templates.AddRange(ChartTemplateHelpers.GetTemplates(settings).OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(x => ChartTemplateHelpers.ToDto(x, settings.DefaultChartTemplateId)));
            return templates.AsReadOnly();
        });
    }

    public ChartTemplateDto? GetTemplate(string id)
    {
        return _settingsRepository.Read(settings => ChartTemplateHelpers.GetDto(settings, id));
    }

    public ChartTemplateDto? FindByName(string name)
    {
        return _settingsRepository.Read(settings =>
        {
            var entity = ChartTemplateHelpers.FindByName(ChartTemplateHelpers.GetTemplates(settings), name);
            return entity == null ? null : ChartTemplateHelpers.ToDto(entity, settings.DefaultChartTemplateId);
        });
    }

    public ChartTemplateDto? GetDefault()
    {
        return _settingsRepository.Read(settings =>
        {
            var id = settings.DefaultChartTemplateId;
            // A null default id short-circuits to null without a lookup.
            return id == null ? null : ChartTemplateHelpers.GetDto(settings, id);
        });
    }

    public ChartTemplateDto Save(SaveChartTemplateRequest request)
    {
        request.Validate();
        // The trimmed name is used both for the duplicate lookup and for a new entity.
        var name = request.Name.Trim();
        var settings = _settingsRepository.Get();
        var templates = ChartTemplateHelpers.GetTemplates(settings);
        var existing = ChartTemplateHelpers.FindByName(templates, name);
        // With Overwrite set, the match keeps its id and stored name; only its settings are
        // replaced.
        if (existing != null && !request.Overwrite)
            throw new DrabeTiaBadRequestException(ValidationCodes.ChartTemplateValidationCodes.TemplateNameExists.GetValidationMessage(existing.Name));

        // New ids use the Guid "N" format: 32 hex digits without hyphens.
        var entity = ChartTemplateHelpers.ToEntity(existing?.Id ?? Guid.NewGuid().ToString("N"), existing?.Name ?? name, request.Settings);
        if (existing == null) templates.Add(entity);
        else templates[templates.IndexOf(existing)] = entity;

        _settingsRepository.Save(settings);

        var dto = ChartTemplateHelpers.ToDto(entity, settings.DefaultChartTemplateId);
        TemplateSaved?.Invoke(dto);
        return dto;
    }

    public ChartTemplateDto UpdateSettings(UpdateChartTemplateSettingsRequest request)
    {
        request.Validate();
        var settings = _settingsRepository.Get();
        var templates = ChartTemplateHelpers.GetTemplates(settings);
        // Matched by exact id; the name is left as stored and only the settings change.
        var existing = templates.FirstOrDefault(x => x.Id == request.Id) ?? throw new DrabeTiaBadRequestException(ValidationCodes.ChartTemplateValidationCodes.TemplateNotFound.GetValidationMessage());
        var entity = ChartTemplateHelpers.ToEntity(existing.Id, existing.Name, request.Settings);
        templates[templates.IndexOf(existing)] = entity;
        _settingsRepository.Save(settings);

        var dto = ChartTemplateHelpers.ToDto(entity, settings.DefaultChartTemplateId);
        TemplateSaved?.Invoke(dto);
        return dto;
    }

    public ChartTemplateDto Rename(RenameChartTemplateRequest request)
    {
        request.Validate();
        var name = request.Name.Trim();
        var settings = _settingsRepository.Get();
        var templates = ChartTemplateHelpers.GetTemplates(settings);
        var existing = templates.FirstOrDefault(x => x.Id == request.Id) ?? throw new DrabeTiaBadRequestException(ValidationCodes.ChartTemplateValidationCodes.TemplateNotFound.GetValidationMessage());
        var conflict = ChartTemplateHelpers.FindByName(templates, name);
        // ReferenceEquals lets a template be renamed to a name that matches only itself.
        if (conflict != null && !ReferenceEquals(conflict, existing))
            throw new DrabeTiaBadRequestException(ValidationCodes.ChartTemplateValidationCodes.TemplateNameExists.GetValidationMessage(conflict.Name));

        // The entity is changed in place rather than replaced, and no TemplateSaved event is
        // raised.
        existing.Name = name;
        _settingsRepository.Save(settings);
        return ChartTemplateHelpers.ToDto(existing, settings.DefaultChartTemplateId);
    }

    public void Delete(string id)
    {
        var settings = _settingsRepository.Get();
        var templates = ChartTemplateHelpers.GetTemplates(settings);
        // An unknown id removes nothing, so the method returns quietly without saving.
        var removed = templates.RemoveAll(x => x.Id == id);
        if (removed == 0) return;
        // Clearing the default keeps it from pointing at the removed template.
        if (settings.DefaultChartTemplateId == id) settings.DefaultChartTemplateId = null;
        _settingsRepository.Save(settings);
    }

    public void SetDefault(string? id)
    {
        var settings = _settingsRepository.Get();
        // A null id clears the default; a non-null id must name an existing template.
        if (id != null && !ChartTemplateHelpers.GetTemplates(settings).Any(x => x.Id == id))
            throw new DrabeTiaBadRequestException(ValidationCodes.ChartTemplateValidationCodes.TemplateNotFound.GetValidationMessage());
        settings.DefaultChartTemplateId = id;
        _settingsRepository.Save(settings);
    }

    public string Export(IReadOnlyCollection<string>? ids = null)
    {
        // A null ids collection exports every template; ids with no match are simply skipped.
        return ChartTemplateHelpers.SerializeFile(ChartTemplateHelpers.GetTemplates(_settingsRepository.Get())
            .Where(x => ids == null || ids.Contains(x.Id))
            .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
    }

    public IReadOnlyList<ChartTemplateDto> Import(string json)
    {
        // Length counts UTF-16 chars, so the limit is 2,097,152 characters, not bytes.
        if (json.Length > 2 * 1024 * 1024)
            throw new DrabeTiaBadRequestException(ValidationCodes.ChartTemplateValidationCodes.FileTooLarge.GetValidationMessage(2));

        var file = ChartTemplateHelpers.ParseFile(json)
            ?? throw new DrabeTiaBadRequestException(ValidationCodes.ChartTemplateValidationCodes.InvalidTemplateFile.GetValidationMessage());

        // A missing template list becomes empty and null entries are dropped, and the request is
        // validated before any settings are loaded.
        var request = new ImportChartTemplatesRequest
        {
            Format = file.Format,
            Templates = new List<ChartTemplateDto>((file.Templates ?? new List<ChartTemplateEntity>()).Where(x => x != null).Select(x => ChartTemplateHelpers.ToDto(x, null)))
        };
        request.Validate();

        var settings = _settingsRepository.Get();
        var templates = ChartTemplateHelpers.GetTemplates(settings);
        var imported = new List<ChartTemplateEntity>();
        foreach (var dto in request.Templates)
        {
            // File ids are discarded in favour of fresh ones. Because templates grows on each
            // pass, later names are checked against names added earlier in the same import, so two
            // entries with one name cannot collide.
            var entity = ChartTemplateHelpers.ToEntity(Guid.NewGuid().ToString("N"), ChartTemplateHelpers.GetFreeName(dto.Name, templates.Select(x => x.Name)), dto.Settings);
            templates.Add(entity);
            imported.Add(entity);
        }
        // One Save persists the whole batch after every entry is added.
        _settingsRepository.Save(settings);

        var result = new List<ChartTemplateDto>();
        // Results follow the order of the imported file.
        result.AddRange(imported.Select(x => ChartTemplateHelpers.ToDto(x, settings.DefaultChartTemplateId)));
        return result.AsReadOnly();
    }

    #endregion
}
