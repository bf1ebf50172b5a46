/*
 * Wraps community replies: a raw API response with status, body, parsed value and retry data, and
 * a simpler result reporting errors, a needed login or not-found.
 */
using System.Text.Json;

namespace CYRINO.Contracts.Dtos.Community;

public class CommunityApiResponseDto<T>
{
    public int? StatusCode { get; set; }
    public string Body { get; set; } = string.Empty;
    public T? Value { get; set; }
    /// <summary>
    /// Only a 2xx status counts as success, so 199, 300 or a null StatusCode all report failure.
    /// </summary>
    public bool IsSuccess => StatusCode is >= 200 and < 300;
    public System.TimeSpan? RetryAfter { get; set; }
    public bool IsTimedOut { get; set; }
    public string? Error { get; set; }
}

public class CommunityResultDto
{
    public string? Error { get; set; }
    /// <summary>
    /// A result with no error still fails when NeedsLogIn is set, while IsNotFound does not affect
    /// success.
    /// </summary>
    public bool IsSuccess => Error is null && !NeedsLogIn;
    public bool NeedsLogIn { get; set; }
    public bool IsNotFound { get; set; }
}

public class CommunityResultDto<T> : CommunityResultDto
{
    public T? Value { get; set; }
}
