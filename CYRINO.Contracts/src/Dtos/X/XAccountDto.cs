/*
 * Describes one X account: its ids and names, avatar, state with a message, last-read time and
 * next retry time. ProviderCode is derived from ScreenName, so "abc" gives "@abc".
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.X;

public class XAccountDto
{
    /// <summary>screen_name without the @, for lookup and keys.</summary>
    public string ScreenName { get; set; } = string.Empty;

    public string UserId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    public string? AvatarUrl { get; set; }

    /// <summary>@screen_name.</summary>
    public string ProviderCode => "@" + ScreenName;

    public XAccountState State { get; set; }

    public string? Message { get; set; }

    public DateTimeOffset? LastReadAt { get; set; }

    public DateTimeOffset? RetryAt { get; set; }
}
