/*
 * A stored chart template; unlike its DTO, its Id, Name and Settings may be null.
 */
namespace CYRINO.Contracts.Entities;

public class ChartTemplateEntity
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public int Version { get; set; }
    public ChartTemplateSettingsEntity? Settings { get; set; }
}
