using System.Diagnostics;
using CYRINO.Contracts.Dtos.Telemetry;
using CYRINO.Contracts.Interfaces.IProcesses;

namespace CYRINO.Domain.Managers;

/// <summary>Reads this process's CPU time, memory, threads and GC counters for a telemetry sample.</summary>
public class TelemetryProcessReader : ITelemetryProcessReader
{
    public int ProcessorCount => Environment.ProcessorCount;

    /// <summary>
    /// Returns null when the current process's details cannot be read, so callers must treat null
    /// as a skipped sample.
    /// </summary>
    public TelemetryProcessReadingDto? Read()
    {
        try
        {
            // A new Process object is taken for each sample and disposed when the read ends.
            using var process = Process.GetCurrentProcess();
            return new TelemetryProcessReadingDto
            {
                TotalProcessorTime = process.TotalProcessorTime,
                TotalAllocatedBytes = GC.GetTotalAllocatedBytes(),
                Gen0Collections = GC.CollectionCount(0),
                Gen1Collections = GC.CollectionCount(1),
                Gen2Collections = GC.CollectionCount(2),
                TotalGcPause = GC.GetTotalPauseDuration(),
                LockContentions = Monitor.LockContentionCount,
                WorkingSetBytes = process.WorkingSet64,
                PrivateBytes = process.PrivateMemorySize64,
                GcHeapBytes = GC.GetTotalMemory(false),
                Threads = process.Threads.Count,
                ThreadPoolThreads = ThreadPool.ThreadCount,
                ThreadPoolPendingItems = ThreadPool.PendingWorkItemCount,
            };
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }
}
