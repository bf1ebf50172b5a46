/*
 * Builds diagnostic exports of the application's log files. It describes the runtime and settings
 * as text lines and picks the newest "lt-*.log" files from a directory. It then either packs those
 * files into a zip with a settings summary or joins their tails into one text capped by a byte
 * budget. GetExportSources wraps each chosen path in a factory, so a file is opened only when
 * WriteZip or BuildExportText reads it. Both consumers expect the list oldest first, as
 * SelectExportFiles returns it. An IOException or UnauthorizedAccessException on one file is
 * recorded for that file and the export goes on.
 */
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Requests.Gateway;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace CYRINO.Contracts.Helpers;

public static class LogExportHelpers
{
    /// <summary>
    /// The version line for the optional library appears only when a value is passed; the other
    /// lines come from RuntimeInformation, the process and the current culture and time zone.
    /// </summary>
    public static IReadOnlyList<string> DescribeEnvironment(string appVersion, string? ibkrNetVersion = null)
    {
        List<string> lines = ["Limitless Workstation: " + appVersion];

        if (ibkrNetVersion != null)
        {
            lines.Add("IBKR.Net: " + ibkrNetVersion);
        }

        lines.Add($"OS: {RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture}), " +
            $"process {RuntimeInformation.ProcessArchitecture}");
        lines.Add(".NET: " + RuntimeInformation.FrameworkDescription);
        lines.Add($"Process id: {Environment.ProcessId}");
        lines.Add("Culture: " + CultureInfo.CurrentCulture.Name + ", UI " + CultureInfo.CurrentUICulture.Name);
        lines.Add("Time zone: " + TimeZoneInfo.Local.Id);

        return lines;
    }

    /// <summary>
    /// Credentials are never printed: the flex fields show only "set" or "not set", alert keywords
    /// show only as a count, and the gateway path goes through Redact, which masks accounts and
    /// tokens and shows the home directory as "~".
    /// </summary>
    public static IReadOnlyList<string> DescribeSettings(
        AppSettingsDto settings,
        FlexSettingsDto flex,
        StartGatewayRequest gateway,
        string? homeDirectory = null) => [
            $"Market data type: {settings.MarketDataType}",
            $"Auto reconnect: {settings.AutoReconnect}",
            $"Heartbeat (s): {settings.HeartbeatSeconds}",
            $"Stop Gateway on exit: {settings.StopGatewayOnExit}",
            $"Check for updates: {settings.CheckForUpdates}",
            $"Layout style: {settings.LayoutStyle}",
            $"Detailed logging: {settings.DetailedLogging}",
            $"Telemetry: {settings.Telemetry}, detailed {settings.DetailedTelemetry}",
            $"Cache: {settings.CacheEnabled} (bars {settings.CacheChartBars}, contracts {settings.CacheContracts}, " +
                $"option chains {settings.CacheOptionChains}, executions {settings.CacheExecutions}, " +
                $"snapshots {settings.CacheSnapshots}, economic calendar {settings.CacheEconomicCalendar}, " +
                $"calendar events {settings.CacheCalendarEvents}, release stats {settings.CacheReleaseStats}), " +
                $"max {settings.CacheMaxSizeMb} MB",
            $"Chart live updates: {settings.ChartLiveUpdateMode}, redraw {settings.ChartRedrawIntervalMs} ms, " +
                $"footprint imbalance {settings.ChartFootprintImbalancePercent} %",
            $"Ticker settings: {settings.TickerSettings.Count}",
            "Display time zone: " + (settings.DisplayTimeZoneId ?? "system"),
            $"Fill sound: {settings.PlayFillSound}",
            $"Calendar sources: Nasdaq {settings.CalendarNasdaq}, Wall Street Horizon {settings.CalendarWallStreetHorizon}, " +
                $"Forex Factory {settings.CalendarForexFactory}",
            $"News: feeds {settings.NewsFeeds}, retention {settings.NewsRetentionDays} d, " +
                $"alert keywords {CountKeywords(settings.NewsAlertKeywords)}, watchlist alerts {settings.NewsAlertWatchlist}, " +
                $"sound {settings.NewsAlertSound}",
            $"Flex: token {IsSet(flex.Token)}, activity query {IsSet(flex.ActivityQueryId)}, " +
                $"trade confirmation query {IsSet(flex.TradeConfirmQueryId)}",
            "Gateway: " + LogRedactionHelpers.Redact(gateway.GatewayPath, homeDirectory) +
                " version " + gateway.GatewayVersion
        ];

