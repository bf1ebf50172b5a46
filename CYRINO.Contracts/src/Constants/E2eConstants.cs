/*
 * Holds a two-minute ceiling and a 100 ms step, so 1200 steps fill it.
 */
namespace CYRINO.Contracts.Constants;

public static class E2eConstants
{
    public static readonly TimeSpan MaxWaitTimeout = TimeSpan.FromMinutes(2);
    public static readonly TimeSpan WaitPollInterval = TimeSpan.FromMilliseconds(100);
}
