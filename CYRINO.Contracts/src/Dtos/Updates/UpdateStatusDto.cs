/*
 * Reports update status: the running version, the current UpdateState, and an optional latest
 * version, page link, reason install is blocked, progress and error.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Updates;

public class UpdateStatusDto
{
    public string CurrentVersion { get; set; } = string.Empty;
    public UpdateState State { get; set; }
    public string? LatestVersion { get; set; }
    public string? ReleasePageUrl { get; set; }
    public string? CannotInstallReason { get; set; }
    public double? Progress { get; set; }
    public string? Error { get; set; }
}
