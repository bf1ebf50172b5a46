/*
 * Validates connection settings. Host must be non-empty and at most 253 characters, Port must be
 * between 1 and 65535, and ClientId must be between 0 and 32767, all inclusive.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Connection;

namespace CYRINO.Domain.Validators.Connection;

public class ConnectRequestValidator : DrabeTiaValidatorBase<ConnectRequest>
{
    public ConnectRequestValidator()
    {
        // Each WithMessage applies to the check just before it. An empty host gets the empty-host
        // message, and a 254-character host gets the maximum-length message.
        RuleFor(x => x.Host)
            .NotEmpty()
            .WithMessage(ConnectionValidationCodes.EmptyHost.GetValidationMessage())
            .MaximumLength(253)
            .WithMessage(ConnectionValidationCodes.HostMaximumLength.GetValidationMessage(253));

        // Port 0 fails while 65535 passes.
        RuleFor(x => x.Port)
            .InclusiveBetween(1, 65535)
            .WithMessage(
                ConnectionValidationCodes.PortRange.GetValidationMessage(1, 65535)
            );

        // Unlike Port, 0 is an accepted ClientId.
        RuleFor(x => x.ClientId)
            .InclusiveBetween(0, 32767)
            .WithMessage(
                ConnectionValidationCodes.ClientIdRange.GetValidationMessage(0, 32767)
            );
    }
}