    /// <summary>
    /// The newest log files, returned oldest first.
    /// </summary>
    public static IReadOnlyList<string> SelectExportFiles(IEnumerable<(string Path, DateTime LastWriteUtc)> files, int count) =>
        [.. files
            .Where(x => IsLogFile(x.Path))
            .OrderByDescending(x => x.LastWriteUtc)
            .ThenByDescending(x => Path.GetFileName(x.Path), StringComparer.Ordinal)
            .Take(count)
            .Reverse()
            .Select(x => x.Path)];

    /// <summary>
    /// Matches on the file name only, ignoring case, so "LT-app.LOG" counts but "lt-app.log.1" and
    /// "app-lt.log" do not.
    /// </summary>
    public static bool IsLogFile(string path)
    {
        string name = Path.GetFileName(path);
        return name.StartsWith("lt-", StringComparison.OrdinalIgnoreCase) &&
            name.EndsWith(".log", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The offset's own clock time is used and the offset is not written, so two exports in the
    /// same second get the same name.
    /// </summary>
    public static string GetExportFileName(DateTimeOffset now) =>
        $"LimitlessWorkstation-logs-{now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)}.zip";

    /// <summary>
    /// leaveOpen keeps the caller's stream usable after the archive is disposed at the end of the
    /// method, which is when the zip is finalized.
    /// </summary>
    public static void WriteZip(Stream destination, IReadOnlyList<(string Name, Func<Stream> Open)> files,
        string settingsSummary)
    {
        using ZipArchive archive = new(destination, ZipArchiveMode.Create, leaveOpen: true);

        List<string> skipped = [];

        foreach ((string name, Func<Stream> open) in files)
        {
            // The source is opened before its entry is created, so a file that cannot be opened
            // leaves no entry. Any exception other than the two caught here ends the whole export.
            try
            {
                using Stream source = open();
                using Stream entry = archive.CreateEntry(name, CompressionLevel.Optimal).Open();
                source.CopyTo(entry);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                skipped.Add(name + ": " + exception.Message);
            }
        }

        // The caller's summary comes first; unreadable files follow after a blank line and a
        // heading.
        StringBuilder summary = new(settingsSummary);

        if (skipped.Count > 0)
        {
            summary.AppendLine().AppendLine("Log files that could not be read:");

            foreach (string line in skipped)
            {
                summary.AppendLine(line);
            }
        }

        using StreamWriter writer = new(archive.CreateEntry("settings-summary.txt").Open(), Encoding.UTF8);
        // Encoding.UTF8 writes a byte order mark at the start of this entry.
        writer.Write(summary.ToString());
    }

    /// <summary>
    /// Named streams, oldest file first. The stream factory rather than the file: the writer holds log files open.
    /// </summary>
    public static IReadOnlyList<(string Name, Func<Stream> Open)> GetExportSources(string directory, int count)
    {
        List<(string Name, Func<Stream> Open)> sources = [];

        // The directory is enumerated without recursion. Each lambda captures its own path, and
        // ReadWrite and Delete sharing let the logger keep writing to the file, or remove it,
        // while it is read.
        sources.AddRange(SelectExportFiles(new DirectoryInfo(directory)
            .EnumerateFiles()
            .Select(x => (x.FullName, x.LastWriteTimeUtc)), count)
            .Select(path => (Path.GetFileName(path), (Func<Stream>)(() => new FileStream(
                path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))));

        return sources;
    }

    public static string BuildExportText(string settingsSummary,
        IReadOnlyList<(string Name, Func<Stream> Open)> files, long maxLogBytes)
    {
        List<string> sections = [];
        // The budget is counted in UTF-8 bytes and is shared by all files. For example, with 1000
        // bytes and a 600-byte newest file, the next file gets at most its last 400 bytes.
        long remaining = maxLogBytes;
        bool truncated = false;

        // Walks backwards because the list is oldest first, so the newest logs spend the budget
        // first.
        for (int i = files.Count - 1; i >= 0; i--)
        {
            (string name, Func<Stream> open) = files[i];

            // Once the budget is spent, all older files are dropped and the truncation note is
            // shown.
            if (remaining <= 0)
            {
                truncated = true;
                break;
            }

            try
            {
                using Stream stream = open();
                (string text, bool partial) = ReadTail(stream, remaining);
                remaining -= Encoding.UTF8.GetByteCount(text);
                truncated |= partial;

                // An empty partial tail means not even one whole line fit, so older files are
                // skipped as well.
                if (partial && text.Length == 0)
                {
                    break;
                }

                sections.Add($"==== {name} ===={Environment.NewLine}{text}");
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // An unreadable file gets a one-line section and spends none of the budget.
                sections.Add($"==== {name}: could not be read ({exception.Message}) ====");
            }
        }

        // Restores oldest-first order for the output.
        sections.Reverse();

        StringBuilder export = new(settingsSummary.TrimEnd());

        export.AppendLine();

        if (truncated)
        {
            export.AppendLine().Append("Earlier log lines are left out here; Save to file… has all of them.").AppendLine();
        }

        foreach (string section in sections)
        {
            // Sections are separated by a blank line, with their trailing whitespace trimmed.
            export.AppendLine().Append(section.TrimEnd()).AppendLine();
        }

        return export.ToString();
    }

    /// <summary>
    /// The end of a (possibly very long) log.
    /// </summary>
    private static (string Text, bool Truncated) ReadTail(Stream source, long maxBytes)
    {
        bool truncated = false;

        // A seekable stream jumps to its last maxBytes bytes. For example, a length of 5000 with a
        // limit of 1000 starts reading at offset 4000. The jump can land inside a character, but
        // that first line is dropped below.
        if (source.CanSeek && source.Length > maxBytes)
        {
            source.Seek(-maxBytes, SeekOrigin.End);
            truncated = true;
        }

        using StreamReader reader = new(source, Encoding.UTF8);

        string text = reader.ReadToEnd();

        // A forward-only stream cannot seek: keep the tail of what was read.
        if (!source.CanSeek && Encoding.UTF8.GetByteCount(text) > maxBytes)
        {
            // This cut counts characters, not bytes, and takes the whole text when it is shorter
            // than the limit.
            text = text[^(int)Math.Min(text.Length, maxBytes)..];
            truncated = true;
        }

        if (truncated)
        {
            // Removes everything up to and including the first newline because the cut usually
            // starts mid-line. With no newline, nothing is kept, and BuildExportText then stops.
            int newLine = text.IndexOf('\n');

            text = newLine < 0 ? string.Empty : text[(newLine + 1)..];
        }

        return (text, truncated);
    }

    /// <summary>
    /// Whitespace-only values count as not set.
    /// </summary>
    private static string IsSet(string? value) =>
        !string.IsNullOrWhiteSpace(value) ? "set" : "not set";

    /// <summary>
    /// Entries are split on commas, trimmed, and blank ones dropped, so "a, ,b" counts 2.
    /// </summary>
    private static int CountKeywords(string? keywords) =>
        string.IsNullOrWhiteSpace(keywords) ? 0 : keywords.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length;
}
