namespace CYRINO.Contracts.Dtos.Cache;

// One cache file as the cache maintenance screen shows it.
public class CacheFileDto
{
    /// <summary>
    /// The size and write time are what the maintenance screen shows for each file.
    /// </summary>
    public string Path { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public DateTimeOffset WrittenAt { get; set; }
}
