using System.Globalization;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;

namespace CYRINO.Repository.Repositories;

/// <summary>
/// Stores the reconstructed trade flow per contract as append only files, one per UTC day,
/// holding frames sized for a single day
/// </summary>
public class FootprintTapeRepository(string directory, ILogger<FootprintTapeRepository>? logger = null) : IFootprintTapeRepository
{
    #region Construction

    public FootprintTapeRepository(ILogger<FootprintTapeRepository> logger) : this(
        AppPathHelpers.GetFootprintTapeDirectory(), logger)
    {
    }

    #endregion

    #region Fields

    private readonly string _directory = directory;
    private readonly ILogger<FootprintTapeRepository>? _logger = logger;

    /// <summary>
    /// All file access and the _files cache are guarded by this lock, since the dictionary is not
    /// thread safe.
    /// </summary>
    private readonly Lock _lock = new();

    private readonly Dictionary<string, TapeFile> _files = new();

    private sealed class TapeFile()
    {
        public int Length
        {
            get; set;
        }

        public List<(DateTimeOffset From, DateTimeOffset To)> Covered
        {
            get;
        } = new();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Appends the flow for the window, writing only the ranges not already stored
    /// </summary>
    public void Append(int conId, DateTimeOffset from, DateTimeOffset to, IReadOnlyList<FootprintTapeTradeDto> trades)
    {
        // An empty or reversed window writes nothing and creates no file.
        if (from >= to)
        {
            return;
        }

        // LowerBound in AppendToFile needs trades ordered by UnixSeconds, so unsorted input is
        // copied into a sorted list first.
        if (!IsSorted(trades))
        {
            trades = trades.OrderBy(x => x.UnixSeconds).ToList();
        }

        using (_lock.EnterScope())
        {
            // One file per UTC day, each new write is only a single day
            var current = from;
            while (current < to)
            {
                // A window crossing midnight UTC is split, e.g. 23:00 to 01:00 writes 23:00 to
                // 00:00 into one day file and 00:00 to 01:00 into the next.
                var day = GetDay(current);
                var dayEnd = new DateTimeOffset(day.AddDays(1), TimeSpan.Zero);
                var pieceEnd = to < dayEnd ? to : dayEnd;

                AppendToFile(GetPath(conId, day), current, pieceEnd, trades);
                current = pieceEnd;
            }
        }
    }

