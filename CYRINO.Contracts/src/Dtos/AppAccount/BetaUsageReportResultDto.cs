namespace CYRINO.Contracts.Dtos.AppAccount;

// Outcome of one use report. IsStored is false on a duplicate or an unbelievable payload,
// which are a decided answer (IsRejected) and not failures to retry.
public class BetaUsageReportResultDto
{
    public bool IsStored { get; set; }
    /// <summary>
    /// When rejected, resending the same report cannot succeed.
    /// </summary>
    public bool IsRejected { get; set; }
    public bool NeedsLogIn { get; set; }
    public bool IsUnreachable { get; set; }
    /// <summary>
    /// Set when the site asked for a wait before the next attempt.
    /// </summary>
    public TimeSpan? RetryAfter { get; set; }
    public string? Error { get; set; }
}
