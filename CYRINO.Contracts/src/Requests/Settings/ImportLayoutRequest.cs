/*
 * Carries layout data as one JSON string, starting empty rather than null.
 */
namespace CYRINO.Contracts.Requests.Settings;

public class ImportLayoutRequest
{
    public string Json { get; set; } = string.Empty;
}
