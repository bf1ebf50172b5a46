/*
 * Judges a pending order against the account's rule set and returns a verdict made of blocking
 * reasons and warnings. CheckOpening covers equity freshness, the request budget, open and daily
 * position counts, an opposite exposure on another account, news windows, trading breaks,
 * aggregate capital, and projected equity against the floor plus a safety margin. CheckReducing
 * only warns. CheckProtection sends tightening to CheckReducing and widening to CheckOpening with
 * a fresh budget, then adds the real budget back as a warning. The private Add helpers append to
 * lists the caller owns, so call order sets message order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;

namespace CYRINO.Contracts.Helpers;

public static class PropGuardHelpers
{
    /// <summary>
    /// Would opening the position waiting to be sent break the rules? Every breach and every probable breach is
    /// returned.
    /// </summary>
    public static PropGuardVerdictDto CheckOpening(PropOrderCheckDto check)
    {
        var reasons = new List<string>();
        var warnings = new List<string>();

        var rules = check.Rules;
        var budget = check.Budget;

        // Staleness is checked only when equity, a live feed and floors are all present; otherwise
        // the missing-data reason replaces it.
        if (check.Equity is null || !check.IsLive || check.Floors is null)
            reasons.Add(PropRuleValidationCodes.PRVC_020.GetValidationMessage());
        else if (IsStale(check))
            reasons.Add(PropRuleValidationCodes.PRVC_021.GetValidationMessage(GetAgeSeconds(check).ToString(CultureInfo.InvariantCulture)));

        // Passing true lets the request budget block an opening.
        AddBudget(check, reasons, warnings, true);

        if (check.IsNewPosition)
        {
            // Reaching MaxOpen blocks, while reaching only OpenWarnAt warns with the same message.
            // The daily count below is checked independently.
            if (budget.OpenCount >= rules.MaxOpen)
                reasons.Add(PropRuleValidationCodes.PRVC_026.GetValidationMessage(Count(budget.OpenCount), Count(rules.MaxOpen)));
            else if (budget.OpenCount >= rules.OpenWarnAt)
                warnings.Add(PropRuleValidationCodes.PRVC_026.GetValidationMessage(Count(budget.OpenCount), Count(rules.MaxOpen)));

            if (budget.Opened >= rules.MaxPositionsPerDay)
                reasons.Add(PropRuleValidationCodes.PRVC_027.GetValidationMessage(Count(budget.Opened), Count(rules.MaxPositionsPerDay)));

            // Looks for another account holding the same normalised symbol in the opposite
            // direction.
            var opposite = FindOpposite(check);
            if (opposite is not null)
                reasons.Add(PropRuleValidationCodes.PRVC_028.GetValidationMessage(opposite.Account, opposite.Symbol + (opposite.IsBuy ? " long" : " short")));
        }

        AddNews(check, reasons, warnings);
        AddBreaks(check, warnings);

        // The aggregate-capital cap applies only when it is positive, and it only warns.
        if (rules.MaxAggregateCapital > 0 && check.AggregateCapital > rules.MaxAggregateCapital)
            warnings.Add(PropRuleValidationCodes.PRVC_044.GetValidationMessage(
                PropRuleHelpers.FormatMoney(check.AggregateCapital, ""), PropRuleHelpers.FormatMoney(rules.MaxAggregateCapital, "USD")));
        
        decimal? projected = null;

        if (check.NewLeg is { } leg)
        {
            // The leg's own stop is used first, then the configured assumed loss. With neither,
            // the order is blocked and no projection is made.
            var stop = leg.StopLoss ?? check.Config.AssumedLossWithoutStop;

            if (stop is null)
                reasons.Add(PropRuleValidationCodes.PRVC_022.GetValidationMessage());
            else if (check.Equity is { } equity && check.Floors is { } floors)
            {
                // Projects equity over every existing leg plus the new one; a problem leg is
                // reported instead of a projection.
                var (projectedEquity, problemLeg, problemKind) = PropRiskHelpers.GetProjectedEquity(equity, [.. check.Legs, leg], check.Config.SlippageFraction, check.Config.AssumedLossWithoutStop);

                if (problemLeg is not null)
                {
                    reasons.Add(GetProblemMessage(problemLeg, problemKind, check.Currency));
                }
                else
                {
                    projected = projectedEquity;

                    // The margin is a fraction of initial capital. For example, 0.01 × 100,000 is
                    // 1,000, so with a floor of 95,000 the boundary is 96,000, and a projected
                    // 95,800 blocks. Landing exactly on the boundary also blocks.
                    var margin = check.Config.SafetyMarginFraction * check.Config.InitialCapital;
                    var boundary = floors.Floor + margin;

                    if (projected is not null && projected <= boundary)
                        reasons.Add(PropRuleValidationCodes.PRVC_024.GetValidationMessage(
                            PropRuleHelpers.FormatMoney(projected.Value, check.Currency),
                            PropRuleHelpers.GetFloorName(floors.Binding),
                            PropRuleHelpers.FormatMoney(floors.Floor, check.Currency),
                            PropRuleHelpers.FormatMoney(margin, check.Currency)));
                }
            }
        }

        // IsGuarded is set even when there are no reasons. ProjectedEquity stays null unless a
        // projection succeeded.
        return new PropGuardVerdictDto
        {
            IsGuarded = true,
            Reasons = reasons,
            Warnings = warnings,
            ProjectedEquity = projected,
            Floor = check.Floors?.Floor
        };
    }

    /// <summary>
    /// Cutting or closing risk may not be blocked — it is only warned about.
    /// </summary>
    public static PropGuardVerdictDto CheckReducing(PropOrderCheckDto check)
    {
        var warnings = new List<string>();

        // With blocks false, the budget can only warn, so a throwaway list is passed for reasons.
        AddBudget(check, [], warnings, false);

        // News near a market order only warns here, where an opening would be blocked.
        if (check.Rules.IsNewsRestricted && check.IsMarket && PropWindowHelpers.FindEventNear(check.Events, check.Currencies, check.Now, PropRuleConstants.RestrictedEventWindow) is { } news)
            warnings.Add(PropRuleValidationCodes.PRVC_045.GetValidationMessage(news.Name, FormatTime(news.Time, check.Zone)));

        // An existing floor breach is flagged but does not stop the reduction.
        if (check.Floors is { IsBreach: true })
            warnings.Add(PropRuleValidationCodes.PRVC_056.GetValidationMessage());

        return new PropGuardVerdictDto
        {
            IsGuarded = true,
            Warnings = warnings,
            Floor = check.Floors?.Floor
        };
    }

    /// <summary>
    /// Tightening protection reduces risk and is only warned about; widening is checked like an opening, with the
    /// request budget then only warned about.
    /// </summary>
    public static PropGuardVerdictDto CheckProtection(PropOrderCheckDto check, bool isWidening)
    {
        if (!isWidening)
            return CheckReducing(check);

        // A fresh PropBudgetDto replaces the caller's budget, so the caller's position and request
        // counts are not judged as an opening would judge them. IsNewPosition and OtherExposure
        // are not copied, and IsScheduleKnown is forced true, so no unknown-schedule warning
        // appears.
        var opening = CheckOpening(new PropOrderCheckDto
        {
            Config = check.Config,
            Rules = check.Rules,
            Zone = check.Zone,
            Now = check.Now,
            Currency = check.Currency,
            Equity = check.Equity,
            EquityAt = check.EquityAt,
            IsLive = check.IsLive,
            HasOpenPositions = check.HasOpenPositions,
            Floors = check.Floors,
            Budget = new PropBudgetDto(),
            Legs = check.Legs,
            NewLeg = check.NewLeg,
            Symbol = check.Symbol,
            Currencies = check.Currencies,
            Events = check.Events,
            NextBreak = check.NextBreak,
            IsMarket = check.IsMarket,
            HasProtection = check.HasProtection,
            IsScheduleKnown = true
        });

        // The caller's real request budget is then added back, as a warning only.
        var warnings = opening.Warnings.ToList();
        AddBudget(check, [], warnings, false);

        return new PropGuardVerdictDto
        {
            IsGuarded = true,
            Reasons = opening.Reasons,
            Warnings = warnings,
            ProjectedEquity = opening.ProjectedEquity,
            Floor = opening.Floor
        };
    }

    /// <summary>
    /// Doubles the slippage allowance while a restricted event or a break is near.
    /// </summary>
    public static decimal GetSlippageMultiplier(this IEnumerable<PropRestrictedEventDto> events, IReadOnlySet<string> currencies, PropBreakDto? nextBreak, DateTimeOffset now)
    {
        // Uses a fixed 30-minute event window here, not RestrictedEventWindow; an event or a near
        // break makes the result 2, otherwise 1.
        var stressed = PropWindowHelpers.FindEventNear(events, currencies, now, TimeSpan.FromMinutes(30)) is not null
            || (nextBreak is not null && PropWindowHelpers.IsBreakNear(nextBreak, now, PropRuleConstants.BreakWarnBefore));

        return stressed ? 2 : 1;
    }

    public static bool IsStale(PropOrderCheckDto check)
    {
        // Equity counts as stale only while positions are open and its time is known. With
        // StaleSeconds 10, equity 15 seconds old is stale.
        if (check.HasOpenPositions && check.EquityAt is { } at)
            return check.Now - at > TimeSpan.FromSeconds(check.Config.StaleSeconds);

        return false;
    }

    public static PropExposureDto? FindOpposite(PropOrderCheckDto check)
    {
        var symbol = PropRiskHelpers.NormalizeSymbol(check.Symbol);

        // Returns only the first match, and skips the order's own account.
        return check.OtherExposure.FirstOrDefault(x => x.Account != check.Config.Account && x.Symbol == symbol && x.IsBuy != check.IsBuy);
    }

    public static string FormatTime(DateTimeOffset time, TimeZoneInfo zone)
    {
        return TimeZoneInfo.ConvertTime(time, zone).ToString("HH:mm", CultureInfo.InvariantCulture) + " " + GetZoneName(zone);
    }

    private static string GetZoneName(TimeZoneInfo zone)
    {
        // A zone id containing a slash is cut to its last segment with underscores as spaces, so
        // "America/New_York" becomes "New York". Otherwise the result is "UTC" for the UTC zone or
        // the raw id.
        if (zone.Id.Contains('/'))
            return zone.Id[(zone.Id.LastIndexOf('/') + 1)..].Replace('_', ' ');

        return zone == TimeZoneInfo.Utc ? "UTC" : zone.Id;
    }

    private static void AddBudget(PropOrderCheckDto check, List<string> reasons, List<string> warnings, bool blocks)
    {
        var used = check.Budget.Requests;

        var rules = check.Rules;

        // Blocking starts at RequestBlockAt, but the message reports RequestLimit. When a block is
        // added, no warning is added as well.
        if (blocks && used >= rules.RequestBlockAt)
            reasons.Add(PropRuleValidationCodes.PRVC_025.GetValidationMessage(Count(used), Count(rules.RequestLimit)));
        else if (used >= rules.RequestWarnAt)
            warnings.Add(PropRuleValidationCodes.PRVC_040.GetValidationMessage(Count(used), Count(rules.RequestLimit)));
    }

    private static void AddNews(PropOrderCheckDto check, List<string> reasons, List<string> warnings)
    {
        if (!check.Rules.IsNewsRestricted)
            return;

        var window = PropRuleConstants.RestrictedEventWindow;

        // A market order inside the window around an event is blocked; the message shows the
        // window's start and end in the account's zone.
        if (check.IsMarket && PropWindowHelpers.FindEventNear(check.Events, check.Currencies, check.Now, window) is { } hit)
            reasons.Add(PropRuleValidationCodes.PRVC_029.GetValidationMessage(check.Symbol, FormatTime(hit.Time - window, check.Zone), FormatTime(hit.Time + window, check.Zone), hit.Name));

        // Non-market or protected orders are warned about events within the lookahead; only the
        // first upcoming event is named.
        if ((!check.IsMarket || check.HasProtection) && PropWindowHelpers.GetUpcoming(check.Events, check.Currencies, check.Now, PropRuleConstants.EventLookahead) is { Count: > 0 } ahead)
            warnings.Add(PropRuleValidationCodes.PRVC_043.GetValidationMessage(check.Symbol, ahead[0].Name, FormatTime(ahead[0].Time, check.Zone)));
    }

    private static void AddBreaks(PropOrderCheckDto check, List<string> warnings)
    {
        // An unknown schedule produces a warning and skips the break check entirely.
        if (!check.IsScheduleKnown)
        {
            warnings.Add(PropRuleValidationCodes.PRVC_051.GetValidationMessage(check.Symbol));

            return;
        }

        if (check.NextBreak is not { } next || !PropWindowHelpers.IsBreakNear(next, check.Now, PropRuleConstants.BreakWarnBefore))
            return;

        var time = FormatTime(next.Start, check.Zone);
        var length = FormatLength(next.Length);

        // A near break always warns; a break-restricted rule set adds a second warning, not a
        // block.
        warnings.Add(PropRuleValidationCodes.PRVC_041.GetValidationMessage(check.Symbol, time, length));

        if (check.Rules.IsBreakRestricted)
            warnings.Add(PropRuleValidationCodes.PRVC_042.GetValidationMessage(check.Symbol, time, length));
    }

    public static string FormatLength(TimeSpan length)
    {
        // Spans of one day or more show days and hours and drop minutes, so 1 d 2 h 30 min becomes
        // "1 d 2 h". Shorter spans give "1 h 30 min" or just "2 h".
        if (length.TotalDays >= 1)
            return $"{(int)length.TotalDays} d {length.Hours} h";

        return length.Minutes == 0
            ? $"{(int)length.TotalHours} h"
            : $"{(int)length.TotalHours} h {length.Minutes} min";
    }

    private static string GetProblemMessage(PropRiskLegDto leg, PropLegProblem problem, string currency)
    {
        // Any problem kind other than the three named falls to the currency-mismatch message,
        // which cites the leg's P&L currency and the account currency.
        return problem switch
        {
            PropLegProblem.NoStopLoss => PropRuleValidationCodes.PRVC_023.GetValidationMessage(leg.Label),
            PropLegProblem.NoPrice => PropRuleValidationCodes.PRVC_030.GetValidationMessage(leg.Label),
            PropLegProblem.NoMultiplier => PropRuleValidationCodes.PRVC_057.GetValidationMessage(leg.Label),
            _ => PropRuleValidationCodes.PRVC_031.GetValidationMessage(leg.PnlCurrency, currency)
        };
    }

    private static int GetAgeSeconds(PropOrderCheckDto check)
    {
        // The age is truncated to whole seconds, and is 0 when no equity time is known.
        return check.EquityAt is { } at ? (int)(check.Now - at).TotalSeconds : 0;
    }

    private static string Count(int value)
    {
        return value.ToString("#,0", CultureInfo.InvariantCulture);
    }
}