    /// <summary>
    /// Returns the stored flow for the window at the native granularity
    /// </summary>
    public IReadOnlyList<FootprintTapeRangeDto> Get(int conId, DateTimeOffset from, DateTimeOffset to)
    {
        var frames = new List<(byte[] Data, FootprintTapeFrameDto Frame)>();

        using (_lock.EnterScope())
        {
            // Read whole days covering the window
            for (var day = GetDay(from); day < to.UtcDateTime; day = day.AddDays(1))
            {
                var path = GetPath(conId, day);

                try
                {
                    if (!File.Exists(path))
                    {
                        continue;
                    }

                    var data = File.ReadAllBytes(path);
                    // Get rescans each day file instead of using the cache, which also refreshes
                    // the cached index and trims any torn tail.
                    var file = Scan(path, data, out var dayFrames);

                    foreach (var frame in dayFrames)
                    {
                        // Frames past the cached Length are left out, which covers bytes written
                        // after the index was built that were not confirmed.
                        if (frame.End <= file.Length)
                        {
                            frames.Add((data, frame));
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _logger?.LogCaught(ex, LogLevel.Debug);
                }
            }
        }

        return FootprintTapeHelpers.ToRanges(frames);
    }

    /// <summary>
    /// Removes days older than <paramref name="keepFrom"/>, then further whole days (oldest first)
    /// until what remains is no more than <paramref name="maxBytes"/>
    /// </summary>
    public void Prune(DateOnly keepFrom, long maxBytes)
    {
        using (_lock.EnterScope())
        {
            var files = ListFiles();
            var kept = new List<(string Path, DateOnly Day, long Size)>();

            foreach (var file in files)
            {
                if (file.Day < keepFrom)
                {
                    Delete(file.Path);
                    continue;
                }

                kept.Add(file);
            }

            var total = kept.Sum(x => x.Size);

            // Ordering by day then path makes pruning deterministic when several contracts share
            // the same day.
            foreach (var file in kept.OrderBy(x => x.Day).ThenBy(x => x.Path))
            {
                // Whole days are removed oldest first until the remaining total fits; a single day
                // larger than maxBytes is also removed.
                if (total <= maxBytes)
                {
                    break;
                }

                Delete(file.Path);
                // The size is subtracted even when Delete failed and logged, so the loop can stop
                // with more on disk than maxBytes.
                total -= file.Size;
            }

            // Remove now empty contract directories
            foreach (var directory in SafeEnumerate(() => Directory.EnumerateDirectories(_directory)))
            {
                try
                {
                    // Only directories with no entries at all are removed, so a folder still
                    // holding any file stays.
                    if (!Directory.EnumerateFileSystemEntries(directory).Any())
                    {
                        Directory.Delete(directory);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _logger?.LogCaught(ex, LogLevel.Debug);
                }
            }
        }
    }

    /// <summary>
    /// Returns the amount of disk space the stored flow uses, in bytes
    /// </summary>
    public long GetSizeBytes()
    {
        using (_lock.EnterScope())
        {
            return ListFiles().Sum(x => x.Size);
        }
    }

    private void AppendToFile(string path, DateTimeOffset from, DateTimeOffset to, IReadOnlyList<FootprintTapeTradeDto> trades)
    {
        try
        {
            var file = Open(path);

            // Only append what is not already stored, earlier data can never be rewritten
            var gaps = FootprintTapeHelpers.GetGaps(file.Covered, from, to);

            if (gaps.Count == 0)
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            using var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);

            // A new or invalid file starts from empty, anything not a tape is replaced
            if (file.Length < 8)
            {
                stream.SetLength(0);
                stream.Write(FootprintTapeHelpers.CreateFileHeader());

                file.Length = 8;
            }

            // Drop any partial or corrupt tail so new frames start on a clean frame boundary
            stream.SetLength(file.Length);
            stream.Position = file.Length;

            var length = file.Length;

            foreach (var gap in gaps)
            {
                var gapFrom = gap.From;
                var gapTo = gap.To;

                // Both bounds use LowerBound on sorted seconds, so a gap takes trades with From <=
                // time < To; a trade exactly at gapTo goes to the next frame.
                var startIndex = FootprintTapeHelpers.LowerBound(trades, gapFrom.ToUnixTimeSeconds());
                var endIndex = FootprintTapeHelpers.LowerBound(trades, gapTo.ToUnixTimeSeconds());

                var record = FootprintTapeHelpers.EncodeFrame(gapFrom, gapTo, trades, startIndex, endIndex);

                stream.Write(record);
                length += record.Length;
            }

            stream.Flush();
            // Length and Covered are only updated after the flush succeeds, so a failed write
            // leaves the cache describing what was on disk before.
            file.Length = length;

            foreach (var gap in gaps)
            {
                var gapFrom = gap.From;
                var gapTo = gap.To;

                FootprintTapeHelpers.AddCovered(file.Covered, gapFrom, gapTo);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogCaught(ex, LogLevel.Debug);

            // Scan again from disk next time
            _files.Remove(path);
        }
    }

    /// <summary>
    /// Opens the file and loads its frame index, caches it so the whole file is not read on every access
    /// </summary>
    private TapeFile Open(string path)
    {
        if (_files.TryGetValue(path, out var cached))
        {
            return cached;
        }

        if (!File.Exists(path))
        {
            // A missing file is cached as empty with Length 0, so the first append writes a new
            // header.
            return _files[path] = new TapeFile();
        }

        var data = File.ReadAllBytes(path);

        return Scan(path, data, out _);
    }

    /// <summary>
    /// Indexes the frames of the file, drops any torn record at the end
    /// so new frames continue from a valid boundary
    /// </summary>
    private TapeFile Scan(string path, byte[] data, out List<FootprintTapeFrameDto> frames)
    {
        frames = FootprintTapeHelpers.ReadFrames(data, out var validLength);

        // When frames stop before the end of the file, the file is truncated to the last whole
        // frame; if that fails the cache still records validLength and AppendToFile truncates
        // again before writing.
        if (validLength < data.Length)
        {
            try
            {
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Write);
                stream.SetLength(validLength);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _logger?.LogCaught(ex, LogLevel.Debug);
            }
        }

        var file = new TapeFile { Length = validLength };

        foreach (var frame in frames)
        {
            FootprintTapeHelpers.AddCovered(file.Covered, frame.From, frame.To);
        }

        _files[path] = file;

        return file;
    }

    private List<(string Path, DateOnly Day, long Size)> ListFiles()
    {
        var files = new List<(string Path, DateOnly Day, long Size)>();

        // Skip anything in the folder not named after a day
        foreach (var path in SafeEnumerate(() => Directory.EnumerateFiles(_directory, "*.lttape", SearchOption.AllDirectories)))
        {
            // Only file names that parse exactly as yyyy-MM-dd are counted for size and pruning;
            // other .lttape files are ignored.
            if (!DateOnly.TryParseExact(Path.GetFileNameWithoutExtension(path), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
            {
                continue;
            }

            try
            {
                files.Add((path, day, new FileInfo(path).Length));
            }
            catch (IOException ex)
            {
                _logger?.LogCaught(ex, LogLevel.Debug);
            }
        }

        return files;
    }

    private void Delete(string path)
    {
        try
        {
            File.Delete(path);
            // The cache entry is removed only after the file is deleted, so a failed delete keeps
            // its index.
            _files.Remove(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogCaught(ex, LogLevel.Debug);
        }
    }

    /// <summary>
    /// Enumerates the folder, ignoring anything that does not exist or cannot be read
    /// </summary>
    private IEnumerable<string> SafeEnumerate(Func<IEnumerable<string>> list)
    {
        if (!Directory.Exists(_directory))
        {
            return Array.Empty<string>();
        }

        try
        {
            // The listing is materialised here so enumeration errors are caught inside this try
            // instead of surfacing later to the caller.
            return list().ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogCaught(ex, LogLevel.Debug);

            return Array.Empty<string>();
        }
    }

    private string GetPath(int conId, DateTime day)
    {
        return Path.Combine(_directory, conId.ToString(CultureInfo.InvariantCulture), day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".lttape");
    }

    private static DateTime GetDay(DateTimeOffset time)
    {
        // Days are always taken in UTC so the file for a moment does not depend on the offset it
        // was given in.
        return time.UtcDateTime.Date;
    }

    private static bool IsSorted(IReadOnlyList<FootprintTapeTradeDto> trades)
    {
        for (var i = 1; i < trades.Count; i++)
        {
            if (trades[i].UnixSeconds < trades[i - 1].UnixSeconds)
            {
                return false;
            }
        }

        return true;
    }

    #endregion
}
