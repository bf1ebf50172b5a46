/*
 * Samples process resource use and activity counters on a periodic timer, appends each sample and
 * any spike record as a redacted line through the repository, and gathers UI probe latency that
 * callers report. Configure either stops a run or starts a new one: it writes a start mark, resets
 * the baselines and creates the timer. Stop takes one last sample, writes a stop mark and closes
 * the repository. Each timer tick calls Sample, which under _lock compares the new process reading
 * with the previous one, keeps a five-sample window and groups consecutive spiking samples into
 * numbered episodes. _lock guards run state, and _uiLock guards the UI stats; _uiLock is taken
 * either on its own or inside _lock, never the other way round.
 */
using System.Reflection;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Telemetry;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Interfaces.ITelemetry;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <inheritdoc cref="ITelemetryManager"/>
public class TelemetryManager : ITelemetryManager
{
    // Private fields //

    private ITelemetryCounters _counters;

    private ITelemetryRepository _repository;

    private ITelemetryProcessReader _processReader;

    private IMarketDataManager _marketDataManager;

    private IMarketDepthManager _marketDepthManager;

    private TimeProvider _timeProvider;

    private ILogger<TelemetryManager> _logger;

    /// <summary>
    /// Write uses this to redact the user profile path from every line before it is stored.
    /// </summary>
    private static readonly string HomeDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    // Sampling loop state //

    private readonly Lock _lock = new();
    /// <summary>
    /// Probe reports take only this lock, so the UI thread never waits on a sample that is in
    /// progress under _lock.
    /// </summary>
    private readonly Lock _uiLock = new();
    /// <summary>
    /// Holds the last five samples with their drained sources, and BuildSpike gets them as context
    /// for a spike.
    /// </summary>
    private readonly Queue<(TelemetrySampleDto Sample, IReadOnlyList<TelemetrySourceDto> Sources)> _window = [];
    private ITimer? _timer;
    /// <summary>
    /// UiProbeInterval reads this through Volatile.Read without taking _lock.
    /// </summary>
    private bool _detailed;
    /// <summary>
    /// The baseline reading and timestamp that the next sample's deltas and elapsed time are
    /// measured against.
    /// </summary>
    private TelemetryProcessReadingDto? _lastReading;
    private long _lastTimestamp;
    /// <summary>
    /// _episode numbers the spike episodes, and _inEpisode tells whether the previous sample was
    /// part of one.
    /// </summary>
    private int _episode;
    private bool _inEpisode;
    /// <summary>
    /// The sample time of the last spike warning, used to enforce SpikeLogCooldown.
    /// </summary>
    private DateTimeOffset? _lastSpikeLogged;
    private bool _writeFailed;
    private TelemetryUiStatsDto _ui = new();
    /// <summary>
    /// The timestamp of a foreground probe that was posted but has not run yet; zero means none is
    /// pending.
    /// </summary>
    private long _pendingPosted;

    // Constructors //

