using CYRINO.Contracts.Dtos.Startup;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Record and log the startup phases and the widget view-model and view build times.
/// </summary>
/// <param name="timeProvider">The system time provider.</param>
/// <param name="logger">The logger.</param>
/// <seealso cref="IStartupTimingManager" />
public class StartupTimingManager(TimeProvider timeProvider, ILogger<StartupTimingManager> logger) : IStartupTimingManager
{
    #region Fields
    private readonly Lock _lock = new();
    private readonly Dictionary<WorkspaceTool, StartupWidgetTimingDto> _widgets = [];

    private long? _startedAt;
    private long _lastMarkAt;
    private TimeSpan? _processToMain;
    private volatile bool _finished;
    #endregion

    #region Properties
    /// <inheritdoc />
    public bool IsFinished => _finished;
    #endregion

    #region Methods
    /// <inheritdoc />
    public long GetTimestamp()
    {
        return timeProvider.GetTimestamp();
    }

    /// <inheritdoc />
    public void Begin(long mainTimestamp, TimeSpan? processToMain)
    {
        using (_lock.EnterScope())
        {
            // Only the first Begin counts; later calls are ignored.
            if (_startedAt is not null)
            {
                return;
            }

            _startedAt = _lastMarkAt = mainTimestamp;
            _processToMain = processToMain;
        }

        if (processToMain is { } toMain)
        {
            logger.LogInformation("Startup: process start to Main {Ms} ms", StartupTimingHelpers.Ms(toMain.TotalMilliseconds));
        }
    }

    /// <inheritdoc />
    public void Mark(string phase)
    {
        // An unlocked early exit after Finish; the flag is volatile so the read sees the latest
        // value.
        if (_finished)
        {
            return;
        }

        // sample the clock before taking the lock
        long now = timeProvider.GetTimestamp();
        TimeSpan elapsed, step;

        using (_lock.EnterScope())
        {
            // A Mark before Begin starts the clock at this mark, so its elapsed and step are both
            // zero.
            long startedAt = _startedAt ?? (_lastMarkAt = now);
            _startedAt ??= startedAt;
            elapsed = timeProvider.GetElapsedTime(_startedAt.Value, now);
            step = timeProvider.GetElapsedTime(_lastMarkAt, now);
            _lastMarkAt = now;
        }

        logger.LogInformation("Startup: {Phase} at {ElapsedMs} ms (+{StepMs} ms)",
            phase, StartupTimingHelpers.Ms(elapsed.TotalMilliseconds), StartupTimingHelpers.Ms(step.TotalMilliseconds));
    }

    /// <inheritdoc />
    public void RecordViewModel(WorkspaceTool tool, long startedAt)
    {
        Record(tool, false, startedAt);
    }

    /// <inheritdoc />
    public void RecordView(WorkspaceTool tool, long startedAt)
    {
        Record(tool, true, startedAt);
    }

    /// <inheritdoc />
    public void Finish()
    {
        List<StartupWidgetTimingDto> widgets;
        TimeSpan total;
        TimeSpan? processToMain;

        using (_lock.EnterScope())
        {
            if (_finished)
            {
                return;
            }

            // Set under the lock, so a Record that passes the unlocked check still sees it in the
            // locked recheck and never adds after the snapshot.
            _finished = true;
            // without a recorded start, the elapsed time falls back to zero
            long now = timeProvider.GetTimestamp();
            // Without a Begin or Mark, total is zero.
            total = timeProvider.GetElapsedTime(_startedAt ?? now, now);
            processToMain = _processToMain;
            widgets = [.. _widgets.Values];
        }

        logger.LogInformation("Startup widgets ({Count} built): {Widgets}",
            widgets.Sum(x => x.ViewModels), StartupTimingHelpers.FormatWidgets(widgets));
        logger.LogInformation("Startup finished in {TotalMs} ms ({MainMs} ms from Main)",
            StartupTimingHelpers.Ms((total + (processToMain ?? TimeSpan.Zero)).TotalMilliseconds), StartupTimingHelpers.Ms(total.TotalMilliseconds));
    }

    /// <summary>
    /// Add the elapsed time to a tool's view model or content view total.
    /// </summary>
    /// <param name="tool">The tool.</param>
    /// <param name="isView">`true` for the content view, `false` for the view model.</param>
    /// <param name="startedAt">The timestamp captured when the work began.</param>
    private void Record(WorkspaceTool tool, bool isView, long startedAt)
    {
        if (_finished)
        {
            return;
        }

        // The elapsed time is measured before taking the lock, so waiting on the lock is not
        // counted.
        TimeSpan elapsed = timeProvider.GetElapsedTime(startedAt);

        using (_lock.EnterScope())
        {
            // Rechecked under the lock because Finish may have run since the first check.
            if (_finished)
            {
                return;
            }

            _widgets.Add(tool, isView, elapsed);
        }
    }
    #endregion
}
