/*
 * Keeps a per-account list of daily snapshots ordered by date, folds Flex statement or
 * broker-history NAV and cash flows into it, and derives daily P&L, returns, drawdown and calendar
 * views. MergeFlexDays places NAV points and shifted cash flows onto days through GetOrAddDay,
 * then calls UpdateFlexDailyPnl, which rebuilds P&L from consecutive NAVs; RemoveNonTradingDays
 * calls it again after removing days. All of these expect the days list sorted ascending by date,
 * and GetOrAddDay keeps that order when it inserts. Cash flows and transfers count as duplicates
 * when their dates match and their amounts are within SameAmount's half-cent tolerance. The
 * read-side methods work on DTO snapshots and treat a missing P&L as absent, not zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.AccountPerformance;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class AccountPerformanceHelpers
{
    /// <summary>
    /// Converts the instant to wall-clock time in the zone and takes that date, so an instant at
    /// 02:00 UTC falls on the previous calendar day in a zone with a negative offset.
    /// </summary>
    public static DateOnly GetTradingDate(DateTimeOffset time, TimeZoneInfo zone)
        => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(time, zone).DateTime);

    public static TimeZoneInfo GetTradingDayTimeZone() => IbTimeHelpers.FindTimeZone("America/New_York");

    /// <summary>
    /// Needs days sorted ascending. FindIndex finds the first day not earlier than date; an exact
    /// match is returned as is, ignoring carry and leaving FirstUpdate alone. Otherwise the new day
    /// goes in before that entry, or at the end when idx is -1. With days on the 3rd and 5th and
    /// date the 4th, idx is 1 and the list becomes 3rd, 4th, 5th.
    /// </summary>
    public static AccountDaySnapshotEntity GetOrAddDay(
        List<AccountDaySnapshotEntity> days,
        DateOnly date,
        DateTimeOffset now,
        AccountSummaryDto? carry
    )
    {
        var idx = days.FindIndex(x => x.Date >= date);

        if (idx >= 0 && days[idx].Date == date)
        {
            return days[idx];
        }

        var day = new AccountDaySnapshotEntity { Date = date, FirstUpdate = now, LastUpdate = now };

        // carry seeds NAV and currency only on a newly created day.
        if (carry != null)
        {
            ApplySummary(day, carry);
        }

        days.Insert(idx < 0 ? days.Count : idx, day);

        return day;
    }

    /// <summary>
    /// Returns the number of distinct dates whose NAV, currency, cash flow or source changed, plus
    /// those whose recomputed P&amp;L changed. NAV points dated today or later are ignored.
    /// </summary>
    public static int MergeFlexDays(
        List<AccountDaySnapshotEntity> days,
        IEnumerable<FlexNavDto> nav,
        IEnumerable<FlexCashFlowDto> cashFlows,
        IEnumerable<FlexCashFlowDto> transfers,
        DateOnly today,
        DateTimeOffset now,
        AccountDaySource source = AccountDaySource.Flex
    )
    {
        // The last NAV record per date before today is that day's end-of-day mark.
        var navByDate = nav
            .Where(x => x.Date < today)
            .GroupBy(x => x.Date)
            .ToDictionary(x => x.Key, x => x.Last());

        // Sorted so each flow can be placed by binary search.
        var sortedDates = navByDate.Keys.Order().ToList();

        // Materialized because it is scanned once per transfer in the duplicate check and again in
        // the concatenation.
        var cash = cashFlows.ToList();

        // Transfers only where the Cash Transactions section does not have them.
        var flows = cash.Concat(
            transfers.Where(
                t => !cash.Exists(x => x.Date == t.Date && SameAmount(x.Amount, t.Amount))
            )
        );

        // A corporate action (spin-off, symbol exchange, ADR fee) arrives as two records
        // that net to zero, sometimes dated on different days. Shifting both the same way
        // keeps them netting out.
        var flowByDay = new Dictionary<DateOnly, double>();

        foreach (var flow in flows)
        {
            // No Flex day on that date: the flow joins the next day that has one.
            var i = sortedDates.BinarySearch(flow.Date);

            // BinarySearch returns the complement of the next larger index when the date is
            // absent, and ~i recovers it: with NAV dates Monday and Wednesday, a Tuesday flow
            // gives -2, then 1, so it lands on Wednesday.
            if (i < 0)
            {
                i = ~i;
            }

            // A flow after the last NAV date has no day to join and is dropped.
            if (i >= sortedDates.Count)
            {
                continue;
            }

            var date = sortedDates[i];
            // Several flows shifted onto the same day add up.
            flowByDay[date] = flowByDay.GetValueOrDefault(date) + flow.Amount;
        }

        var touched = new HashSet<DateOnly>();

        foreach (var date in sortedDates)
        {
            var point = navByDate[date];
            // Must be read before GetOrAddDay, which creates the day; a newly created day
            // therefore always counts as touched.
            var exists = days.Exists(x => x.Date == date);
            var day = GetOrAddDay(days, date, now, null);

            var flowAmount = flowByDay.GetValueOrDefault(date);
            // An empty NAV currency keeps whatever currency the day already has.
            var currency = point.Currency.Length > 0 ? point.Currency : day.Currency;

            // An existing day that already holds these values stays untouched.
            if (
                exists
                && day.NetLiquidation == point.Total
                && day.Currency == currency
                && day.CashFlow == flowAmount
                && day.Source == source
            )
            {
                continue;
            }

            // Overwrites the day whatever its previous source, and stamps it with the source
            // parameter.
            day.NetLiquidation = point.Total;
            day.Currency = currency;
            day.CashFlow = flowAmount;
            day.Source = source;
            day.LastUpdate = now;

            touched.Add(date);
        }

        // P&L is rebuilt over the whole list because one changed NAV alters its own day and the
        // next; the set union counts a date touched both ways only once.
        touched.UnionWith(UpdateFlexDailyPnl(days, now));

        return touched.Count;
    }

    /// <summary>
    /// Returns midnight, in the zone, of the latest Broker-sourced day, but never earlier than now
    /// minus lookback. With a 30-day lookback and the latest broker day three days ago, the start
    /// is that day's midnight; if it was 60 days ago, the start is now minus 30 days.
    /// </summary>
    public static DateTimeOffset GetBrokerHistoryStart(
        IEnumerable<AccountDaySnapshotEntity> days,
        DateTimeOffset now,
        TimeZoneInfo zone,
        TimeSpan lookback
    )
    {
        var minimum = now - lookback;

        var dates = days
            .Where(x => x.Source == AccountDaySource.Broker)
            .Select(x => x.Date)
            .ToList();

        if (dates.Count == 0)
        {
            return minimum;
        }

        var date = dates.Max();
        var midnight = date.ToDateTime(TimeOnly.MinValue);
        // ToDateTime yields an unspecified-kind value, which GetUtcOffset reads as local time in
        // the zone, so the offset matches daylight saving at that midnight.
        var incremental = new DateTimeOffset(midnight, zone.GetUtcOffset(midnight));

        return incremental > minimum ? incremental : minimum;
    }

    /// <summary>
    /// Reshapes broker history into the DTOs MergeFlexDays takes. Balances are grouped by trading
    /// date and the latest-timed balance becomes the day's NAV. Each movement's decimal amount is
    /// cast to double and used for both Amount and AmountInCurrency, with the history's single
    /// currency.
    /// </summary>
    public static (List<FlexNavDto> Nav, List<FlexCashFlowDto> CashFlows) ToBrokerDays(
        AccountHistoryDto history,
        TimeZoneInfo zone
    )
    {
        // One point = one trading day. The last balance of the day is the day NAV.
        var nav = history
            .Balances.GroupBy(x => GetTradingDate(x.Time, zone))
            .OrderBy(x => x.Key)
            .Select(x => new FlexNavDto
            {
                Account = history.Account,
                Date = x.Key,
                Total = x.OrderBy(y => y.Time).Last().Balance,
                Currency = history.Currency
            })
            .ToList();

        var cashFlows = history
            .CashMovements.Select(x => new FlexCashFlowDto
            {
                Account = history.Account,
                Date = GetTradingDate(x.Time, zone),
                Amount = (double)x.Amount,
                AmountInCurrency = (double)x.Amount,
                Currency = history.Currency,
                Description = x.Description,
                Kind = x.Kind,
                TransactionId = x.Id
            })
            .ToList();

        return (nav, cashFlows);
    }

    /// <summary>
    /// Walks days in list order, so the list must be ascending. P&amp;L is NAV minus the last known
    /// NAV minus the day's cash flow: previous 10,000, NAV 10,300 and a 200 deposit give 100. Only
    /// Flex and Broker days are rewritten, but any day with a NAV feeds previous. The first such
    /// day, or one without NAV, gets null. Returns the dates whose P&amp;L changed.
    /// </summary>
    public static IReadOnlyCollection<DateOnly> UpdateFlexDailyPnl(
        List<AccountDaySnapshotEntity> days,
        DateTimeOffset now
    )
    {
        var updated = new List<DateOnly>();
        decimal? previous = null;

        foreach (var day in days)
        {
            if (day.Source is AccountDaySource.Flex or AccountDaySource.Broker)
            {
                // The NAV difference is taken in decimal before the cast; a missing cash flow
                // counts as zero.
                var pnl = previous == null || day.NetLiquidation == null
                    ? null
                    : (double?)(day.NetLiquidation.Value - previous.Value) - day.CashFlow.GetValueOrDefault();

                if (day.DailyPnl != pnl)
                {
                    day.DailyPnl = pnl;
                    day.LastUpdate = now;
                    updated.Add(day.Date);
                }
            }

            // previous moves on only after this day's P&L is computed, and skips days without a
            // NAV.
            if (day.NetLiquidation != null)
            {
                previous = day.NetLiquidation;
            }
        }

        return updated;
    }

    /// <summary>
    /// Only weekends are excluded; exchange holidays still count as trading days.
    /// </summary>
    public static bool IsTradingDay(DateOnly date)
    {
        var day = date.DayOfWeek;

        return day is not (DayOfWeek.Saturday or DayOfWeek.Sunday);
    }

    public static int RemoveNonTradingDays(List<AccountDaySnapshotEntity> days, DateTimeOffset now)
    {
        // Only days whose Source is the enum default are removed, so Flex or Broker days on
        // weekends stay. P&L is recomputed because removing a day with a NAV changes the previous
        // value seen by the next day.
        var removed = days.RemoveAll(x => x.Source == default && !IsTradingDay(x.Date));

        if (removed > 0)
        {
            UpdateFlexDailyPnl(days, now);
        }

        return removed;
    }

    /// <summary>
    /// The prefix keeps a cash row and a transfer row with the same transaction id apart. Without
    /// an id, the key joins date, kind, round-trip amount and description under the invariant
    /// culture, so it does not change with the current culture.
    /// </summary>
    public static string GetCashMovementKey(FlexCashFlowDto flow, bool isTransfer)
    {
        var prefix = isTransfer ? "transfer:" : "cash:";

        return flow.TransactionId.Length > 0
            ? prefix + flow.TransactionId
            : string.Create(
                CultureInfo.InvariantCulture,
                $"{prefix}{flow.Date:yyyyMMdd}:{flow.Kind}:{flow.Amount:R}:{flow.Description}"
            );
    }

    /// <summary>
    /// Upserts rows by key and returns how many were added or changed. A transfer is skipped when a
    /// cash flow in this batch, or a stored cash: row, has the same date and an amount within half
    /// a cent, so a counterpart merged earlier still suppresses it.
    /// </summary>
    public static int MergeCashMovements(
        List<CashMovementEntity> movements,
        IEnumerable<FlexCashFlowDto> cashFlows,
        IEnumerable<FlexCashFlowDto> transfers
    )
    {
        // Materialized because it is scanned once per transfer.
        var cash = cashFlows.ToList();
        var changed = 0;

        foreach (var flow in cash)
        {
            changed += Upsert(movements, flow, GetCashMovementKey(flow, false));
        }

        foreach (var flow in transfers)
        {
            // Transfers count only where Cash Transactions lacks them.
            if (
                cash.Exists(x => x.Date == flow.Date && SameAmount(x.Amount, flow.Amount))
                || movements.Exists(
                    x =>
                        x.Id.StartsWith("cash:", StringComparison.Ordinal)
                        && x.Date == flow.Date
                        && SameAmount(x.Amount, flow.Amount)
                )
            )
            {
                continue;
            }

            changed += Upsert(movements, flow, GetCashMovementKey(flow, true));
        }

        if (changed > 0)
        {
            // List.Sort is not stable, so rows sharing a date may change relative order.
            movements.Sort((a, b) => a.Date.CompareTo(b.Date));
        }

        return changed;

        // Returns 0 when the row exists with every field equal (amounts compared exactly), and 1
        // when it is created or overwritten.
        int Upsert(List<CashMovementEntity> target, FlexCashFlowDto p, string key)
        {
            var row = target.Find(x => x.Id == key);

            if (
                row != null
                && row.Date == p.Date
                && row.Kind == p.Kind
                && row.Amount == p.Amount
                && row.Currency == p.Currency
                && row.AmountInCurrency == p.AmountInCurrency
                && row.Description == p.Description
            )
            {
                return 0;
            }

            if (row == null)
            {
                row = new CashMovementEntity { Id = key };
                target.Add(row);
            }

            row.Date = p.Date;
            row.Kind = p.Kind;
            row.Amount = p.Amount;
            row.Currency = p.Currency;
            row.AmountInCurrency = p.AmountInCurrency;
            row.Description = p.Description;

            return 1;
        }
    }

    /// <summary>
    /// A null from keeps every movement.
    /// </summary>
    public static IReadOnlyList<CashMovementDto> FilterCashMovements(
        IEnumerable<CashMovementDto> movements,
        DateOnly? from
    ) => movements.Where(x => !from.HasValue || x.Date >= from.Value).OrderBy(x => x.Date).ToList();

    /// <summary>
    /// Maps each movement to the index of the first point on or after its date, so pointDates must
    /// be ascending. With points Monday, Wednesday, Wednesday, Friday, a Tuesday movement goes to
    /// index 1. A Wednesday movement may be found at 1 or 2, and the loop below moves it to 1.
    /// Movements after the last point are dropped, and each bucket keeps date order.
    /// </summary>
    public static IReadOnlyDictionary<int, IReadOnlyList<CashMovementDto>> AssignCashMovements(
        IReadOnlyList<DateOnly> pointDates,
        IEnumerable<CashMovementDto> movements
    )
    {
        var buckets = new Dictionary<int, List<CashMovementDto>>();
        var dates = pointDates.ToList();

        foreach (var movement in movements.OrderBy(x => x.Date))
        {
            var index = dates.BinarySearch(movement.Date);

            if (index < 0)
            {
                index = ~index;
            }

            // There is no point on or after this movement.
            if (index >= dates.Count)
            {
                continue;
            }

            // Points with equal dates share one bucket, at the first of them.
            while (index > 0 && dates[index - 1] == dates[index])
            {
                index--;
            }

            if (!buckets.TryGetValue(index, out var bucket))
            {
                buckets[index] = bucket = [];
            }

            bucket.Add(movement);
        }

        return buckets.ToDictionary(x => x.Key, x => (IReadOnlyList<CashMovementDto>)x.Value);
    }

    /// <summary>
    /// A null NAV or empty currency leaves the day's existing value, so a partial summary never
    /// clears data.
    /// </summary>
    public static void ApplySummary(AccountDaySnapshotEntity day, AccountSummaryDto summary)
    {
        if (summary.NetLiquidation is { } nav)
        {
            day.NetLiquidation = nav;
        }

        if (summary.Currency.Length > 0)
        {
            day.Currency = summary.Currency;
        }
    }

    /// <summary>
    /// Each null field leaves the stored value untouched.
    /// </summary>
    public static void ApplyPnl(AccountDaySnapshotEntity day, AccountPnlDto pnl)
    {
        if (pnl.DailyPnl is { } daily)
        {
            day.DailyPnl = daily;
        }

        if (pnl.RealizedPnl is { } realized)
        {
            day.RealizedPnl = realized;
        }

        if (pnl.UnrealizedPnl is { } unrealized)
        {
            day.UnrealizedPnl = unrealized;
        }
    }

    /// <summary>
    /// NAV 10,300 with P&amp;L 300 gives 300 / 10,000, a 3% return. A starting value of zero or
    /// less yields null instead of dividing by zero or flipping the sign.
    /// </summary>
    public static double? GetDailyReturn(AccountDaySnapshotDto day)
    {
        // Return on the day's starting value: NAV minus the day's P&L.
        if (
            day.DailyPnl is not { } pnl
            || day.NetLiquidation is not { } nav
            || (double)nav - pnl <= 0
        )
        {
            return null;
        }

        return pnl / ((double)nav - pnl);
    }

    /// <summary>
    /// Sums P&amp;L and chains daily returns geometrically over the inclusive range: +10% then -10%
    /// gives 1.1 × 0.9 = 0.99, a -1% period. Either result stays null when no day supplies a value.
    /// </summary>
    public static PeriodReturnDto GetPeriodReturn(
        IEnumerable<AccountDaySnapshotDto> days,
        DateOnly from,
        DateOnly to
    )
    {
        double? pnl = null;
        double? factor = null;

        foreach (var day in days.Where(x => x.Date >= from && x.Date <= to))
        {
            if (day.DailyPnl is { } dailyPnl)
            {
                pnl = (pnl ?? 0) + dailyPnl;
            }

            if (GetDailyReturn(day) is { } dailyReturn)
            {
                factor = (factor ?? 1) * (1 + dailyReturn);
            }
        }

        // A null factor lifts to a null Percent.
        return new PeriodReturnDto { Pnl = pnl, Percent = (factor - 1) * 100 };
    }

    /// <summary>
    /// Steps back to Monday: Sunday (0) goes back (0 + 6) % 7 = 6 days, Monday (1) goes back 0.
    /// </summary>
    public static DateOnly GetWeekStart(DateOnly date) => date.AddDays(-(((int)date.DayOfWeek + 6) % 7));

    public static DateOnly GetMonthStart(DateOnly date) => new(date.Year, date.Month, 1);

    public static DateOnly GetYearStart(DateOnly date) => new(date.Year, 1, 1);

    /// <summary>
    /// Week spans seven days including today. Month starts the day after the same date a month ago,
    /// and AddMonths clamps short months. Other ranges return null, which FilterRange treats as no
    /// lower bound.
    /// </summary>
    public static DateOnly? GetRangeStart(PerformanceRange range, DateOnly today)
        => range switch
        {
            PerformanceRange.Week => today.AddDays(-6),
            PerformanceRange.Month => today.AddMonths(-1).AddDays(1),
            PerformanceRange.YearToDate => GetYearStart(today),
            _ => null
        };

    public static IReadOnlyList<AccountDaySnapshotDto> FilterRange(
        IEnumerable<AccountDaySnapshotDto> days,
        DateOnly? from
    ) => days.Where(x => !from.HasValue || x.Date >= from.Value).OrderBy(x => x.Date).ToList();

    /// <summary>
    /// Peaks start at zero P&amp;L and a factor of 1, so a fall from the start counts as drawdown.
    /// Daily P&amp;L of +100, -300, +50 gives cumulative 100, -200, -150 against a peak of 100, so
    /// Money is -300. Both results are zero or negative, and null when no day supplies a value.
    /// </summary>
    public static DrawdownDto GetMaxDrawdown(IEnumerable<AccountDaySnapshotDto> days)
    {
        double? maxMoney = null;
        double? maxPercent = null;

        double cumulative = 0, peak = 0;
        double compound = 1, peakCompound = 1;

        foreach (var day in days.OrderBy(x => x.Date))
        {
            if (day.DailyPnl is { } pnl)
            {
                cumulative += pnl;
                peak = Math.Max(peak, cumulative);

                maxMoney = Math.Min(maxMoney ?? 0, cumulative - peak);
            }

            if (GetDailyReturn(day) is { } dailyReturn)
            {
                compound *= 1 + dailyReturn;
                peakCompound = Math.Max(peakCompound, compound);

                maxPercent = Math.Min(maxPercent ?? 0, (compound / peakCompound - 1) * 100);
            }
        }

        return new DrawdownDto { Money = maxMoney, Percent = maxPercent };
    }

    /// <summary>
    /// Builds 42 cells, six Monday-start weeks from the week holding the 1st, which covers any
    /// month since at most six leading days plus 31 days fit. Cells outside the month still carry
    /// P&amp;L and movements, and for a repeated date the last P&amp;L wins.
    /// </summary>
    public static IReadOnlyList<CalendarDayDto> BuildCalendarMonth(
        DateOnly month,
        IEnumerable<AccountDaySnapshotDto> days,
        DateOnly today,
        IEnumerable<CashMovementDto>? cashMovements = null
    )
    {
        var first = GetMonthStart(month);
        var start = GetWeekStart(first);

        var pnlByDate = days.Where(x => x.DailyPnl != null)
            .GroupBy(x => x.Date)
            .ToDictionary(x => x.Key, x => x.Last().DailyPnl);

        var movementsByDate = (cashMovements ?? [])
            .GroupBy(x => x.Date)
            .ToDictionary(x => x.Key, x => (IReadOnlyList<CashMovementDto>)x.ToList());

        return Enumerable.Range(0, 42)
            .Select(i =>
            {
                var date = start.AddDays(i);

                return new CalendarDayDto
                {
                    Date = date,
                    IsInMonth = date.Month == first.Month && date.Year == first.Year,
                    IsToday = date == today,
                    Pnl = pnlByDate.GetValueOrDefault(date),
                    CashMovements = movementsByDate.GetValueOrDefault(date) ?? []
                };
            })
            .ToList();
    }

    /// <summary>
    /// Treats double amounts within half a cent as equal: 100.004 matches 100.00, but 100.01 does
    /// not.
    /// </summary>
    private static bool SameAmount(double a, double b) => Math.Abs(a - b) < 0.005;
}
