/*
 * Wraps a layout with its chart templates and default template id, under an optional format name
 * and a version number.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Entities;

public class LayoutFileEntity
{
    public string? Format { get; set; }
    public int Version { get; set; }
    public LayoutEntity? Layout { get; set; }
    public List<ChartTemplateEntity>? ChartTemplates { get; set; }
    public string? DefaultChartTemplateId { get; set; }
}
