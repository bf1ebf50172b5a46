using System.ComponentModel;
using System.Diagnostics;

namespace CYRINO.Indicators.Sdk;

/// <summary>
/// Raised when a script runs longer than its time budget and is stopped.
/// </summary>
public sealed class IndicatorTimeoutException : Exception
{
    /// <summary>
    /// The budget is only used for the message, shown to one decimal place, for example 2.5 s.
    /// </summary>
    public IndicatorTimeoutException(TimeSpan budget)
        : base($"The indicator ran longer than {budget.TotalSeconds:0.#} s and was stopped.")
    {
    }
}

/// <summary>
/// Cooperative execution watchdog for a running indicator script.
/// </summary>
/// <remarks>
/// <para>The deadline lives on the thread that started the run. Script execution is synchronous on that
/// thread, so a polled static is correct for the single-threaded evaluator.</para>
/// <para>Outside an active run the clock read is skipped, so live, incremental recalculation is unaffected.</para>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public static class IndicatorRuntime
{
    /// <summary>
    /// Per-thread so runs on different threads never see each other's deadline; each new thread
    /// starts at 0, which means unbudgeted.
    /// </summary>
    [ThreadStatic]
    private static long _deadline;
    [ThreadStatic]
    private static TimeSpan _budget;

    /// <summary>Throws when the current run has exceeded its budget. Called at loop back-edges.</summary>
    public static void Checkpoint()
    {
        // Deep recursion has no loop back-edge, so this turns a runaway recursive script into an
        // InsufficientExecutionStackException before it can overflow the stack.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        // A zero deadline means no active run, so the timestamp read is skipped entirely.
        if (_deadline != 0 && Stopwatch.GetTimestamp() > _deadline)
        {
            throw new IndicatorTimeoutException(_budget);
        }
    }

    /// <summary>Begins a budgeted run on this thread.</summary>
    /// <param name="budget">Maximum elapsed time; <see cref="TimeSpan.Zero"/> disables the watchdog.</param>
    /// <returns>A scope that restores the previous state when disposed (runs may nest).</returns>
    internal static IDisposable Start(TimeSpan budget)
    {
        // Captured before overwriting so a nested run can hand back the outer deadline and budget
        // when its scope is disposed.
        var previous = (_deadline, _budget);
        _budget = budget;
        // Stopwatch ticks, not TimeSpan ticks: a 2 s budget at a 10 MHz frequency adds 20,000,000
        // to the current timestamp. Zero or negative budgets store 0, which Checkpoint treats as
        // no deadline.
        _deadline = budget > TimeSpan.Zero ? Stopwatch.GetTimestamp() + (long)(budget.TotalSeconds * Stopwatch.Frequency) : 0;
        return new Scope(previous);
    }

    /// <summary>
    /// Disposing restores the captured state verbatim, so scopes must be disposed in reverse order
    /// of Start for nesting to unwind correctly.
    /// </summary>
    private sealed class Scope(
        (long deadline, TimeSpan budget) previous
    ) : IDisposable
    {
        public void Dispose()
        {
            (_deadline, _budget) = previous;
        }
    }
}
