/*
 * Holds an optional format name, a version number and an optional list of chart templates.
 */
namespace CYRINO.Contracts.Entities;

public class ChartTemplateFileEntity
{
    public string? Format { get; set; }
    public int Version { get; set; }
    public List<ChartTemplateEntity>? Templates { get; set; }
}
