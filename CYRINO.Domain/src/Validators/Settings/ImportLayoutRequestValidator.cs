/*
 * Checks an imported layout JSON string and reports at most one failure, always against the Json
 * property. GetError runs its checks in a fixed order and stops at the first problem: size cap,
 * blank input, parse, format identifier, version, then each chart template's name and settings. A
 * null result means the file is acceptable.
 */
using System.Linq;
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Settings;

namespace CYRINO.Domain.Validators.Settings
{
    public class ImportLayoutRequestValidator : DrabeTiaValidatorBase<ImportLayoutRequest>
    {
        public ImportLayoutRequestValidator()
        {
            RuleFor(x => x)
                .Custom((request, context) =>
                    {
                        // A null Json becomes empty, so it fails the blank check with
                        // InvalidLayoutFile instead of throwing.
                        var error = GetError(request.Json ?? string.Empty);

                        if (error is not null)
                        {
                            context.AddFailure(nameof(request.Json), error);
                        }
                    });
        }

        private static string? GetError(string json)
        {
            // The size check runs before parsing, so oversized input never reaches the parser.
            // 4194304 is 4×1024×1024 characters of string length, not bytes, and 4 is passed to
            // the message.
            if (json.Length > 4194304)
            {
                return SettingsValidationCodes.LayoutFileTooLarge.GetValidationMessage(4);
            }

            if (string.IsNullOrWhiteSpace(json))
            {
                return SettingsValidationCodes.InvalidLayoutFile.GetValidationMessage();
            }

            var file = LayoutFileHelpers.ParseFile(json);

            if (file is null)
            {
                return SettingsValidationCodes.InvalidLayoutFile.GetValidationMessage();
            }

            if (file.Format != "LimitlessTrading.Layout")
            {
                return SettingsValidationCodes.LayoutFileWrongFormat.GetValidationMessage();
            }

            // A version above 1 gets its own message carrying the found and supported versions. A
            // version below 1 or a missing Layout falls through to the generic invalid-file
            // message.
            if (file.Version > 1)
            {
                return SettingsValidationCodes.LayoutFileUnsupportedVersion.GetValidationMessage(file.Version, 1);
            }

            if (file.Version < 1 || file.Layout is null)
            {
                return SettingsValidationCodes.InvalidLayoutFile.GetValidationMessage();
            }

            // Select is lazy and FirstOrDefault stops at the first template with an error, so
            // later templates are not checked. The trimmed name feeds the settings check only if
            // the name itself passes.
            return LayoutFileHelpers
                .GetChartTemplates(file)
                .Select(x =>
                    {
                        return ChartTemplateHelpers.GetNameError(x.Name)
                            ?? ChartTemplateHelpers.GetSettingsError(x.Name.Trim(), x.Settings);
                    })
                .FirstOrDefault(x => x is not null);
        }
    }
}
