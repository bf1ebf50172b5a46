/*
 * Checks an option-chain request: the expiry must match the helper's pattern, and the underlying
 * must support option chains and carry a positive ConId.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Options;

namespace CYRINO.Domain.Validators.Options;

public class GetOptionChainRequestValidator : DrabeTiaValidatorBase<GetOptionChainRequest>
{
    public GetOptionChainRequestValidator()
    {
        RuleFor(x => x.Expiry)
            .Matches(OptionChainHelpers.ExpiryRegex())
            .WithMessage(ValidationCodes.OptionChainValidationCodes.InvalidExpiry.GetValidationMessage());

        RuleFor(x => x.Underlying)
            .Must(ContractHelpers.SupportsOptionChain)
            .WithMessage(ValidationCodes.OptionChainValidationCodes.UnderlyingNotOptionable.GetValidationMessage());

        // A ConId of 0 or below fails, reporting the ConIdRequired code that the order-book
        // validator also uses for unresolved contracts.
        RuleFor(x => x.Underlying.ConId)
            .GreaterThan(0)
            .WithMessage(ValidationCodes.ContractValidationCodes.ConIdRequired.GetValidationMessage());
    }
}
