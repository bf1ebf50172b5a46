using System.Globalization;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// Pure prop-firm rule formulas: floors, trailing maximum, best-day and progress.
public static class PropRuleHelpers
{
    /// Daily floor: the balance at the day start minus the allowed daily loss.
    public static decimal GetDailyFloor(decimal dayStartBalance, decimal capital, PropRulesDto rules)
    {
        // With a 5% fraction on 100,000 capital and a day start of 102,000, the floor is 97,000;
        // the allowance scales with the capital, not with the day start balance.
        return dayStartBalance - (rules.DailyLossFraction * capital);
    }

    /// <summary>
    /// The base of the maximum loss floor: the capital, raised by the trailing high of the mode and,
    /// for trailing modes, by the highest known equity.
    /// </summary>
    public static decimal GetMaxLossBase(decimal capital, PropRulesDto rules, decimal? highestDayStart,
        decimal? highestBalance, decimal? highestKnown)
    {
        var result = capital;
        // Only the high matching the mode counts; a static mode keeps the capital as the base.
        decimal? value = rules.MaxLossMode switch
        {
            PropMaxLossMode.EndOfDayTrailing => highestDayStart,
            PropMaxLossMode.IntradayTrailing => highestBalance,
            _ => null,
        };
        // A null high compares false, so a missing value leaves the capital in place.
        if (value > result)
        {
            result = value.Value;
        }

        // For either trailing mode the highest known equity can raise the base further, but it is
        // ignored under the static mode.
        if (rules.MaxLossMode != PropMaxLossMode.Static && highestKnown > result)
        {
            result = highestKnown.Value;
        }

        return result;
    }

    /// The maximum floor: the trailing maximum base minus the allowed maximum loss.
    public static decimal GetMaxFloor(decimal maxLossBase, decimal capital, PropRulesDto rules)
    {
        // With a base of 105,000 and 10% of 100,000, the floor is 95,000, so the floor trails
        // upward with the base.
        return maxLossBase - (rules.MaxLossFraction * capital);
    }

    /// <summary>
    /// The highest day start balance recorded up to and including today.
    /// </summary>
    public static decimal? GetHighestDayStart(IReadOnlyDictionary<DateOnly, decimal> dayStarts, DateOnly today)
    {
        decimal? result = null;
        foreach (var (day, value) in dayStarts)
        {
            // Future day starts are skipped so a later entry cannot raise today's trailing base.
            if (day > today)
            {
                continue;
            }

            if (result == null || value > result)
            {
                result = value;
            }
        }

        return result;
    }

    /// The floors for a known balance and optional equity.
    public static PropFloorsDto GetFloors(decimal capital, PropRulesDto rules, decimal dayStartBalance,
        decimal maxLossBase, decimal? equity, IReadOnlyList<int> warnLevels)
    {
        var daily = GetDailyFloor(dayStartBalance, capital, rules);
        var max = GetMaxFloor(maxLossBase, capital, rules);
        // On a tie the daily floor is reported as binding.
        var kind = daily >= max ? PropFloorKind.Day : PropFloorKind.Max;
        var result = new PropFloorsDto
        {
            DayStartBalance = dayStartBalance,
            DailyFloor = daily,
            MaxLossBase = maxLossBase,
            MaxFloor = max,
            Floor = Math.Max(daily, max),
            Binding = kind,
        };

        // Without equity only the floors are filled; headroom, breach and warn level keep their
        // defaults.
        if (equity is not { } actual)
        {
            return result;
        }

        result.Headroom = actual - result.Floor;
        // Equity exactly at the floor already counts as a breach.
        result.IsBreach = actual <= result.Floor;

        // Each allowance is used independently and the worse one wins; a gain yields zero, not a
        // negative fraction.
        var dailyUsed = GetUsed(dayStartBalance - actual, rules.DailyLossFraction * capital);
        var maxUsed = GetUsed(maxLossBase - actual, rules.MaxLossFraction * capital);
        result.UsedFraction = Math.Max(dailyUsed, maxUsed);
        result.WarnLevel = GetWarnLevel(result.UsedFraction, result.IsBreach, warnLevels);
        return result;
    }

    /// The most severe warn level for a used fraction.
    public static PropWarnLevel GetWarnLevel(decimal usedFraction, bool isBreach, IReadOnlyList<int> warnLevels)
    {
        if (isBreach)
        {
            return PropWarnLevel.Breach;
        }

        var result = PropWarnLevel.None;
        // At most three levels are read, mapped to warn levels 1 to 3; levels are expected in
        // ascending order, since the last one reached wins.
        for (var i = 0; i < warnLevels.Count && i < 3; i++)
        {
            // With 0.62 used and levels 50, 75, 90, the result is level 1.
            var percent = usedFraction * 100;
            if (percent >= warnLevels[i])
            {
                result = (PropWarnLevel)(i + 1);
            }
        }

        return result;
    }

    /// The day start balance derived from the current balance and deals since the day start.
    public static decimal GetDayStartFromCurrent(decimal balance, IEnumerable<PropDealDto> deals, DateTimeOffset dayStart)
    {
        // Deals at exactly the day start belong to the new day, so they are taken back out of the
        // current balance.
        return balance - deals.Where(x => x.Time >= dayStart).Sum(x => x.NetAmount);
    }

    /// The day start balance derived from the initial capital and earlier deals.
    public static decimal GetDayStartFromHistory(decimal capital, IEnumerable<PropDealDto> deals,
        DateTimeOffset dayStart, DateTimeOffset? phaseStart)
    {
        // Deals before the phase start are excluded, so the history restarts at the capital for
        // each phase.
        return capital + deals
            .Where(x => x.Time < dayStart && (phaseStart == null || x.Time >= phaseStart))
            .Sum(x => x.NetAmount);
    }

