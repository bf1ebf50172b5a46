/*
 * Carries templates to import along with a Format string; Templates defaults to an empty list and
 * Format to null.
 */
using CYRINO.Contracts.Dtos.ChartTemplates;

namespace CYRINO.Contracts.Requests.ChartTemplates;

public class ImportChartTemplatesRequest
{
    /// <summary>The format of the input.</summary>
    public string Format { get; set; }

    public IReadOnlyList<ChartTemplateDto> Templates { get; set; } = [];
}
