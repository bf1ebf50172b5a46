using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Gateway;

namespace CYRINO.Domain.Validators.Gateway;

/// <summary>
/// Validates a request to start a gateway instance.
/// </summary>
public class StartGatewayRequestValidator : DrabeTiaValidatorBase<StartGatewayRequest>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StartGatewayRequestValidator"/> class and configures the validation rules.
    /// </summary>
    public StartGatewayRequestValidator()
    {
        // The path must be present and at most 1024 characters, a limit that is also passed into
        // the message.
        RuleFor(x => x.GatewayPath)
            .NotEmpty()
            .WithMessage(GatewayValidationCodes.GatewayPathRequired.GetValidationMessage())
            .MaximumLength(1024)
            .WithMessage(GatewayValidationCodes.GatewayPathTooLong.GetValidationMessage(1024));

        // Only three or four digits are accepted, so 981 and 1030 pass while 10.30 fails.
        RuleFor(x => x.GatewayVersion)
            .Matches(@"^\d{3,4}$")
            .WithMessage(GatewayValidationCodes.GatewayVersionInvalid.GetValidationMessage());
    }
}