    public TelemetryManager(
        ITelemetryCounters counters,
        ITelemetryRepository repository,
        ITelemetryProcessReader processReader,
        IMarketDataManager marketDataManager,
        IMarketDepthManager marketDepthManager,
        TimeProvider timeProvider,
        ILogger<TelemetryManager> logger) : base()
    {
        _counters = counters;
        _repository = repository;
        _processReader = processReader;
        _marketDataManager = marketDataManager;
        _marketDepthManager = marketDepthManager;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    // Public methods //

    /// <inheritdoc cref="ITelemetryManager.IsRunning"/>
    public bool IsRunning
    {
        get
        {
            // The lock makes this see the timer exactly as Configure and StopRun set and clear it.
            using (_lock.EnterScope())
            {
                return _timer != null;
            }
        }
    }

    /// <inheritdoc cref="ITelemetryManager.UiProbeInterval"/>
    public TimeSpan UiProbeInterval => Volatile.Read(ref _detailed)
        ? TelemetryConstants.DetailedUiProbeInterval
        : TelemetryConstants.UiProbeInterval;

    /// <inheritdoc cref="ITelemetryManager.Configure(bool, bool)"/>
    public void Configure(bool enabled, bool detailed)
    {
        using (_lock.EnterScope())
        {
            // This is set before the early returns, so disabling telemetry also switches counting
            // off.
            _counters.IsEnabled = enabled;
            
            if (!enabled)
            {
                StopRun();

                return;
            }

            // If already running in the same mode, nothing is restarted and the baselines and
            // episode state are kept; changing detailed restarts the run with a stop mark and a
            // new start mark.
            if (_timer != null && _detailed == detailed)
            {
                return;
            }

            StopRun();

            _detailed = detailed;
            // A fresh baseline makes the first sample's elapsed time and deltas cover only the new
            // run.
            _lastReading = _processReader.Read();
            _lastTimestamp = _timeProvider.GetTimestamp();
            _window.Clear();
            _inEpisode = false;
            // The drained counts are discarded so activity from before the start does not land in
            // the first sample.
            _counters.Drain();
            using (_uiLock.EnterScope())
            {
                _ui = new TelemetryUiStatsDto();
                _pendingPosted = 0;
            }
            Write(TelemetryJsonHelpers.Serialize("start", GetRun()));
            // The timer callback calls Sample, which blocks on _lock until this Configure call
            // returns.
            _timer = _timeProvider.CreateTimer(
                _ => Sample(),
                null,
                TelemetryConstants.SampleInterval,
                TelemetryConstants.SampleInterval);
            _logger.LogInformation("Telemetry on (detailed {Detailed}) in {Directory}", detailed, _repository.Directory);
        }
    }

    /// <inheritdoc cref="ITelemetryManager.Stop"/>
    public void Stop()
    {
        using (_lock.EnterScope())
        {
            if (_timer == null)
            {
                return;
            }

            // This runs while _timer is still set, so the last partial interval is written before
            // the stop mark.
            SampleLocked(); // close final window
            StopRun();
        }
        // This runs after the lock is released; Configure(false) ends the run but leaves the
        // repository open.
        _repository.Close();
    }

    /// <inheritdoc cref="ITelemetryManager.Sample"/>
    public TelemetrySampleDto? Sample()
    {
        using (_lock.EnterScope())
        {
            // A tick already queued when StopRun disposed the timer finds _timer null here and
            // takes no sample.
            return _timer != null ? SampleLocked() : null;
        }
    }

    /// <inheritdoc cref="ITelemetryManager.ReportUiProbePosted"/>
    public void ReportUiProbePosted(bool background, long timestamp)
    {
        // Only foreground probes are tracked as pending; a later post overwrites an earlier one.
        if (background)
        {
            return;
        }

        using (_uiLock.EnterScope())
        {
            _pendingPosted = timestamp;
        }
    }

    /// <inheritdoc cref="ITelemetryManager.ReportUiProbeRan(bool, TimeSpan)"/>
    public void ReportUiProbeRan(bool background, TimeSpan latency)
    {
        var latencyMs = latency.TotalMilliseconds;

        using (_uiLock.EnterScope())
        {
            if (background)
            {
                _ui.BackgroundProbes++;
                _ui.BackgroundTotalLatencyMs += latencyMs;
                _ui.BackgroundMaxLatencyMs = Math.Max(_ui.BackgroundMaxLatencyMs, latencyMs);

                return;
            }

            // A foreground probe has run, so nothing is pending any more.
            _pendingPosted = 0;
            _ui.Probes++;
            _ui.TotalLatencyMs += latencyMs;
            _ui.MaxLatencyMs = Math.Max(_ui.MaxLatencyMs, latencyMs);

            // For example, a 150 ms probe counts as a stall and a 99 ms probe does not.
            if (latencyMs >= 100d)
            {
                _ui.Stalls++;
                _ui.StallTotalMs += latencyMs;
                _ui.StallMaxMs = Math.Max(_ui.StallMaxMs, latencyMs);
            }
        }
    }

    /// <inheritdoc cref="ITelemetryManager.GetTelemetryDirectory"/>
    public string GetTelemetryDirectory()
    {
        // The directory is created if absent, so callers such as the viewer always get a path that
        // exists.
        Directory.CreateDirectory(_repository.Directory);

        return _repository.Directory;
    }

    /// <inheritdoc cref="ITelemetryManager.OpenViewer"/>
    public bool OpenViewer()
    {
        var executable = Environment.ProcessPath;

        if (executable == null)
        {
            return false;
        }

        var (fileName, arguments) = TelemetryHelpers.GetViewerStartInfo(
            executable,
            System.Reflection.Assembly.GetEntryAssembly()?.Location,
            GetTelemetryDirectory());
        // With shell execute off, ArgumentList passes each argument separately without manual
        // quoting.
        var startInfo = new System.Diagnostics.ProcessStartInfo(fileName) { UseShellExecute = false };

        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        try
        {
            using var process = System.Diagnostics.Process.Start(startInfo);
            _logger.LogInformation("Telemetry viewer started (process {ProcessId})", process?.Id);

            // Process.Start can return null, which is reported as false like a start failure.
            return process != null;
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            // Missing or blocked executable; status reports false.
            _logger.LogCaught(ex, LogLevel.Warning);

            return false;
        }
    }

    // Private methods //

    /*
     * Takes a sample, records it and reports spikes.
     */
    private TelemetrySampleDto SampleLocked()
    {
        // One timestamp serves both the elapsed time since the baseline and the pending-probe
        // delay.
        var timestamp = _timeProvider.GetTimestamp();
        var elapsed = _timeProvider.GetElapsedTime(_lastTimestamp, timestamp);
        var reading = _processReader.Read();
        var ui = TakeUiStats(timestamp);

        _counters.SetGauge("md.lines", _marketDataManager.ActiveLines);
        _counters.SetGauge("md.tickByTick", _marketDataManager.ActiveTickByTick);
        _counters.SetGauge("md.snapshots", _marketDataManager.ActiveSnapshots);
        _counters.SetGauge("depth.subscriptions", _marketDepthManager.ActiveSubscriptions);
        var sources = _counters.Drain();
        var sample = TelemetryHelpers.ComputeSample(
            _lastReading ?? reading,
            reading,
            elapsed,
            _processReader.ProcessorCount,
            ui,
            sources,
            _counters.GetGauges(),
            _timeProvider.GetLocalNow(),
            _detailed);

        _lastReading = reading;
        _lastTimestamp = timestamp;
        _window.Enqueue((sample, sources));

        // This keeps the window at five entries; for example, the sixth sample pushes out the
        // first.
        while (_window.Count > 5)
        {
            _window.Dequeue();
        }

        Write(TelemetryJsonHelpers.Serialize(sample));

        var reasons = TelemetryHelpers.DetectSpike(sample);

        // A calm sample ends the episode, so the next spike starts a new one.
        if (reasons.Count == 0)
        {
            _inEpisode = false;

            return sample;
        }

        // For example, if samples 1–3 spike, they all share episode 1; sample 4 is calm; sample 5
        // spikes and opens episode 2. Every spiking sample is written, not only the first of an
        // episode.
        var isNewEpisode = !_inEpisode;

        if (isNewEpisode)
        {
            _episode++;
        }

        _inEpisode = true;

        var spike = TelemetryHelpers.BuildSpike(_window.ToArray(), reasons, _episode, isNewEpisode);

        Write(TelemetryJsonHelpers.Serialize(spike));

        // Only the start of an episode is logged, and no more than once per cooldown; later spikes
        // in the same episode go to the file only.
        if (isNewEpisode && (_lastSpikeLogged == null
                             || sample.Time - _lastSpikeLogged.Value >= TelemetryConstants.SpikeLogCooldown))
        {
            _lastSpikeLogged = sample.Time;

            _logger.LogWarning(
                "Telemetry spike: {Reasons}; {Sources}",
                TelemetryHelpers.DescribeReasons(reasons),
                TelemetryHelpers.DescribeTopSources(spike, 5));
        }

        return sample;
    }

    /*
     * Drains the renderer-reported stats and stamps the pending-post delay.
    */
    private TelemetryUiStatsDto TakeUiStats(
        long now)
    {
        using (_uiLock.EnterScope())
        {
            var ui = _ui;

            // _pendingPosted is not cleared here, so a probe that stays unrun shows a growing
            // delay across successive samples.
            ui.PendingMs = _pendingPosted == 0
                ? 0
                : _timeProvider.GetElapsedTime(_pendingPosted, now).TotalMilliseconds;
            // Swapping in a new DTO hands the old one to the sample and makes the next window
            // count only new probes.
            _ui = new TelemetryUiStatsDto();

            return ui;
        }
    }

    /*
     * Stops the loop and logs the run stop, once.
    */
    private void StopRun()
    {
        // Repeated calls do nothing, so the stop mark is written once per run.
        if (_timer == null)
        {
            return;
        }

        _timer.Dispose();
        _timer = null;
        Write(TelemetryJsonHelpers.Serialize("stop", GetRun()));

        _logger.LogInformation("Telemetry off");
    }

    /*
     * Creates the run details for a mark.
    */
    private TelemetryRunDto GetRun()
    {
        return new TelemetryRunDto
        {
            Time = _timeProvider.GetLocalNow(),
            Version = System.Reflection.Assembly.GetEntryAssembly()?.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion
                      ?? "unknown",
            ProcessId = Environment.ProcessId,
            Cores = _processReader.ProcessorCount,
            Os = System.Runtime.InteropServices.RuntimeInformation.OSDescription,
            Runtime = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription,
            IntervalMs = TelemetryConstants.SampleInterval.TotalMilliseconds,
            Detailed = _detailed
        };
    }

    /*
     * Appends a redacted line, swallowing write failures after one warning.
     */
    private void Write(
        string line)
    {
        try
        {
            _repository.Append(line.Redact(HomeDirectory), _timeProvider.GetLocalNow());
            // A success clears the flag, so a later failure after recovery logs a warning again.
            _writeFailed = false;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Repeated consecutive failures are dropped silently so a broken disk does not flood
            // the log.
            if (_writeFailed)
            {
                return;
            }

            _writeFailed = true;
            _logger.LogCaught(ex, LogLevel.Warning);
        }
    }
}
