/*
 * Validates a contract search. Symbol must be non-empty and at most 32 characters, and
 * SecurityType must be one of MarketDataConstants.SearchableSecurityTypes.
 */
using System.Linq;
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Contracts;

namespace CYRINO.Domain.Validators.Contracts;

public class ContractSearchRequestValidator : DrabeTiaValidatorBase<ContractSearchRequest>
{
    public ContractSearchRequestValidator()
    {
        // The two checks report separately: an empty symbol gets the empty message, and a
        // 33-character symbol gets the maximum-length message.
        RuleFor(x => x.Symbol)
            .NotEmpty()
            .WithMessage(ContractValidationCodes.EmptySymbol.GetValidationMessage())
            .MaximumLength(32)
            .WithMessage(
                ContractValidationCodes.SymbolMaximumLength
                    .GetValidationMessage(32));

        // Membership uses the LINQ Contains over the constant list. The message lists every
        // searchable type joined with ", ", built once when the validator is constructed.
        RuleFor(x => x.SecurityType)
            .Must(x => MarketDataConstants.SearchableSecurityTypes.Contains(x))
            .WithMessage(
                ContractValidationCodes.InvalidSecurityType.GetValidationMessage(
                    string.Join(", ", MarketDataConstants.SearchableSecurityTypes)
                )
            );
    }
}
