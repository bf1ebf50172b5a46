/*
 * Names every prop-rule check result and pairs it, through the message attribute, with the text a
 * user sees, where {0}, {1} and so on are slots for values supplied when the code is raised.
 * Members fall into three runs: settings checks (PRVC_001 to PRVC_012), order-gate denials
 * (PRVC_020 to PRVC_031, plus PRVC_057, all starting "Prop rules:"), and warnings from PRVC_040
 * on. The block after them adds alias names, each sharing a value and the same text with a
 * numbered code.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

// One code per distinct check + a fail/warn state; the API and the shell check different ones
// (see each code). A verdict that didn't come from measured equity never carries a countdown
// estimated from it (CLAUDE.md: no estimated values in the visible state).

public enum PropRuleValidationCodes // PRVC - Prop Rule Validation Codes
{
    /// <summary>
    /// No member has an explicit value, so PRVC_001 is 0 and each later one is one more: PRVC_012
    /// is 11 and PRVC_020 is 12, not 20. Inserting a member above the aliases renumbers everything
    /// after it; the aliases follow, since each is assigned from a numbered name.
    /// </summary>
    [DrabeTiaValidationMessage("Pick an account for the prop rules.")]
    PRVC_001,
    [DrabeTiaValidationMessage("The initial capital must be between {0} and {1}.")]
    PRVC_002,
    [DrabeTiaValidationMessage("The account currency must be a three-letter code, e.g. USD.")]
    PRVC_003,
    [DrabeTiaValidationMessage("The safety margin must be from 0% to {0}% of the capital.")]
    PRVC_004,
    /// <summary>
    /// Passing example: 50, 75, 90 has three values, each from 1 to 100 and each above the one
    /// before; 50, 50, 90 breaks the rising rule and 0, 75, 90 breaks the range.
    /// </summary>
    [DrabeTiaValidationMessage("Warn levels must be three rising percentages from 1 to 100, e.g. 50, 75, 90.")]
    PRVC_005,
    [DrabeTiaValidationMessage("Swing accounts exist only in FTMO's 2-Step and the Free Trial.")]
    PRVC_006,
    [DrabeTiaValidationMessage("Stale equity must be from {0} to {1} seconds.")]
    PRVC_007,
    /// <summary>
    /// Empty and a positive amount are the two accepted states; PRVC_022's denial text sends the
    /// user to this same setting as the way past a missing stop-loss.
    /// </summary>
    [DrabeTiaValidationMessage("The loss assumed for an order without a stop-loss must be above 0 (leave it empty to refuse such orders).")]
    PRVC_008,
    [DrabeTiaValidationMessage("The highest known balance can't be negative.")]
    PRVC_009,
    [DrabeTiaValidationMessage("The commission per lot must be from 0 to {0}.")]
    PRVC_010,
    [DrabeTiaValidationMessage("The slippage buffer must be from 0% to {0}% of the stop distance.")]
    PRVC_011,
    [DrabeTiaValidationMessage("The guard knows no rules for that firm and programme.")]
    PRVC_012,

    // Order gate: why the gate denies.
    [DrabeTiaValidationMessage("Prop rules: the account's equity isn't known yet; new orders wait until it is.")]
    PRVC_020,
    [DrabeTiaValidationMessage("Prop rules: the equity hasn't updated for {0} s; new orders wait until it does.")]
    PRVC_021,
    [DrabeTiaValidationMessage("Prop rules: the order has no stop-loss, so its loss has no limit. Add a stop-loss, or set an assumed loss in the account's prop rules.")]
    PRVC_022,
    [DrabeTiaValidationMessage("Prop rules: {0} has no stop-loss, so the account's risk has no limit; new orders wait until it has one.")]
    PRVC_023,
    /// <summary>
    /// Worked example: capital 100,000, floor 90,000, margin 1,000; if hitting every stop would
    /// leave 90,500, that is not above 91,000, so the order is denied with 90,500 in {0}, the
    /// floor's label in {1}, 90,000 in {2} and 1,000 in {3}.
    /// </summary>
    [DrabeTiaValidationMessage("Prop rules: if every stop-loss is hit, equity would be {0}, not above the {1} floor ({2}) plus the safety margin ({3}).")]
    PRVC_024,
    [DrabeTiaValidationMessage("Prop rules: {0} server requests sent today (Prague time); FTMO allows {1} a day, so new orders and changes wait until tomorrow. Closing is still allowed.")]
    PRVC_025,
    [DrabeTiaValidationMessage("Prop rules: {0} orders and positions are open; FTMO allows {1} at a time.")]
    PRVC_026,
    [DrabeTiaValidationMessage("Prop rules: {0} positions opened today; FTMO allows {1} a day.")]
    PRVC_027,
    [DrabeTiaValidationMessage("Prop rules: account {0} holds {1} the other way. Opposite positions across your FTMO accounts are forbidden.")]
    PRVC_028,
    /// <summary>
    /// For an event at 14:30 the window runs 14:28 to 14:32, so {1} and {2} carry those bounds and
    /// {3} the event; PRVC_043 and PRVC_045 describe the same window as warnings.
    /// </summary>
    [DrabeTiaValidationMessage("Prop rules: {0} is restricted from {1} to {2} ({3}): FTMO Account and Instant Standard accounts may not trade it 2 min around high-impact news.")]
    PRVC_029,
    [DrabeTiaValidationMessage("Prop rules: no price for {0} yet, so the order's risk can't be measured; try again in a moment.")]
    PRVC_030,
    [DrabeTiaValidationMessage("Prop rules: no {0} to {1} rate yet, so the risk in the account's currency can't be measured; try again in a moment.")]
    PRVC_031,

    // Read-only warning states.
    [DrabeTiaValidationMessage("{0} server requests sent today; FTMO allows {1} a day.")]
    PRVC_040,
    [DrabeTiaValidationMessage("{0} closes at {1} for {2}: opening within 2 h of a break of 2 h or more counts as gap trading.")]
    PRVC_041,
    [DrabeTiaValidationMessage("{0} closes at {1} for {2}: on FTMO Account and Instant Standard accounts, positions may not be held through it.")]
    PRVC_042,
    [DrabeTiaValidationMessage("{0}: {1} at {2} is restricted ±2 min; a pending order, stop-loss or take-profit filling then breaks the news rule.")]
    PRVC_043,
    [DrabeTiaValidationMessage("Your FTMO accounts add up to {0} of capital; FTMO allows {1} in total.")]
    PRVC_044,
    [DrabeTiaValidationMessage("Inside the ±2 min window of {0} at {1}: FTMO restricts every execution then.")]
    PRVC_045,
    /// <summary>
    /// The slot takes a ready percentage: 7,500 lost out of a 10,000 allowance fills it with 75.
    /// </summary>
    [DrabeTiaValidationMessage("{0}% of the loss allowance used.")]
    PRVC_046,
    [DrabeTiaValidationMessage("The equity is at or under the {0} loss floor: the rule is broken.")]
    PRVC_047,
    [DrabeTiaValidationMessage("No trade for {0} days: FTMO ends accounts after {1} days without one.")]
    PRVC_048,
    /// <summary>
    /// For a 100,000 capital, 8% under means equity at or below 92,000; {0} is when that began.
    /// </summary>
    [DrabeTiaValidationMessage("The equity has been 8% or more under the capital since {0}: FTMO may end an account holding that loss for over 30 days.")]
    PRVC_049,
    [DrabeTiaValidationMessage("The day ends at midnight Prague time in {0}: an open loss then counts in full against tomorrow's daily limit.")]
    PRVC_050,
    [DrabeTiaValidationMessage("{0}: trading hours unknown (still loading, or the broker gave none), so breaks and gap trading weren't checked.")]
    PRVC_051,
    [DrabeTiaValidationMessage("The equity hasn't updated for {0} s.")]
    PRVC_052,
    [DrabeTiaValidationMessage("Day-start balance rebuilt from recorded deals, not seen live: check it against FTMO's MetriX.")]
    PRVC_053,
    [DrabeTiaValidationMessage("{0} has no stop-loss: its loss has no limit.")]
    PRVC_054,

    /// <summary>
    /// Has no slots and no "Prop rules:" prefix, so it reads as a standing note on where restricted
    /// events come from rather than a verdict on one order.
    /// </summary>
    [DrabeTiaValidationMessage("Restricted events come from LT's own economic calendar (major releases), an approximation of FTMO's list.")]
    PRVC_055,
    [DrabeTiaValidationMessage("The account is at or under a loss floor; closing is still allowed.")]
    PRVC_056,
    /// <summary>
    /// Worded like the gate denials, though it sits after the warnings; as the last numbered member
    /// it has the value 41.
    /// </summary>
    [DrabeTiaValidationMessage("Prop rules: {0} reports no contract multiplier, so its risk can't be measured.")]
    PRVC_057,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Pick an account for the prop rules.")]
    AccountRequired = PRVC_001,
    /// <summary>
    /// Only the twelve settings codes have aliases. Each alias repeats its code's text word for
    /// word, so a text edit goes in both places; and because two names share each value,
    /// Enum.ToString may return either name.
    /// </summary>
    [DrabeTiaValidationMessage("The guard knows no rules for that firm and programme.")]
    RuleSetNotFound = PRVC_012,
    [DrabeTiaValidationMessage("The initial capital must be between {0} and {1}.")]
    InitialCapitalOutOfRange = PRVC_002,
    [DrabeTiaValidationMessage("The account currency must be a three-letter code, e.g. USD.")]
    CurrencyInvalid = PRVC_003,
    [DrabeTiaValidationMessage("The safety margin must be from 0% to {0}% of the capital.")]
    SafetyMarginOutOfRange = PRVC_004,
    [DrabeTiaValidationMessage("Warn levels must be three rising percentages from 1 to 100, e.g. 50, 75, 90.")]
    WarnLevelsInvalid = PRVC_005,
    [DrabeTiaValidationMessage("Swing accounts exist only in FTMO's 2-Step and the Free Trial.")]
    AccountTypeNotSupported = PRVC_006,
    [DrabeTiaValidationMessage("Stale equity must be from {0} to {1} seconds.")]
    StaleSecondsOutOfRange = PRVC_007,
    [DrabeTiaValidationMessage("The loss assumed for an order without a stop-loss must be above 0 (leave it empty to refuse such orders).")]
    AssumedLossWithoutStopInvalid = PRVC_008,
    [DrabeTiaValidationMessage("The highest known balance can't be negative.")]
    HighestKnownBalanceInvalid = PRVC_009,
    [DrabeTiaValidationMessage("The commission per lot must be from 0 to {0}.")]
    CommissionPerLotOutOfRange = PRVC_010,
    [DrabeTiaValidationMessage("The slippage buffer must be from 0% to {0}% of the stop distance.")]
    SlippageFractionOutOfRange = PRVC_011,
}
