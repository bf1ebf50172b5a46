/*
 * Checks a settings save request before it is accepted: numeric settings must fall inside
 * inclusive ranges and enum settings must be defined members. Each ticker entry needs a resolved
 * contract and a valid live-update mode, and the ticker list may not repeat an entry. Optional
 * text fields have length, symbol or time-zone rules. The rules run independently, so one request
 * can collect several messages.
 */
using FluentValidation;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Settings;
using DrabeTia.Validation.Domain;

namespace CYRINO.Domain.Validators.Settings;

public class SaveAppSettingsRequestValidator : DrabeTiaValidatorBase<SaveAppSettingsRequest>
{
    public SaveAppSettingsRequestValidator()
    {
        // These messages are built once, so the bounds passed to GetValidationMessage must match
        // those in InclusiveBetween. Both ends are inclusive: 2 and 60 pass, while 1 and 61 fail.
        RuleFor(x => x.HeartbeatSeconds)
            .InclusiveBetween(2, 60)
            .WithMessage(ValidationCodes.SettingsValidationCodes.HeartbeatSecondsOutOfRange.GetValidationMessage(2, 60));

        RuleFor(x => x.MarketDataType)
            .IsInEnum()
            .WithMessage(ValidationCodes.SettingsValidationCodes.InvalidMarketDataType.GetValidationMessage());

        RuleFor(x => x.LayoutStyle)
            .IsInEnum()
            .WithMessage(ValidationCodes.SettingsValidationCodes.InvalidLayoutStyle.GetValidationMessage());

        RuleFor(x => x.CacheMaxSizeMb)
            .InclusiveBetween(10, 10240)
            .WithMessage(ValidationCodes.SettingsValidationCodes.CacheMaxSizeMbOutOfRange.GetValidationMessage(10, 10240));

        RuleFor(x => x.ChartLiveUpdateMode)
            .IsInEnum()
            .WithMessage(ValidationCodes.SettingsValidationCodes.InvalidChartLiveUpdateMode.GetValidationMessage());

        RuleFor(x => x.ChartRedrawIntervalMs)
            .InclusiveBetween(250, 5000)
            .WithMessage(ValidationCodes.SettingsValidationCodes.ChartRedrawIntervalMsOutOfRange.GetValidationMessage(250, 5000));

        RuleFor(x => x.ChartFootprintImbalancePercent)
            .InclusiveBetween(110, 1000)
            .WithMessage(ValidationCodes.SettingsValidationCodes.ChartFootprintImbalancePercentOutOfRange.GetValidationMessage(110, 1000));

        // Both checks run for every entry. A null contract fails the first check, and the second
        // message falls back to "a ticker" when there is no contract to name.
        RuleForEach(x => x.TickerSettings)
            .Must(x => x.Contract != null && ContractHelpers.IsResolved(x.Contract!))
            .WithMessage(ValidationCodes.SettingsValidationCodes.TickerNotResolved.GetValidationMessage())
            .Must(x => Enum.IsDefined(x.ChartLiveUpdateMode))
            .WithMessage((_, x) =>
                ValidationCodes.SettingsValidationCodes.TickerInvalidChartLiveUpdateMode.GetValidationMessage(
                    x.Contract != null
                        ? ContractHelpers.GetDisplayName(x.Contract!)
                        : "a ticker"));

        // FindDuplicate runs once to decide and again in the message builder, which names the
        // duplicate contract it found.
        RuleFor(x => x.TickerSettings)
            .Must(list => TickerSettingsHelpers.FindDuplicate(list) is null)
            .WithMessage(x => ValidationCodes.SettingsValidationCodes.PortfolioHasDuplicate.GetValidationMessage(
                ContractHelpers.GetDisplayName(TickerSettingsHelpers.FindDuplicate(x.TickerSettings)!.Contract!)));

        // Zero days is accepted.
        RuleFor(x => x.NewsRetentionDays)
            .InclusiveBetween(0, 3650)
            .WithMessage(ValidationCodes.SettingsValidationCodes.NewsRetentionDaysOutOfRange.GetValidationMessage(0, 3650));

        RuleFor(x => x.NewsAlertKeywords)
            .MaximumLength(500)
            .WithMessage(ValidationCodes.SettingsValidationCodes.NewsAlertKeywordsTooLong.GetValidationMessage(500));

        // Null or blank values skip this check. Other values are trimmed first, so " XYZ " is
        // tested as "XYZ".
        RuleFor(x => x.ReleaseStatsTicker)
            .Must(x => WatchlistFileHelpers.IsValidSymbol(x.Trim()))
            .When(x => !string.IsNullOrWhiteSpace(x.ReleaseStatsTicker))
            .WithMessage(ValidationCodes.SettingsValidationCodes.ReleaseStatsTickerInvalid.GetValidationMessage());

        RuleFor(x => x.DisplayTimeZoneId)
            .Must(DisplayTimeHelpers.IsValidZoneId)
            .WithMessage(ValidationCodes.SettingsValidationCodes.InvalidDisplayTimeZoneId.GetValidationMessage());
    }
}
