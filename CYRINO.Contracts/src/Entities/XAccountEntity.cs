/*
 * One X account, identified by screen name and user id, with its display name and an optional
 * avatar URL.
 */
namespace CYRINO.Contracts.Entities;

public class XAccountEntity
{
    public string ScreenName { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? AvatarUrl { get; set; }
}
