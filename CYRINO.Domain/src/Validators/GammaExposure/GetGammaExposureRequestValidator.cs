using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.GammaExposure;

namespace CYRINO.Domain.Validators.GammaExposure;

/// <summary>
/// Validates a request to compute the current gamma exposure for a single underlying.
/// </summary>
public class GetGammaExposureRequestValidator : DrabeTiaValidatorBase<GetGammaExposureRequest>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GetGammaExposureRequestValidator"/> class and configures the validation rules.
    /// </summary>
    public GetGammaExposureRequestValidator()
    {
        // The expiration format is defined by the shared helper regex, so the accepted shape is
        // set there.
        RuleFor(x => x.Expiration)
            .Matches(GammaExposureHelpers.ExpirationRegex())
            .WithMessage(GammaExposureValidationCodes.InvalidExpirationFormat.GetValidationMessage());

        // The bound 60 is repeated in the message argument, so both must change together.
        RuleFor(x => x.StrikesAroundSpot)
            .InclusiveBetween(1, 60)
            .WithMessage(GammaExposureValidationCodes.StrikesAroundSpotOutOfRange.GetValidationMessage(60));

        // Checks that the underlying's contract type supports option chains before its contract ID
        // is examined.
        RuleFor(x => x.Underlying)
            .Must(ContractHelpers.SupportsOptionChain)
            .WithMessage(OptionChainValidationCodes.UnderlyingDoesNotSupportOptionChains.GetValidationMessage());

        // A contract ID of zero or below counts as missing.
        RuleFor(x => x.Underlying.ConId)
            .GreaterThan(0)
            .WithMessage(ContractValidationCodes.ContractIdMissing.GetValidationMessage());
    }
}
