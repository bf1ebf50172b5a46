using CYRINO.Contracts.Helpers;
using System.Collections.Generic;
using System.IO;
using System.Linq;



namespace CYRINO.TelemetryViewer
{
    /// <summary>
    /// Bootstraps the Avalonia desktop application.
    /// The viewer is a pure observer
    /// polling telemetry .jsonl files written by OTHER processes.
    /// </summary>
    public static class Program
    {
        [System.STAThread]
        public static void Main(string[] args) => ViewerProgram.Run(args);
    }



    /// <summary>
    /// Incremental reader for one telemetry .jsonl file.
    ///
    /// We remember the byte offset after the last complete line we consumed; a poll
    /// reads only the bytes between that offset and the end of the file.
    ///
    /// The offset tracking is why this stays testable without Avalonia: feed
    /// <see cref="ReadNew"/> the same growing file repeatedly and it returns each
    /// frame exactly once.
    /// </summary>
    public sealed class TelemetryTail
    {
        private long _position;

        /// <summary>The file this tail reads; fixed for the tail's whole life, so the
        /// file and the offset into it cannot drift apart.</summary>
        public string Path { get; }

        public TelemetryTail(string path) => Path = path;



        /// <summary>Returns the complete frames appended since the last call. A trailing
        /// partial line (the writer mid-flush) is left for the next call rather than
        /// parsed as garbage. A file that has shrunk — replaced — restarts from zero.</summary>
        public List<string> ReadNew()
        {
            // Share write AND delete: the writer may replace the file underneath us.
            using var stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);

            if (stream.Length < _position)
                _position = 0; // truncated or replaced underneath us

            if (stream.Length == _position)
                return new List<string>();

            stream.Seek(_position, SeekOrigin.Begin);

            var bytes = new byte[stream.Length - _position];
            var total = 0;
            while (total < bytes.Length)
            {
                // Read may return fewer bytes than asked, and 0 means the end was reached early.
                var n = stream.Read(bytes, total, bytes.Length - total);
                if (n == 0) break;
                total += n;
            }

            // Search only the bytes actually read; the file can shrink between reading Length and
            // reading the bytes.
            var lastNewline = System.Array.LastIndexOf(bytes, (byte)'\n', System.Math.Max(total - 1, 0));
            if (total == 0 || lastNewline < 0) return new List<string>();

            // The offset moves only past the last newline, so it always sits at the start of a
            // line. For example, at offset 100 with 50 new bytes and the last '\n' at index 39, it
            // becomes 140, and the 10 bytes after it wait for the next poll.
            _position += lastNewline + 1;

            // Cutting at a '\n' never splits a character, because that byte never occurs inside a
            // multi-byte UTF-8 sequence.
            var text = System.Text.Encoding.UTF8.GetString(bytes, 0, lastNewline);
            // TrimEnd handles CRLF writers, and blank lines are dropped rather than returned as
            // empty frames.
            return text.Split('\n').Select(x => x.TrimEnd('\r')).Where(x => x.Length > 0).ToList();
        }



        /// <summary>Newest telemetry file in a directory, by filename. The filename is the
        /// session: it sorts by when the session started AND stays put for the session's
        /// whole life, which the file's write time cannot do.</summary>
        public static string? FindNewestFile(string directory)
            => GetFiles(directory).FirstOrDefault();



        /// <summary>Telemetry files in a directory, newest first. Ordinal on purpose: the
        /// name opens with the session's own UTC stamp, so a lexicographic sort is a
        /// chronological one with no timezone or culture between the two.</summary>
        public static List<string> GetFiles(string directory)
            => !Directory.Exists(directory)
                ? new List<string>()
                : Directory.EnumerateFiles(directory)
                    .Where(x => TelemetryHelpers.IsTelemetryFile(System.IO.Path.GetFileName(x)))
                    .OrderByDescending(x => System.IO.Path.GetFileName(x), System.StringComparer.Ordinal)
                    .ToList();
    }
}
