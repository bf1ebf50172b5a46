/*
 * Describes one community tag by id and name, with an IsLtOnly flag.
 */
namespace CYRINO.Contracts.Dtos.Community;

public class CommunityTagDto
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsLtOnly { get; set; }
}
