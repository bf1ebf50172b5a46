/*
 * Holds an optional gateway path and a list of version names.
 */
namespace CYRINO.Contracts.Dtos.Gateway;

public class GatewayInstallDto
{
    public string? GatewayPath { get; set; }
    public IReadOnlyList<string> GatewayVersions { get; set; } = Array.Empty<string>();
}
