/*
 * Contract for app releases: the current version, an asset suffix, and a reason installing cannot
 * happen, which can be null. It fetches the latest release or all of them, downloads an asset with
 * optional progress, applies and restarts, and cleans up.
 */
using CYRINO.Contracts.Dtos.Updates;

namespace CYRINO.Contracts.Interfaces.IProcesses;

public interface IAppUpdater
{
    string CurrentVersion { get; }
    string AssetSuffix { get; }
    string? CannotInstallReason { get; }
    Task<AppReleaseDto> GetLatestReleaseAsync(CancellationToken cancellationToken = default);
    Task<List<AppReleaseDto>> GetReleasesAsync(CancellationToken cancellationToken = default);
    Task DownloadAsync(AppReleaseAssetDto asset, IProgress<double>? progress = null, CancellationToken cancellationToken = default);
    void ApplyAndRestart();
    void CleanUp();
}
