/*
 * Writes telemetry lines to daily files through one open writer. The writer is reopened when the
 * timestamp's day changes or the current segment reaches the size limit. Open skips segments
 * already at the limit from earlier runs and then prunes old files. Every Append flushes. Close
 * releases the writer, and a later Append reopens it.
 */
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;

namespace CYRINO.Repository.Repositories;

/// <summary>
/// One append-only text file per day. Crossing a size limit starts a numbered
/// segment, and only the newest files are retained.
/// </summary>
public class TelemetryRepository : ITelemetryRepository
{
    private readonly string _directory;
    private readonly long _fileSizeLimitBytes;
    private readonly int _retainedFileCount;
    private readonly Lock _lock = new();
    private StreamWriter? _writer;
    /// <summary>
    /// Day and segment number of the file _writer is open on; these mean something only while
    /// _writer is non-null.
    /// </summary>
    private DateOnly _day;
    private int _sequence;

    public TelemetryRepository(string directory, long fileSizeLimitBytes = 20 * 1024 * 1024,
        int retainedFileCount = 10)
    {
        _directory = directory;
        _fileSizeLimitBytes = fileSizeLimitBytes;
        _retainedFileCount = retainedFileCount;
    }

    public TelemetryRepository()
        : this(AppPathHelpers.GetTelemetryDirectory())
    {
    }

    public string Directory => _directory;

    public void Append(string line, DateTimeOffset time)
    {
        lock (_lock)
        {
            // time.DateTime is the offset's own clock time, so the day follows the timestamp's
            // offset rather than UTC.
            DateOnly day = DateOnly.FromDateTime(time.DateTime);
            if (_writer is null || day != _day)
            {
                Open(day, 0);
            }
            else if (_writer.BaseStream.Length >= _fileSizeLimitBytes)
            {
                Open(day, _sequence + 1);
            }

            _writer!.Write(line);
            _writer.Write('\n');
            _writer.Flush();
        }
    }

    public void Close()
    {
        lock (_lock)
        {
            _writer?.Dispose();
            _writer = null;
        }
    }

    private void Open(DateOnly day, int sequence)
    {
        _writer?.Dispose();
        _writer = null;
        System.IO.Directory.CreateDirectory(_directory);

        // A previous run's segments stay on disk; resume past anything already full.
        string path;
        FileInfo info;
        // Example: if segments 0 and 1 of the day are at or above the limit and segment 2 does not
        // exist, writing resumes in segment 2.
        while (true)
        {
            path = Path.Combine(_directory, TelemetryHelpers.GetFileName(day, sequence));
            info = new FileInfo(path);
            if (!info.Exists || info.Length < _fileSizeLimitBytes)
            {
                break;
            }

            sequence++;
        }

        // Append mode continues an existing segment. The sharing flags let other readers, writers
        // or deleters open the file while it is held.
        FileStream stream = new(path, FileMode.Append, FileAccess.Write,
            FileShare.ReadWrite | FileShare.Delete);
        _writer = new StreamWriter(stream, new System.Text.UTF8Encoding(false));
        _day = day;
        _sequence = sequence;

        DeleteOld();
    }

    private void DeleteOld()
    {
        // Telemetry files are ranked by name in descending ordinal order, and all but the first
        // _retainedFileCount are deleted. A file that cannot be deleted is left for a later pass.
        foreach (FileInfo file in new DirectoryInfo(_directory).EnumerateFiles()
            .Where(x => TelemetryHelpers.IsTelemetryFile(x.Name))
            .OrderByDescending(x => x.Name, StringComparer.Ordinal)
            .Skip(_retainedFileCount))
        {
            try
            {
                file.Delete();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }
    }
}
