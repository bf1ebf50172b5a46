/*
 * Describes an X user: id, screen name, display name, optional avatar and protected flag.
 */
namespace CYRINO.Contracts.Dtos.X;

public class XUserDto
{
    public string Id { get; set; } = string.Empty;
    public string ScreenName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? AvatarUrl { get; set; }
    public bool IsProtected { get; set; }
}
