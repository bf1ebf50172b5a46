using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Ctrader;

namespace CYRINO.Domain.Validators.Ctrader;

/// <summary>
/// Validates a cTrader "bring your own app" request: the client credentials must be supplied
/// together, and the loopback redirect port must fall within the non-privileged range.
/// </summary>
public class SaveCtraderOwnAppRequestValidator : DrabeTiaValidatorBase<SaveCtraderOwnAppRequest>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SaveCtraderOwnAppRequestValidator"/> class and configures the validation rules.
    /// </summary>
    public SaveCtraderOwnAppRequestValidator()
    {
        // Both credentials are whitespace or empty, or both are filled; a single one is rejected.
        RuleFor(x => x)
            .Must(x => string.IsNullOrWhiteSpace(x.ClientId) == string.IsNullOrWhiteSpace(x.ClientSecret))
            .WithMessage(CtraderValidationCodes.ClientCredentialsIncomplete.GetValidationMessage());

        // The port stays optional; when it is given it must lie between 1024 and 65535, which
        // keeps it out of the privileged range below 1024.
        RuleFor(x => x.RedirectPort!.Value)
            .InclusiveBetween(1024, 65535)
            .WithMessage(CtraderValidationCodes.RedirectPortOutOfRange.GetValidationMessage(1024, 65535))
            .When(x => x.RedirectPort.HasValue);
    }
}
