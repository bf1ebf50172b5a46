/*
 * Turns one evaluator tick's account state into an ordered list of localized warning messages.
 * GetWarnings runs its checks in a fixed sequence, so the messages come out in that order. The
 * guard floors, the break list, the request budget and the day-start source are computed by the
 * caller. GetLowSince is meant to be fed back on each tick, and its result is passed here as
 * lowSince.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;

namespace CYRINO.Contracts.Helpers;

/// <summary>Prop risk warnings: guard proximity, data staleness, protection coverage, events, budget, rule transitions.</summary>
public static class PropStatusHelpers
{
    /// <summary>Warnings for the current evaluator tick: floor proximity, stale equity, unprotected positions, near breaks, end-of-day drawdown, request budget, day-start fallback, inactivity, low equity, capital cap and news restriction.</summary>
    public static IReadOnlyList<string> GetWarnings(PropAccountConfigDto config, PropRulesDto rules, PropFloorsDto floors, DateTimeOffset now, TimeZoneInfo zone,
        decimal? balance, decimal? equity, DateTimeOffset? equityAt, bool hasOpenPositions, PropDayStartSource? dayStartSource, PropBudgetDto budget,
        IEnumerable<string> unprotected, IEnumerable<(string Label, PropBreakDto Break)> breaks, DateOnly? lastTradeDay, DateTimeOffset? lowSince, decimal aggregateCapital)
    {
        // Each check only appends to this list, so the position of a check decides where its
        // message appears.
        List<string> warnings = [];
        // A breach and a warn level exclude each other: a breach reports the binding floor's name,
        // and a warn level reports the used fraction. When floors is null, neither message is
        // added.
        if (floors is { IsBreach: true })
            warnings.Add(PropRuleValidationCodes.PRVC_047.GetValidationMessage(PropRuleHelpers.GetFloorName(floors.Binding)));
        else if (floors is not null && floors.WarnLevel > PropWarnLevel.None)
            warnings.Add(PropRuleValidationCodes.PRVC_046.GetValidationMessage(PropRuleHelpers.FormatPercent(floors.UsedFraction)));

        // Staleness is judged only while positions are open and a timestamp exists. For example,
        // with StaleSeconds 30 and equity updated 45.7 s ago, the message shows "45" because the
        // int cast truncates.
        if (hasOpenPositions && equityAt is DateTimeOffset updatedAt && now - updatedAt > TimeSpan.FromSeconds(config.StaleSeconds))
            warnings.Add(PropRuleValidationCodes.PRVC_052.GetValidationMessage(((int)(now - updatedAt).TotalSeconds).ToString(CultureInfo.InvariantCulture)));

        foreach (string symbol in unprotected)
            warnings.Add(PropRuleValidationCodes.PRVC_054.GetValidationMessage(symbol));

        foreach ((string label, PropBreakDto longBreak) in breaks)
        {
            // A break qualifies if it starts within BreakWarnBefore or has already started but not
            // yet ended.
            if (!PropWindowHelpers.IsBreakNear(longBreak, now, PropRuleConstants.BreakWarnBefore))
                continue;
            string start = PropGuardHelpers.FormatTime(longBreak.Start, zone);
            string length = PropGuardHelpers.FormatLength(longBreak.Length);
            // The same data feeds one of two messages, depending on whether the rules forbid
            // holding across breaks.
            warnings.Add(rules.IsBreakRestricted
                    ? PropRuleValidationCodes.PRVC_042.GetValidationMessage(label, start, length)
                    : PropRuleValidationCodes.PRVC_041.GetValidationMessage(label, start, length));
        }

        DateTimeOffset dayEnd = PropRuleTimeHelpers.GetNextDayStart(now, zone);
        // The comparison of two nullable values is false when either is null, so a missing balance
        // or equity suppresses this warning.
        if (hasOpenPositions && equity < balance && dayEnd - now <= PropRuleConstants.MidnightWarnBefore)
            warnings.Add(PropRuleValidationCodes.PRVC_050.GetValidationMessage(PropGuardHelpers.FormatLength(dayEnd - now)));

        // Counts are shown with group separators, so 12345 becomes "12,345".
        if (budget.Requests >= rules.RequestWarnAt)
            warnings.Add(PropRuleValidationCodes.PRVC_040.GetValidationMessage(budget.Requests.ToString("#,0", CultureInfo.InvariantCulture), rules.RequestLimit.ToString("#,0", CultureInfo.InvariantCulture)));

        if (dayStartSource is PropDayStartSource.BalanceFallback or PropDayStartSource.DailyGain)
            warnings.Add(PropRuleValidationCodes.PRVC_053.GetValidationMessage());

        DateOnly day = PropRuleTimeHelpers.GetDay(now, zone);
        // InactivityDays only switches this check on and is quoted in the message. The trigger is
        // a fixed 25 calendar days in the zone: day number 100 against 75 gives 25, which fires.
        if (rules.InactivityDays > 0 && lastTradeDay is DateOnly lastTraded && day.DayNumber - lastTraded.DayNumber >= 25)
            warnings.Add(PropRuleValidationCodes.PRVC_048.GetValidationMessage((day.DayNumber - lastTraded.DayNumber).ToString(CultureInfo.InvariantCulture), rules.InactivityDays.ToString(CultureInfo.InvariantCulture)));

        // The date shown is the zone-local day of the stretch's start, formatted like "3 Mar".
        if (lowSince is DateTimeOffset since)
            warnings.Add(PropRuleValidationCodes.PRVC_049.GetValidationMessage(PropRuleTimeHelpers.GetDay(since, zone).ToString("d MMM", CultureInfo.InvariantCulture)));

        // A cap of 0 or less disables the check. Only the cap is labelled "USD".
        if (rules.MaxAggregateCapital > 0 && aggregateCapital > rules.MaxAggregateCapital)
            warnings.Add(PropRuleValidationCodes.PRVC_044.GetValidationMessage(PropRuleHelpers.FormatMoney(aggregateCapital, string.Empty), PropRuleHelpers.FormatMoney(rules.MaxAggregateCapital, "USD")));

        if (rules.IsNewsRestricted)
            warnings.Add(PropRuleValidationCodes.PRVC_055.GetValidationMessage());

        return warnings;
    }

    /// <summary>Start of the current low-equity stretch for the anti-bust rule: held while equity is at or below 92 % of the capital, cleared once it recovers.</summary>
    public static DateTimeOffset? GetLowSince(DateTimeOffset? lowSince, decimal capital, decimal equity, DateTimeOffset now)
        => equity <= capital * 0.92m ? lowSince ?? now : null;
}
