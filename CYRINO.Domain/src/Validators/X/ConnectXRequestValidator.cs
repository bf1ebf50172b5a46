using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.X;

namespace CYRINO.Domain.Validators.X;

/// <summary>
/// Validates the pasted X session cookies: auth_token is required and 40 hex digits; ct0 may be
/// left empty (it is then fetched) or must be letters and digits.
/// </summary>
public class ConnectXRequestValidator : DrabeTiaValidatorBase<ConnectXRequest>
{
    public ConnectXRequestValidator()
    {
        RuleFor(x => x.AuthToken)
            .NotEmpty()
            .WithMessage(XValidationCodes.XVC_001.GetValidationMessage())
            .Must(XHelpers.IsValidAuthToken)
            .When(x => !string.IsNullOrEmpty(x.AuthToken), ApplyConditionTo.CurrentValidator)
            .WithMessage(XValidationCodes.XVC_002.GetValidationMessage(40));

        RuleFor(x => x.Ct0)
            .Must(XHelpers.IsValidCsrfToken)
            .When(x => !string.IsNullOrEmpty(x.Ct0))
            .WithMessage(XValidationCodes.XVC_007.GetValidationMessage());
    }
}
