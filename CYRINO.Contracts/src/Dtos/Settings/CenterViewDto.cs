/*
 * A named view whose layout tree starts at Root, which may be null.
 */
namespace CYRINO.Contracts.Dtos.Settings;

public class CenterViewDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public CenterNodeDto? Root { get; set; }
}
