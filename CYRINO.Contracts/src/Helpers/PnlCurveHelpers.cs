using System.Collections.Generic;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Helpers for the performance tab's session P&amp;L curve: recording
/// samples and summarizing the recorded values. Pure
/// functions (no locking, no service state) so they stay independently testable.
/// </summary>
public static class PnlCurveHelpers
{
    /// <summary>
    /// Adds a sample to <paramref name="samples"/>: appended when at least
    /// <paramref name="interval"/> has elapsed since that account's last sample,
    /// otherwise folded into it so polls faster than the sampling interval cannot
    /// add points. Returns whether a new point was appended.
    /// </summary>
    public static bool AddSample(this List<PnlSampleEntity> samples, string account, DateTimeOffset time, double value, TimeSpan interval)
    {
        // Samples from several accounts share one list, so the last sample is looked up per
        // account.
        PnlSampleEntity? last = samples.FindLast(x => x.Account == account);

        // E.g. with a 1-minute interval, polls at 10:00:00 and 10:00:30 leave one point holding
        // the newer value.
        if (last is not null && (time - last.Time) < interval)
        {
            last.DailyPnl = value;

            return false;
        }

        samples.Add(new PnlSampleEntity { Account = account, Time = time, DailyPnl = value });

        return true;
    }

    /// <summary>Summarizes the recorded curve as its latest, highest, lowest and worst peak-to-trough (all in the account currency).</summary>
    public static PnlCurveSummaryDto Summarize(IReadOnlyList<PnlSampleDto> samples)
    {
        if (samples.Count == 0)
        {
            return new PnlCurveSummaryDto();
        }

        // Seeding from the first sample rather than zero keeps an all-negative curve's high and
        // peak correct.
        double peak = samples[0].Value;
        double high = peak;
        double low = peak;
        double maxDrawdown = 0;

        foreach (PnlSampleDto sample in samples)
        {
            peak = Math.Max(peak, sample.Value);
            high = Math.Max(high, sample.Value);
            low = Math.Min(low, sample.Value);
            // The peak is updated before the drawdown, so drawdown is never negative; e.g. values
            // 5, 12, 3, 8 give peak 12 and drawdown 9.
            maxDrawdown = Math.Max(maxDrawdown, peak - sample.Value);
        }

        return new PnlCurveSummaryDto
        {
            Last = samples[^1].Value,
            High = high,
            Low = low,
            MaxDrawdown = maxDrawdown
        };
    }
}
