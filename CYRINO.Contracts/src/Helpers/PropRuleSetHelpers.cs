/*
 * Maps a firm, programme and account type to a fixed rule set that the rule formulas consume. Only
 * FTMO yields rules, and the configuration overload just forwards the stored account fields. The
 * FTMO builder sorts the programme into a two-step group (which the code calls swing), a one-step
 * group or Instant, and derives every loss, trailing, target and best-day setting from that group.
 * The purchase date only affects the one-step best-day mode.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.PropRules;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// The account rules for a firm, programme and account type.
public static class PropRuleSetHelpers
{
    /// <summary>
    /// Whether the firm offers the swing account type for the programme.
    /// </summary>
    public static bool AllowsSwing(PropFirm firm, PropProgramme programme)
    {
        // This programme list matches the swing group in GetFtmoRules, so the two must be kept in
        // step.
        var result = firm == PropFirm.Ftmo
            && programme is PropProgramme.TwoStepChallenge or PropProgramme.TwoStepVerification
                or PropProgramme.TwoStepFtmoAccount or PropProgramme.FreeTrial;
        return result;
    }

    /// The rules for a firm, programme and account type, or null when unknown.
    public static PropRulesDto? GetRules(PropFirm firm, PropProgramme programme, PropAccountType type,
        DateOnly? purchaseDate)
    {
        // Any firm other than FTMO returns null, so callers must handle a missing rule set.
        var result = firm == PropFirm.Ftmo ? GetFtmoRules(programme, type, purchaseDate) : null;
        return result;
    }

    /// The rules for an account configuration, or null when unknown.
    public static PropRulesDto? GetRules(PropAccountConfigDto config)
    {
        return GetRules(config.Firm, config.Programme, config.AccountType, config.PurchaseDate);
    }

    private static PropRulesDto? GetFtmoRules(PropProgramme programme, PropAccountType type, DateOnly? purchaseDate)
    {
        // The swing group gets a 5% daily loss with a static maximum floor; one-step gets 3% with
        // end-of-day trailing; Instant gets 3% with intraday trailing.
        var swing = programme is PropProgramme.TwoStepChallenge or PropProgramme.TwoStepVerification
            or PropProgramme.TwoStepFtmoAccount or PropProgramme.FreeTrial;
        var oneStep = programme is PropProgramme.OneStepChallenge or PropProgramme.OneStepFtmoAccount;
        // Any programme outside the three groups yields null rather than a default rule set.
        if (!swing && !oneStep && programme != PropProgramme.Instant)
        {
            return null;
        }

        // News and break restrictions apply only to funded-account programmes of the standard
        // account type.
        var restricted = programme
            is PropProgramme.TwoStepFtmoAccount or PropProgramme.OneStepFtmoAccount or PropProgramme.ProMax
            && type == PropAccountType.Standard;
        // For example, a one-step account bought before OneStepNewBestDayFrom uses AllDays with
        // ratio 0.50, so a best day of 600 against a net total of 1000 gives a share of 0.6 and
        // fails. Two-step programmes get Off with ratio 0, which GetBestDay treats as disabled.
        var result = new PropRulesDto
        {
            FirmName = "FTMO",
            DayZoneId = "Europe/Prague",
            DailyLossFraction = swing ? 0.05m : 0.03m,
            MaxLossFraction = 0.10m,
            MaxLossMode = swing
                ? PropMaxLossMode.Static
                : oneStep
                    ? PropMaxLossMode.EndOfDayTrailing
                    : PropMaxLossMode.IntradayTrailing,
            ProfitTargetFraction = programme switch
            {
                PropProgramme.TwoStepChallenge or PropProgramme.OneStepChallenge or PropProgramme.FreeTrial => 0.10m,
                PropProgramme.TwoStepVerification => 0.05m,
                _ => null,
            },
            MinTradingDays = programme is PropProgramme.TwoStepChallenge or PropProgramme.TwoStepVerification
                or PropProgramme.FreeTrial
                ? 4
                : 0,
            BestDayMode = !oneStep
                ? programme == PropProgramme.Instant
                    ? PropBestDayMode.PositiveDays
                    : PropBestDayMode.Off
                : purchaseDate is { } date && date < PropRuleConstants.OneStepNewBestDayFrom
                    ? PropBestDayMode.AllDays
                    : PropBestDayMode.PositiveDays,
            BestDayRatio = oneStep
                ? 0.50m
                : programme == PropProgramme.Instant
                    ? 0.30m
                    : 0m,
            IsNewsRestricted = restricted,
            IsBreakRestricted = restricted,
            RequestLimit = 2000,
            RequestWarnAt = 1500,
            RequestBlockAt = 1900,
            MaxOpen = 200,
            OpenWarnAt = 180,
            MaxPositionsPerDay = 2000,
            MaxAggregateCapital = 400000m,
            InactivityDays = 30,
        };

        return result;
    }
}