    /// The prop deal represented by a broker execution, or null when the execution is incomplete.
    public static PropDealDto? ToDeal(this ExecutionDto execution)
    {
        if (execution.Time is not { } time)
        {
            return null;
        }

        // An execution without a finite realized P/L is treated as an opening deal.
        var isOpening = execution.RealizedPnl is not { } pnl || !double.IsFinite(pnl);
        var result = new PropDealDto
        {
            Id = execution.ExecId,
            Time = time,
            Symbol = execution.Symbol,
            PositionId = execution.PositionId,
            IsOpening = isOpening,
        };

        // An opening deal only costs its commission, always charged as a negative amount whatever
        // its sign; a missing or non-finite commission counts as zero.
        result.NetAmount = isOpening
            ? -(decimal)Math.Abs(execution.Commission is { } fee && double.IsFinite(fee) ? fee : 0)
            : (decimal)execution.RealizedPnl!.Value;
        return result;
    }

    /// Daily prop P/L keyed by the day in the given zone.
    public static IReadOnlyDictionary<DateOnly, decimal> GetDailyPnl(this IEnumerable<PropDealDto> deals,
        TimeZoneInfo zone, DateOnly? from)
    {
        return deals
            .GroupBy(x => PropRuleTimeHelpers.GetDay(x.Time, zone))
            .Where(x => from == null || x.Key >= from)
            .ToDictionary(x => x.Key, x => x.Sum(y => y.NetAmount));
    }

    /// The best day state for a profit daily P/L map.
    /// <remarks>
    /// A ratio of zero means the rule is disabled. The required total is the best day divided by
    /// <c>ratio</c>.
    /// </remarks>
    public static (decimal? Best, decimal? Total, decimal? Share, decimal? Required, bool IsMet)
        GetBestDay(IReadOnlyDictionary<DateOnly, decimal> daily, PropBestDayMode mode, decimal ratio)
    {
        if (mode == PropBestDayMode.Off || ratio <= 0)
        {
            return (null, null, null, null, true);
        }

        // `PositiveDays` sums only the days with a positive result; `AllDays` uses the net P/L of all days.
        var values = daily.Values.Where(x => x > 0).ToList();
        if (values.Count == 0)
        {
            return (null, null, null, null, true);
        }

        var best = values.Max();
        // Under AllDays losing days shrink the denominator, so the share can exceed one or have no
        // positive denominator.
        var denominator = mode == PropBestDayMode.PositiveDays ? values.Sum() : daily.Values.Sum();
        // A non-positive total leaves the share null, and a null share makes the rule unmet.
        var share = denominator > 0 ? best / denominator : (decimal?)null;
        // With a best day of 600 and ratio 0.5 the required total is 1,200.
        return (best, denominator, share, best / ratio, share <= ratio);
    }

    /// <summary>
    /// Profit progress for one account. Trading days count only days inside the phase.
    /// </summary>
    public static PropProgressDto GetProgress(decimal capital, PropRulesDto rules, decimal? balance,
        bool hasOpenPositions, IEnumerable<DateOnly> tradingDays, IReadOnlyDictionary<DateOnly, decimal> dailyPnl,
        DateOnly? phaseStart)
    {
        var target = rules.ProfitTargetFraction is { } fraction ? fraction * capital : (decimal?)null;
        // A missing balance counts as zero profit, but the target is then never met.
        var profit = (balance ?? capital) - capital;
        var days = tradingDays
            .Where(x => phaseStart == null || x >= phaseStart)
            .ToList();
        var (best, total, share, required, bestMet) = GetBestDay(dailyPnl, rules.BestDayMode, rules.BestDayRatio);
        return new PropProgressDto
        {
            ProfitTarget = target,
            Profit = profit,
            IsTargetMet = target != null && balance != null && profit >= target && !hasOpenPositions,
            TradingDays = days.Distinct().Count(),
            MinTradingDays = rules.MinTradingDays,
            BestDay = best,
            BestDayTotal = total,
            BestDayShare = share,
            BestDayRatio = rules.BestDayRatio,
            BestDayRequiredTotal = required,
            IsBestDayMet = bestMet,
            LastTradeDay = days.Count == 0 ? null : days.Max(),
        };
    }

    /// The purchased capital across enabled accounts of a firm.
    public static decimal GetAggregateCapital(this IEnumerable<PropAccountConfigDto> configs, PropFirm firm)
    {
        return configs.Where(x => x.Enabled && x.Firm == firm).Sum(x => x.InitialCapital);
    }

    /// A money amount for a user-facing message.
    public static string FormatMoney(decimal amount, string currency = "")
    {
        return string.IsNullOrEmpty(currency)
            ? amount.ToString("#,0.00", CultureInfo.InvariantCulture)
            : amount.ToString("#,0.00", CultureInfo.InvariantCulture) + " " + currency;
    }

    /// A fraction as a whole percent.
    public static string FormatPercent(decimal fraction)
    {
        return (fraction * 100).ToString("0", CultureInfo.InvariantCulture);
    }

    /// The user-facing name of a floor.
    public static string GetFloorName(PropFloorKind kind) => kind == PropFloorKind.Day ? "daily" : "maximum";

    private static decimal GetUsed(decimal loss, decimal allowance)
    {
        // A zero or negative allowance reports no usage instead of dividing by zero.
        return allowance <= 0 ? 0 : Math.Max(0, loss / allowance);
    }
}
