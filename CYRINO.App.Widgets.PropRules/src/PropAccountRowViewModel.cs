/*
 * Turns one account's status DTO into the display strings, flags and bar percentages of a
 * prop-rules row. The constructor seeds placeholders, and Apply overwrites every bound value on
 * each call. Apply formats money and counts through the Money and Count helpers. It refreshes the
 * event and warning lists through Sync, which changes them only when their contents differ. The
 * generated observable properties raise change notifications when set, so one Apply call refreshes
 * the whole row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Stores;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.PropRules;

// One prop account row — what a prop desk reads per account: equity, the two floors
// (and which one binds), the daily allowance used, the 2-step targets, the daily request
// budget, the restricted events, and the warnings. Display-only.

public partial class PropAccountRowViewModel : ObservableObject
{
    /// <summary>
    /// Before the first Apply, text fields are empty and money fields show the same dash that Money
    /// returns for missing values. The two collections are created once and never replaced, so
    /// bindings to them stay valid.
    /// </summary>
    public PropAccountRowViewModel(string account)
    {
        Account = account;
        Title = StateText = UsedText = RequestsText = OpenText = string.Empty;
        Equity = Balance = DailyFloor = MaxFloor = Headroom = "—";
        Events = new ObservableCollection<string>();
        Warnings = new ObservableCollection<string>();
    }

    public string Account { get; }

    [ObservableProperty] public partial string Title { get; set; }
    [ObservableProperty] public partial string StateText { get; set; }
    [ObservableProperty] public partial bool IsGuardOff { get; set; }

    // Equity vs the two floors
    [ObservableProperty] public partial string Equity { get; set; }
    [ObservableProperty] public partial string Balance { get; set; }
    [ObservableProperty] public partial string DailyFloor { get; set; }
    [ObservableProperty] public partial string MaxFloor { get; set; }
    [ObservableProperty] public partial bool DailyBinds { get; set; }
    [ObservableProperty] public partial bool MaxBinds { get; set; }
    [ObservableProperty] public partial string? Headroom { get; set; }

    /// <summary>Allowance used, 0..100, for the bar.</summary>
    [ObservableProperty] public partial double UsedPercent { get; set; }
    [ObservableProperty] public partial string UsedText { get; set; }
    [ObservableProperty] public partial bool IsNotice { get; set; }
    [ObservableProperty] public partial bool IsWarning { get; set; }
    [ObservableProperty] public partial bool IsDanger { get; set; }

    // Budget
    [ObservableProperty] public partial string RequestsText { get; set; }
    [ObservableProperty] public partial double RequestsPercent { get; set; }
    [ObservableProperty] public partial bool RequestsWarn { get; set; }
    [ObservableProperty] public partial string OpenText { get; set; }

    // 2-step progress (null → the account has no targets)
    [ObservableProperty] public partial string? ProfitText { get; set; }
    [ObservableProperty] public partial double ProfitPercent { get; set; }
    [ObservableProperty] public partial string? TradingDaysText { get; set; }
    [ObservableProperty] public partial string? BestDayText { get; set; }
    [ObservableProperty] public partial bool BestDayMet { get; set; }

    public ObservableCollection<string> Events { get; }
    public ObservableCollection<string> Warnings { get; }
    [ObservableProperty] public partial bool HasEvents { get; set; }
    [ObservableProperty] public partial bool HasWarnings { get; set; }

    /// <summary>Fills this row from one account's monitor view.</summary>
    public void Apply(PropAccountStatusDto status, DisplayTimeStore displayTime)
    {
        var config = status.Config;
        var currency = status.Currency;

        // The capital is formatted in the configuration's currency, while every other money value
        // in the row uses the status currency.
        Title = $"{status.Rules.FirmName} {GetProgrammeName(config.Programme)} · {config.AccountType} · "
            + $"{PropRuleHelpers.FormatMoney(config.InitialCapital, config.Currency)}";

        IsGuardOff = !config.Enabled;
        // The guard being off takes precedence over connection state, and staleness is only
        // reported for a live connection.
        StateText = !config.Enabled ? "Guard off: counting only"
                  : !status.IsLive ? "Not connected: last known"
                  : status.IsStale ? "Equity stale"
                  : "Live";

        Equity = Money(status.Equity, currency);
        Balance = Money(status.Balance, currency);

        var floors = status.Floors;
        DailyFloor = Money(floors?.DailyFloor, currency);
        MaxFloor = Money(floors?.MaxFloor, currency);
        // Both flags are false when there are no floors, and at most one is true because Binding
        // holds a single kind.
        DailyBinds = floors is not null && floors.Binding == PropFloorKind.Day;
        MaxBinds = floors is not null && floors.Binding == PropFloorKind.Max;
        Headroom = Money(floors?.Headroom, currency);

        // The fraction is capped at 1 but not floored at 0: 0.37 gives 37, 1.2 gives 100, and
        // missing floors give 0.
        UsedPercent = (double)Math.Min(1m, floors?.UsedFraction ?? 0m) * 100d;
        // A missing headroom switches the text to a dash even if a used fraction exists. A
        // non-null headroom also proves floors is non-null for the interpolation.
        UsedText = floors?.Headroom is null
            ? "Allowance used: —"
            : $"Allowance used: {PropRuleHelpers.FormatPercent(floors.UsedFraction)}%";

        // Missing floors count as None, which leaves all three flags false. Critical and Breach
        // share the danger style.
        var level = floors?.WarnLevel ?? Contracts.Enums.PropWarnLevel.None;
        IsNotice = level == Contracts.Enums.PropWarnLevel.Notice;
        IsWarning = level == Contracts.Enums.PropWarnLevel.Warning;
        IsDanger = level is Contracts.Enums.PropWarnLevel.Critical or Contracts.Enums.PropWarnLevel.Breach;

        var budget = status.Budget;
        RequestsText = $"{Count(budget.Requests)} / {Count(budget.RequestLimit)} requests today";
        // A zero limit yields 0 instead of dividing by zero. For example, 45 of 60 requests gives
        // 75, and 80 of 60 is capped at 100.
        RequestsPercent = budget.RequestLimit > 0
            ? Math.Min(100d, 100d * budget.Requests / budget.RequestLimit) : 0;
        // The warning depends only on RequestWarnAt, not on the limit or the percentage.
        RequestsWarn = budget.Requests >= budget.RequestWarnAt;
        OpenText = $"{Count(budget.OpenCount)} / {Count(budget.MaxOpen)} open · {Count(budget.Opened)} / "
            + $"{Count(budget.MaxPositionsPerDay)} opened today";

        var progress = status.Progress;
        // A null profit target means the account has no targets. The text is then cleared so the
        // view can hide the row.
        if (progress.ProfitTarget is { } target)
        {
            ProfitText = $"Profit {PropRuleHelpers.FormatMoney(progress.Profit, currency)} of "
                + $"{PropRuleHelpers.FormatMoney(target, currency)}"
                + (progress.IsTargetMet ? " · reached" : "");
            // The ratio is clamped to 0..100, so a loss shows 0. For example, a profit of 4,000
            // against a target of 10,000 gives 40.
            ProfitPercent = target > 0m
                ? (double)Math.Clamp(progress.Profit / target * 100m, 0m, 100m) : 0d;
        }
        else
        {
            ProfitText = null;
            ProfitPercent = 0d;
        }

        // A minimum of zero or less means no trading-day rule, so the text is null.
        TradingDaysText = progress.MinTradingDays > 0
            ? $"{progress.TradingDays} / {progress.MinTradingDays} trading days" : null;

        BestDayText = FormatBestDay(progress, currency);
        BestDayMet = progress.IsBestDayMet;

        // Each event becomes the display-time formatted weekday and time, then its currency, then
        // its name.
        Sync(
            Events,
            status.UpcomingEvents.Select(x => $"{displayTime.Format(x.Time, "ddd HH:mm")} {x.Currency} {x.Name}").ToList());
        Sync(Warnings, status.Warnings);
        // These flags are read after Sync, so they match the collections as they now stand.
        HasEvents = Events.Count > 0;
        HasWarnings = Warnings.Count > 0;
    }

    /// <summary>The programme in the currently used FTMO naming.</summary>
    public static string GetProgrammeName(Contracts.Enums.PropProgramme programme) => programme switch
    {
        Contracts.Enums.PropProgramme.TwoStepChallenge => "2-Step Challenge",
        Contracts.Enums.PropProgramme.TwoStepVerification => "2-Step Verification",
        Contracts.Enums.PropProgramme.TwoStepFtmoAccount => "2-Step FTMO Account",
        Contracts.Enums.PropProgramme.OneStepChallenge => "1-Step Challenge",
        Contracts.Enums.PropProgramme.OneStepFtmoAccount => "1-Step FTMO Account",
        Contracts.Enums.PropProgramme.Instant => "Instant",
        Contracts.Enums.PropProgramme.FreeTrial => "Free Trial",
        _ => programme.ToString()
    };

    /// <summary>
    /// Returns null when no best-day ratio applies. Otherwise it returns one of three texts: no
    /// profitable day yet, the day with its share, or that text plus the total still required.
    /// </summary>
    private static string? FormatBestDay(PropProgressDto progress, string currency)
    {
        if (progress.BestDayRatio <= 0m)
            return null;

        // Share thresholds (e.g. "15%") are always shown as percent, never as money — and the
        // day is currency money.
        var ratio = PropRuleHelpers.FormatPercent(progress.BestDayRatio);

        if (progress.BestDay is not { } day)
            return $"Best day: no profitable day yet (at most {ratio}% of the total)";

        // A missing share is shown as a dash and is not treated as zero.
        var share = progress.BestDayShare is { } s ? PropRuleHelpers.FormatPercent(s) + "%" : "—";
        var text = $"Best day {PropRuleHelpers.FormatMoney(day, currency)} = {share} of the total "
            + $"(at most {ratio}%)";

        // The required total is appended only while the rule is unmet and a required total is
        // known.
        return progress.IsBestDayMet || progress.BestDayRequiredTotal is not { } required
            ? text
            : text + "; the total must reach " + PropRuleHelpers.FormatMoney(required, currency);
    }

    /// <summary>
    /// Null gives the same dash the constructor uses, so missing values look the same before and
    /// after Apply.
    /// </summary>
    private static string Money(decimal? value, string currency)
        => value is null ? "—" : PropRuleHelpers.FormatMoney(value.Value, currency);

    /// <summary>
    /// Uses invariant grouping with no decimals, so 12345 becomes "12,345" and 0 becomes "0".
    /// </summary>
    private static string Count(int value)
        => value.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// If the sequences are equal, nothing changes and no notifications fire. Otherwise the list is
    /// cleared and refilled in order, so bound views see a reset followed by one add per item.
    /// </summary>
    private static void Sync(ObservableCollection<string> target, IReadOnlyList<string> items)
    {
        if (target.SequenceEqual(items))
            return;

        target.Clear();
        foreach (var item in items)
            target.Add(item);
    }
}
