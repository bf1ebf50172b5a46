namespace CYRINO.Contracts.Dtos.AppAccount;

// An HTTP response the site portal service returns when it reaches the site. StatusCode
// is null when no response came (IsTimedOut separates a timeout from a refused connection);
// a non-null value with a non-null Error is a reached-but-failed call (an unsupported scheme).
public class SiteApiResponseDto
{
    public string Body { get; set; } = string.Empty;
    /// <summary>
    /// Null means no response arrived at all, and IsTimedOut then tells whether the call timed out.
    /// </summary>
    public int? StatusCode { get; set; }
    /// <summary>
    /// Taken from the response when the site sends one.
    /// </summary>
    public TimeSpan? RetryAfter { get; set; }
    public bool IsTimedOut { get; set; }
    public string? Error { get; set; }
}
