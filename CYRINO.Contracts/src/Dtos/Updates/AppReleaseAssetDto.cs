/*
 * One downloadable release file with its size and download link; Digest may be null.
 */
namespace CYRINO.Contracts.Dtos.Updates;

public class AppReleaseAssetDto
{
    public string Name { get; set; } = string.Empty;
    public string DownloadUrl { get; set; } = string.Empty;
    public long Size { get; set; }
    public string? Digest { get; set; }
}
