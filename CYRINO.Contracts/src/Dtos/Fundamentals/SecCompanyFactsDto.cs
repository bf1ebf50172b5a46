/*
 * Holds an entity name and its list of SEC facts, which is empty by default.
 */
namespace CYRINO.Contracts.Dtos.Fundamentals;

public class SecCompanyFactsDto
{
    public string? EntityName { get; set; }
    public IReadOnlyList<SecFactDto> Facts { get; set; } = Array.Empty<SecFactDto>();
}
