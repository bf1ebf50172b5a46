/*
 * Loads telemetry records from a single file, or follows the newest file in a directory, and turns
 * them into chart data, spike rows and selection text. A dispatcher timer calls Refresh, which
 * pulls appended lines through ReadNew, sorts each record into samples, spike records or a core
 * count, rebuilds the episode rows, and slides the view to the end while live. The visible span
 * and an optional selection decide which records UpdateSelection turns into the source table, the
 * report and the raw text. Change hooks keep the selection, the selected row and the view in step,
 * and updatingSelection stops them from re-entering each other. Open resets all state before
 * reading a new source.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Telemetry;
using CYRINO.Contracts.Helpers;

namespace CYRINO.TelemetryViewer;

/// <summary>State of the viewer: the loaded records, the visible time span, and the selection.</summary>
public partial class ViewerViewModel : ObservableObject, IDisposable
{
    private static readonly TimeSpan DefaultSpan = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Caps only the raw text pane; GetReport and GetJsonLines still use every selected record.
    /// </summary>
    private const int MaxRawLines = 2000;

    /// <summary>
    /// Runs Refresh on the UI thread every sample interval from construction on; before Open there
    /// is no tail or directory, so each tick reads nothing.
    /// </summary>
    private readonly DispatcherTimer timer;
    /// <summary>
    /// Every parsed record in read order; samples and periodics are the same records split by kind.
    /// </summary>
    private readonly List<TelemetryRecordDto> records = [];
    private readonly List<TelemetrySampleDto> samples = [];
    private readonly List<TelemetrySpikeDto> periodics = [];
    private readonly ObservableCollection<SpikeRowViewModel> episodes = [];

    private TelemetryTail? tail; // a single file being followed
    /// <summary>
    /// In directory mode tail is also set, pointing at the file currently being read.
    /// </summary>
    private string? directory; // a directory being followed: the newest file in it
    /// <summary>
    /// How many episode groups already have rows, so UpdateEpisodes adds only the new ones.
    /// </summary>
    private int episodeCount;
    /// <summary>
    /// Set while this code changes the selection or the selected row itself, so the change hooks
    /// return early instead of undoing it.
    /// </summary>
    private bool updatingSelection;
    private string? readError; // the last read's failure, kept over the refresh's status

    public ViewerViewModel()
    {
        timer = new DispatcherTimer(TelemetryConstants.SampleInterval, DispatcherPriority.Background, (_, _) => Refresh());
        timer.Start();
    }

    [ObservableProperty]
    public partial string SourceText { get; set; } = string.Empty;
    [ObservableProperty]
    public partial string StatusText { get; set; } = string.Empty;
    [ObservableProperty]
    public partial bool IsLive { get; set; }
    [ObservableProperty]
    public partial IReadOnlyList<TelemetrySampleDto> Samples { get; set; } = [];
    [ObservableProperty]
    public partial IReadOnlyList<TelemetrySpikeDto> Spikes { get; set; } = [];
    [ObservableProperty]
    public partial int Cores { get; set; } = Environment.ProcessorCount;
    [ObservableProperty]
    public partial DateTimeOffset ViewStart { get; set; }
    [ObservableProperty]
    public partial DateTimeOffset ViewEnd { get; set; }
    [ObservableProperty]
    public partial DateTimeOffset? SelectionStart { get; set; }
    [ObservableProperty]
    public partial DateTimeOffset? SelectionEnd { get; set; }
    [ObservableProperty]
    public partial SpikeRowViewModel? SelectedEpisode { get; set; }
    [ObservableProperty]
    public partial string SelectionText { get; set; } = string.Empty;
    [ObservableProperty]
    public partial string ReportText { get; set; } = string.Empty;
    [ObservableProperty]
    public partial string RawText { get; set; } = string.Empty;
    [ObservableProperty]
    public partial bool HasSelection { get; set; }

    public ObservableCollection<SpikeRowViewModel> Episodes => episodes;

    public ObservableCollection<SourceRowViewModel> Sources { get; } = [];

    /// <summary>Load a file — or, given a directory, start following its newest log.</summary>
    public void Open(string path)
    {
        // Resetting first keeps records from the previous source out of the new one.
        records.Clear();
        samples.Clear();
        periodics.Clear();
        episodes.Clear();
        episodeCount = 0;
        tail = null;
        directory = null;
        SelectionEnd = SelectionStart = null;

        if (Directory.Exists(path))
        {
            directory = path;
            IsLive = true;
            SourceText = $"Following the newest file in {path}";
        }
        else
        {
            tail = new TelemetryTail(path);
            IsLive = false;
            SourceText = path;
        }

        // The tail is fresh, so this first Refresh reads the source from its start.
        Refresh();

        // On an empty source the view range is left as it was.
        if (samples.Count > 0)
        {
            ShowSpan(DefaultSpan);
        }
    }

    /// <summary>Read what was appended since the last look.</summary>
    public void Refresh()
    {
        var added = ReadNew();
        // Before any record has loaded, the status is still rewritten below. A failed read with
        // records already loaded also returns here, which is why ReadNew writes its message to
        // StatusText itself.
        if (added.Count == 0 && records.Count > 0)
        {
            return;
        }

        records.AddRange(added);

        foreach (var record in added)
        {
            // A record counts as at most one kind: sample before spike, spike before run; a later
            // run record with a positive core count replaces Cores.
            if (record.Sample is { } sample)
            {
                samples.Add(sample);
            }
            else if (record.Spike is { } spike)
            {
                periodics.Add(spike);
            }
            else if (record.Run is { Cores: > 0 } run)
            {
                Cores = run.Cores;
            }
        }

        // New arrays each time give the bound properties a new reference, so their change
        // notification fires.
        Samples = samples.ToArray();
        Spikes = periodics.ToArray();
        UpdateEpisodes();

        // Moving ViewStart here also refreshes an unselected view through OnViewStartChanged.
        if (IsLive && samples.Count > 0)
        {
            FollowEnd();
        }

        // The read failure wins so the message is not overwritten by the sample count.
        StatusText = readError ?? (samples.Count == 0
            ? "No samples yet. Telemetry is on in Settings → General → Logs."
            : $"{samples.Count} samples, {episodes.Count} spikes · last {Format(samples[^1].Time)}");

        // New lines can extend a selection that runs to the end of the data.
        if (SelectionStart.HasValue && added.Any(x => x.Time <= SelectionEnd))
        {
            // With SelectionEnd null the lifted comparison is false, so nothing is recomputed
            // here.
            UpdateSelection();
        }
    }

    [RelayCommand]
    private void ShowLastMinutes(string minutes) => ShowSpan(TimeSpan.FromMinutes(double.Parse(minutes, CultureInfo.InvariantCulture)));

    [RelayCommand]
    private void ShowAll()
    {
        if (samples.Count == 0)
        {
            return;
        }

        // From the start of the first interval, to the end of the last.
        ViewStart = samples[0].Time - TimeSpan.FromMilliseconds(samples[0].IntervalMs);
        // A sample's time ends its interval: a first sample at 12:00:01 with IntervalMs 1000
        // starts the view at 12:00:00. IsLive is untouched, so a live view keeps this width as it
        // follows.
        ViewEnd = samples[^1].Time;
    }

    [RelayCommand]
    private void ClearSelection()
    {
        // The row goes first, so clearing the bounds finds no row to compare and just recomputes
        // the shown range.
        SelectedEpisode = null;
        SelectionEnd = SelectionStart = null;
    }

    /// <summary>The selection as text: a summary of everything in it, then the lines themselves.</summary>
    public string GetReport() => TelemetryReportHelpers.FormatReport(GetSelectedRecords(), GetReportTitle());

    /// <summary>The selection as JSON Lines.</summary>
    public string GetJsonLines() => TelemetryReportHelpers.FormatJsonLines(GetSelectedRecords());

    public static string FormatRows(IEnumerable<SourceRowViewModel> rows) => TelemetryReportHelpers.FormatSources(rows.Select(x => x.Source));

    /// <summary>
    /// Only ViewStart is watched; ShowSpan, FollowEnd and the episode centring set ViewEnd first,
    /// so the update sees both new bounds.
    /// </summary>
    partial void OnViewStartChanged(DateTimeOffset value)
    {
        if (!SelectionStart.HasValue)
        {
            UpdateSelection();
        }
    }

    partial void OnSelectionStartChanged(DateTimeOffset? value) => OnSelectionChanged();

    partial void OnSelectionEndChanged(DateTimeOffset? value) => OnSelectionChanged();

    partial void OnSelectedEpisodeChanged(SpikeRowViewModel? value)
    {
        if (value is null || updatingSelection)
        {
            return;
        }

        var (start, end) = TelemetryReportHelpers.GetEpisodeRange(value.Episode);
        // Without the guard, setting the start alone would look like a hand-made range and
        // deselect this row.
        updatingSelection = true;
        SelectionStart = start;
        SelectionEnd = end;
        updatingSelection = false;

        // When the episode is not fully shown, live following stops and the view is centred on it.
        // The width is kept unless it is under twice the episode's length: a 10-minute view and a
        // 6-minute episode give 10 < 12, so the view becomes 24 minutes.
        if (start < ViewStart || end > ViewEnd)
        {
            IsLive = false;
            var span = ViewEnd - ViewStart;
            if (span < (end - start) * 2)
            {
                span = (end - start) * 4;
            }

            var middle = start + (end - start) / 2;
            ViewEnd = middle + span / 2;
            ViewStart = middle - span / 2;
        }

        UpdateSelection();
    }

    private void OnSelectionChanged()
    {
        if (updatingSelection)
        {
            return;
        }

        // Any range other than the row's own counts as a hand-made selection.
        if (SelectedEpisode is { } episode)
        {
            var (start, end) = TelemetryReportHelpers.GetEpisodeRange(episode.Episode);
            if (SelectionStart != start || SelectionEnd != end)
            {
                updatingSelection = true; // Selecting the range by hand deselects the row.
                SelectedEpisode = null;
                updatingSelection = false;
            }
        }

        UpdateSelection();
    }

    private List<TelemetryRecordDto> ReadNew()
    {
        // Cleared on every read, so a read that succeeds again drops the old message.
        readError = null;
        try
        {
            if (directory is not null)
            {
                // Checked on every tick, so a newer file replaces the one being followed.
                var path = TelemetryTail.FindNewestFile(directory);
                if (path is null)
                {
                    return [];
                }

                var added = new List<TelemetryRecordDto>();
                if (tail?.Path != path)
                {
                    // A new file. The one that is left has nothing more coming.
                    if (tail is not null)
                    {
                        // Draining the old file before switching keeps lines written to it since
                        // the last tick.
                        added.AddRange(TelemetryJsonHelpers.ParseLines(tail.ReadNew()));
                    }

                    tail = new(path);
                }

                added.AddRange(TelemetryJsonHelpers.ParseLines(tail.ReadNew()));
                return added;
            }

            return tail is null ? [] : TelemetryJsonHelpers.ParseLines(tail.ReadNew());
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            StatusText = readError = "Can't read: " + exception.Message;
            return [];
        }
    }

    private void UpdateEpisodes()
    {
        // Episodes are regrouped from all records each time; rows are only appended to or rebuilt.
        var groups = TelemetryReportHelpers.GroupEpisodes(records);

        // Fewer groups than rows means the grouping changed, so the rows are rebuilt from scratch.
        if (groups.Count < episodeCount)
        {
            episodes.Clear();
            episodeCount = 0;
        }

        if (episodeCount > 0 && episodes.Count > 0)
        {
            // Rows are newest first, so row 0 is the last known group. With 3 rows and 5 groups,
            // row 0 takes groups[2], then groups[3] and groups[4] are inserted on top.
            episodes[0].Episode = groups[episodeCount - 1]; // Its peak and its end may have moved.
        }

        for (var i = episodeCount; i < groups.Count; i++)
        {
            episodes.Insert(0, new SpikeRowViewModel(groups[i]));
        }

        episodeCount = groups.Count;
    }

    private void ShowSpan(TimeSpan span)
    {
        if (samples.Count == 0)
        {
            return;
        }

        // The span ends at the last sample when live or before any view exists; otherwise it keeps
        // the current end, so "5" on a view ending 14:30 gives 14:25–14:30.
        var end = IsLive || ViewEnd == default ? samples[^1].Time : ViewEnd;
        ViewEnd = end;
        ViewStart = end - span;
    }

    private void FollowEnd()
    {
        var span = ViewEnd - ViewStart;
        // A zero or negative width, as before any view is set, falls back to the default.
        if (span <= TimeSpan.Zero)
        {
            span = DefaultSpan;
        }

        ViewEnd = samples[^1].Time;
        ViewStart = ViewEnd - span;
    }

    /// <summary>The sources and the text of whatever is selected, or shown if nothing is.</summary>
    private void UpdateSelection()
    {
        // This local shadows the field and holds only the selected or shown records.
        var records = GetSelectedRecords();

        HasSelection = SelectionStart.HasValue;
        var sampleCount = records.Count(x => x.Sample is not null);
        var spikeCount = records.Count(x => x.Spike is not null);
        SelectionText = records.Count == 0
            ? "Nothing in " + (HasSelection ? "the selection" : "the shown time")
            : $"{(HasSelection ? "Selection" : "Shown")}: {Format(records[0].Time)} – {Format(records[^1].Time)} · {sampleCount} samples · {spikeCount} spike records";

        Sources.Clear();
        foreach (var source in TelemetryReportHelpers.SumSources(records))
        {
            Sources.Add(new SourceRowViewModel(source));
        }

        ReportText = TelemetryReportHelpers.FormatReport(records, GetReportTitle());

        // Keeps the newest lines: 2500 selected records show records 501 to 2500 after the note.
        IReadOnlyList<TelemetryRecordDto> tail = records.Count > MaxRawLines
            ? records[^MaxRawLines..]
            : records;
        RawText = (records.Count > MaxRawLines ? $"(the last {MaxRawLines} of {records.Count} lines; Copy JSONL copies all)\n" : "") + TelemetryReportHelpers.FormatJsonLines(tail);
    }

    private List<TelemetryRecordDto> GetSelectedRecords()
    {
        DateTimeOffset from;
        DateTimeOffset to;
        // The selection is used only when both ends are set; a backwards drag is swapped so from
        // never exceeds to.
        if (SelectionStart is { } start && SelectionEnd is { } end)
        {
            (from, to) = start <= end ? (start, end) : (end, start);
        }
        else
        {
            (from, to) = (ViewStart, ViewEnd);
        }

        return TelemetryReportHelpers.GetRange(records, from, to);
    }

    /// <summary>
    /// With a row selected, the title adds the episode's start and its peaks' reasons.
    /// </summary>
    private string GetReportTitle() => SelectedEpisode is { } episode
        ? $"Limitless Workstation telemetry — spike {Format(episode.Episode.Start)}: {TelemetryHelpers.DescribeReasons(episode.Episode.Peaks)}"
        : "Limitless Workstation telemetry";

    /// <summary>
    /// Second precision in the invariant culture; the offset is not printed.
    /// </summary>
    private static string Format(DateTimeOffset time) => time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>
    /// Stopping the timer ends the Refresh calls; nothing else is released.
    /// </summary>
    public void Dispose() => timer.Stop();
}
