/*
 * Checks a request that saves a prop account configuration. Most rules test one field against
 * fixed bounds that are repeated in its message. Two rules take the whole request because they
 * need several fields together: one for the rule set lookup and one for account type support.
 */
using System.Linq;
using FluentValidation;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.PropRules;
using DrabeTia.Validation.Contracts;

namespace CYRINO.Domain.Validators.PropRules;

public class SavePropAccountConfigRequestValidator : DrabeTiaValidatorBase<SavePropAccountConfigRequest>
{
    public SavePropAccountConfigRequestValidator()
    {
        RuleFor(x => x.Account)
            .Must(x => !string.IsNullOrWhiteSpace(x))
            .WithMessage(ValidationCodes.PropRuleValidationCodes.AccountRequired.GetValidationMessage());

        // Fails when no rule set matches this firm, programme, account type and purchase date.
        RuleFor(x => x)
            .Must(x => PropRuleSetHelpers.GetRules(x.Firm, x.Programme, x.AccountType, x.PurchaseDate) is not null)
            .WithMessage(ValidationCodes.PropRuleValidationCodes.RuleSetNotFound.GetValidationMessage());

        // Both bounds are inclusive, so exactly 1000 passes. The message shows both bounds
        // formatted as money.
        RuleFor(x => x.InitialCapital)
            .InclusiveBetween(1000m, 10000000m)
            .WithMessage(ValidationCodes.PropRuleValidationCodes.InitialCapitalOutOfRange
                .GetValidationMessage(
                    PropRuleHelpers.FormatMoney(1000m),
                    PropRuleHelpers.FormatMoney(10000000m)));

        // Requires exactly three ASCII letters, in either case. Null fails because the length
        // pattern does not match null.
        RuleFor(x => x.Currency)
            .Must(x => x is { Length: 3 } && x.All(char.IsAsciiLetter))
            .WithMessage(ValidationCodes.PropRuleValidationCodes.CurrencyInvalid.GetValidationMessage());

        // The value is a fraction: 0.05 is the upper bound and passes, and zero is allowed.
        RuleFor(x => x.SafetyMarginFraction)
            .InclusiveBetween(0m, 0.05m)
            .WithMessage(ValidationCodes.PropRuleValidationCodes.SafetyMarginOutOfRange
                .GetValidationMessage(PropRuleHelpers.FormatPercent(0.05m)));

        // Needs exactly three levels, each from 1 to 100, in strictly rising order. For example,
        // [50, 75, 90] passes, but [50, 50, 90] and a null list fail.
        RuleFor(x => x.WarnLevels)
            .Must(x => x is { Count: 3 } && x.All(y => y >= 1 && y <= 100) && x[0] < x[1] && x[1] < x[2])
            .WithMessage(ValidationCodes.PropRuleValidationCodes.WarnLevelsInvalid.GetValidationMessage());

        // Standard accounts always pass. Any other type passes only when the firm and programme
        // allow swing.
        RuleFor(x => x)
            .Must(x => x.AccountType == PropAccountType.Standard || PropRuleSetHelpers.AllowsSwing(x.Firm, x.Programme))
            .WithMessage(ValidationCodes.PropRuleValidationCodes.AccountTypeNotSupported.GetValidationMessage());

        RuleFor(x => x.StaleSeconds)
            .InclusiveBetween(5, 600)
            .WithMessage(ValidationCodes.PropRuleValidationCodes.StaleSecondsOutOfRange
                .GetValidationMessage(5, 600));

        // The When clause skips this rule for null, so leaving the value out is accepted, while
        // zero or a negative value fails.
        RuleFor(x => x.AssumedLossWithoutStop)
            .GreaterThan(0m)
            .When(x => x.AssumedLossWithoutStop.HasValue)
            .WithMessage(ValidationCodes.PropRuleValidationCodes.AssumedLossWithoutStopInvalid.GetValidationMessage());

        // Unlike the assumed loss, zero is accepted here, and null skips the check.
        RuleFor(x => x.HighestKnownBalance)
            .GreaterThanOrEqualTo(0m)
            .When(x => x.HighestKnownBalance.HasValue)
            .WithMessage(ValidationCodes.PropRuleValidationCodes.HighestKnownBalanceInvalid.GetValidationMessage());

        RuleFor(x => x.CommissionPerLot)
            .InclusiveBetween(0m, 1000m)
            .WithMessage(ValidationCodes.PropRuleValidationCodes.CommissionPerLotOutOfRange
                .GetValidationMessage(PropRuleHelpers.FormatMoney(1000m)));

        // Slippage is a fraction from 0 to 1 inclusive.
        RuleFor(x => x.SlippageFraction)
            .InclusiveBetween(0m, 1m)
            .WithMessage(ValidationCodes.PropRuleValidationCodes.SlippageFractionOutOfRange
                .GetValidationMessage(PropRuleHelpers.FormatPercent(1m)));
    }
}
