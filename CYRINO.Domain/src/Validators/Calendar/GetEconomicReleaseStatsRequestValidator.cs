/*
 * Requires an economic-release-stats request to carry a release.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Domain.Validators.Calendar;

public class GetEconomicReleaseStatsRequestValidator : DrabeTiaValidatorBase<GetEconomicReleaseStatsRequest>
{
    public GetEconomicReleaseStatsRequestValidator()
    {
        // Only presence is checked; the release's own contents are not validated here.
        RuleFor(x => x.Release)
            .NotNull()
            .WithMessage(ValidationCodes.CalendarValidationCodes.EconomicReleaseStatsReleaseNotSpecified.GetValidationMessage());
    }
}
