using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

public static class FlexImportHelpers
{
    /// <summary>
    /// First-sync window: 365 days ending yesterday. IBKR caps any statement query at 365 calendar days, and
    /// yesterday is the last day with an end-of-day statement rather than today's partial activity.
    /// </summary>
    public static (DateOnly from, DateOnly to) GetInitialRange(DateOnly today)
    {
        var to = today.AddDays(-1);
        // AddDays(-364) gives 365 days inclusive of both ends.
        return (to.AddDays(-364), to);
    }

    /// <summary>
    /// Ranges of at most 365 days running from a week before CoveredTo through yesterday, no more than 30.
    /// The overlap is absorbed by the trade journal's anti-join, not by reading the cursor.
    /// </summary>
    public static IReadOnlyList<(DateOnly from, DateOnly to)> GetForwardRanges(DateOnly coveredTo, DateOnly today)
    {
        var end = today.AddDays(-1);
        var ranges = new List<(DateOnly, DateOnly)>();
        // Starting a week before CoveredTo refetches recent days, which may have changed since the
        // last pull.
        var from = coveredTo.AddDays(-7);
        // If CoveredTo is already past yesterday plus seven days, no ranges are returned.
        while (from <= end && ranges.Count < 30)
        {
            // Each range spans at most 365 days inclusive; with a 400-day gap this gives one full
            // range then one of 35 days.
            var to = Min(from.AddDays(364), end);
            ranges.Add((from, to));
            from = to.AddDays(1);
        }
        return ranges;
    }

    public static (DateOnly from, DateOnly to) GetBackfillRange(DateOnly coveredFrom)
    {
        // Backfill reaches further back, ending the day before the earliest covered date and
        // spanning 365 days inclusive.
        var to = coveredFrom.AddDays(-1);
        return (to.AddDays(-364), to);
    }

    public static bool IsActivityDue(FlexImportStateEntity state, DateTimeOffset now, TimeZoneInfo zone) =>
        (!SucceededToday(state, now, zone) || PredatesCashSections(state))
        && !FailedRecently(state.LastActivityAttempt, state.LastActivitySuccess, now);

    /// <summary>
    /// A success recorded before the cash section flags existed, so the activity query is run again
    /// to pick up the cash sections.
    /// </summary>
    public static bool PredatesCashSections(FlexImportStateEntity state) =>
        state.LastActivitySuccess != null && state.HadCashTransactionsSection == null && state.HadTransfersSection == null;

    public static bool SucceededToday(FlexImportStateEntity state, DateTimeOffset now, TimeZoneInfo zone) =>
        state.LastActivitySuccess is { } success
        && TradeJournalHelpers.GetTradeDay(success, zone) >= TradeJournalHelpers.GetTradeDay(now, zone);

    public static string FormatRange(string what, DateOnly from, DateOnly to) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{what} {from:yyyy-MM-dd} – {to:yyyy-MM-dd}");

    public static bool IsBackfillDue(FlexImportStateEntity state, DateTimeOffset now) =>
        state.CoveredFrom != null && !state.BackfillComplete && !FailedRecently(state.LastActivityAttempt, state.LastActivitySuccess, now);

    public static bool IsTradeConfirmDue(FlexImportStateEntity state, DateTimeOffset now) =>
        state.LastTradeConfirmAttempt is not { } attempt || now - attempt >= FlexConstants.TradeConfirmInterval;

    public static TimeSpan GetDelayUntilDue(FlexImportStateEntity state, bool hasTradeConfirmQuery, DateTimeOffset now, TimeZoneInfo zone)
    {
        if (IsActivityDue(state, now, zone) || IsBackfillDue(state, now))
            return TimeSpan.Zero;
        // After a recent failure the next try waits for the retry interval; otherwise it waits for
        // the next trade-day midnight in the statement zone.
        var candidate = FailedRecently(state.LastActivityAttempt, state.LastActivitySuccess, now)
            ? state.LastActivityAttempt!.Value + FlexConstants.ActivityRetryInterval
            : GetNextMidnight(now, zone);
        if (hasTradeConfirmQuery)
        {
            // With no confirm attempt yet, the confirm is counted as due one interval from now.
            var confirm = (state.LastTradeConfirmAttempt ?? now) + FlexConstants.TradeConfirmInterval;
            if (confirm < candidate)
                candidate = confirm;
        }
        // A due time already past yields zero rather than a negative delay.
        return candidate <= now ? TimeSpan.Zero : candidate - now;
    }

    public static void ExtendCoverage(FlexImportStateEntity state, DateOnly from, DateOnly to)
    {
        // An unset bound takes the new range's value, so the first import sets both ends.
        state.CoveredFrom = Min(state.CoveredFrom ?? from, from);
        state.CoveredTo = Max(state.CoveredTo ?? to, to);
    }

    public static bool NoteCashSections(FlexImportStateEntity state, bool hasCashTransactions, bool hasTransfers, DateOnly from, DateOnly to)
    {
        // Only a section turning newly present counts as a change; one disappearing just updates
        // the flags.
        var sectionsChanged = (hasCashTransactions && state.HadCashTransactionsSection != true)
            || (hasTransfers && state.HadTransfersSection != true);
        state.HadCashTransactionsSection = hasCashTransactions;
        state.HadTransfersSection = hasTransfers;
        // Without any earlier coverage there is nothing to widen, so the flags are noted and
        // nothing else changes.
        if (!sectionsChanged || state.CoveredFrom == null)
            return false;
        // Newly present sections bring data the covered range didn't; re-cover so the newly-visible part gets
        // imported. Reset success/attempt so the widened range is fetched again without waiting for the next day.
        state.CoveredFrom = from;
        // Coverage is replaced, not merged, so the next forward and backfill runs rebuild from
        // this range.
        state.CoveredTo = to;
        state.BackfillComplete = false;
        state.LastActivitySuccess = null;
        state.LastActivityAttempt = null;
        return true;
    }

    public static bool ShouldRecheckCashSections(FlexImportStateEntity state, DateTimeOffset now) =>
        (state.HadCashTransactionsSection != true || state.HadTransfersSection != true)
        && (state.LastActivitySuccess is not { } success || now - success >= FlexConstants.MissingSectionRecheckInterval);


    /// <summary>
    /// A failure is an attempt with no success at or after it; it blocks retries only within the
    /// retry interval.
    /// </summary>
    private static bool FailedRecently(DateTimeOffset? attempt, DateTimeOffset? success, DateTimeOffset now) =>
        attempt is { } a && (success is not { } s || s < a) && now - a < FlexConstants.ActivityRetryInterval;

    private static DateTimeOffset GetNextMidnight(DateTimeOffset now, TimeZoneInfo zone)
    {
        var midnight = TradeJournalHelpers.GetTradeDay(now, zone).AddDays(1).ToDateTime(TimeOnly.MinValue);
        // The offset is taken at the midnight itself, so a daylight-saving change that day is
        // honoured.
        return new DateTimeOffset(midnight, zone.GetUtcOffset(midnight));
    }

    private static DateOnly Min(DateOnly a, DateOnly b) => a < b ? a : b;

    private static DateOnly Max(DateOnly a, DateOnly b) => a > b ? a : b;

}
