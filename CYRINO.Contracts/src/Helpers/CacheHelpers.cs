using System.Security.Cryptography;
using System.Text;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure rules behind the cache panel — file naming, eviction order, and the
/// human-readable forms. Kept here so the branches are testable without a store.
/// </summary>
public static class CacheHelpers
{
    /// <summary>
    /// File name for a cache key — lower-case hex of its SHA-256, so any key (links carry
    /// query strings) becomes a safe, fixed-width name.
    /// </summary>
    /// <param name="key">The cache key.</param>
    public static string GetFileName(string key)
    {
        // The key is hashed as UTF-8, so the same key always maps to the same file across runs.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(key));

        // 32 hash bytes become 64 hex characters plus ".json", giving a 69-character name.
        return Convert.ToHexStringLower(bytes) + ".json";
    }

    /// <summary>
    /// Files to delete so what remains fits, oldest first.
    /// </summary>
    /// <param name="files">All cache files.</param>
    /// <param name="maxBytes">The most the cache may occupy.</param>
    public static IReadOnlyList<CacheFileDto> SelectEvictions(IEnumerable<CacheFileDto> files, long maxBytes)
    {
        // Oldest first by write time; files written at the same time keep their input order
        // because OrderBy is stable.
        var ordered = files.OrderBy(x => x.WrittenAt).ToList();

        var total = ordered.Sum(x => x.SizeBytes);

        var evictions = new List<CacheFileDto>();

        foreach (var file in ordered)
        {
            // Checked before each removal, so eviction stops as soon as the total fits and an
            // already-fitting cache evicts nothing.
            if (total <= maxBytes)
            {
                break;
            }

            evictions.Add(file);

            // With files of 40, 30 and 50 bytes in age order and a 70-byte limit, only the 40-byte
            // file goes.
            total -= file.SizeBytes;
        }

        return evictions;
    }

    /// <summary>
    /// Whether a type is cached — the master switch, then its own.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <param name="type">The cache type.</param>
    public static bool IsEnabled(AppSettingsDto settings, CacheType type)
    {
        // The master switch overrides every per-type setting.
        if (!settings.CacheEnabled)
        {
            return false;
        }

        // A cache type with no setting of its own is never cached.
        return type switch
        {
            CacheType.ChartBars => settings.CacheChartBars,
            CacheType.Contracts => settings.CacheContracts,
            CacheType.OptionChains => settings.CacheOptionChains,
            CacheType.Executions => settings.CacheExecutions,
            CacheType.Snapshots => settings.CacheSnapshots,
            CacheType.EconomicCalendar => settings.CacheEconomicCalendar,
            CacheType.CalendarEvents => settings.CacheCalendarEvents,
            CacheType.ReleaseStats => settings.CacheReleaseStats,
            _ => false
        };
    }

    /// <summary>
    /// A byte count for the panel, in B, KB or MB.
    /// </summary>
    /// <param name="bytes">The size.</param>
    public static string FormatSize(long bytes)
    {
        if (bytes < 1024)
        {
            return $"{bytes} B";
        }

        if (bytes < 1024 * 1024)
        {
            // 1536 bytes shows as "1.5 KB"; 1024 shows as "1 KB" since the format drops a zero
            // fraction.
            return $"{bytes / 1024d:0.#} KB";
        }

        // Anything from 1 MB up stays in MB, so 5 GB reads as "5120 MB".
        return $"{bytes / (1024d * 1024):0.#} MB";
    }

    /// <summary>
    /// The cache bucket of one account — its kind (simulated or live) plus its name — so
    /// the two never read each other's fills.
    /// </summary>
    /// <param name="kind">Simulated or live.</param>
    /// <param name="account">The account's key.</param>
    public static string GetAccountKey(string kind, string account)
    {
        // The bar separates the parts, so simulated "A" and live "A" give different keys.
        return kind + "|" + account;
    }

    /// <summary>
    /// When a snapshot was fetched, as the panels show it — just the time when it is
    /// today, date and time otherwise, so an old snapshot is never mistaken for a
    /// current quote.
    /// </summary>
    /// <param name="fetchedAt">When the snapshot was fetched.</param>
    /// <param name="now">The current time.</param>
    public static string FormatCachedAt(DateTimeOffset fetchedAt, DateTimeOffset now)
    {
        // Dates are compared in each value's own offset, not converted to a common zone.
        return fetchedAt.Date == now.Date
            ? $"Cached {fetchedAt:HH:mm}"
            : $"Cached {fetchedAt:MMM d HH:mm}";
    }

    /// <summary>
    /// What a panel shows when a fetch failed and a snapshot stood in: when it was
    /// fetched, the account it was fetched on, and that it is not live.
    /// </summary>
    /// <param name="fetchedAt">When the snapshot was fetched.</param>
    /// <param name="now">The current time.</param>
    /// <param name="account">The account's name.</param>
    /// <param name="error">What the fetch failed with.</param>
    public static string FormatStale(DateTimeOffset fetchedAt, DateTimeOffset now, string account,
        string error = null)
    {
        return FormatCachedAt(fetchedAt, now) + " · " + account + " · not live"
            + (string.IsNullOrEmpty(error) ? string.Empty : " — " + error);
    }
}
