/*
 * Names a template by Id and gives its new Name; both are empty by default.
 */
namespace CYRINO.Contracts.Requests.ChartTemplates;

public class RenameChartTemplateRequest
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}
