/*
 * Checks a new ticket request with independent rules, so one request can collect several failures.
 * Type and title are always required. Steps to reproduce and the wanted text depend on the ticket
 * type, and the log line count matters only when logs are attached.
 */
using System.Linq;
using FluentValidation;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Tickets;

namespace CYRINO.Domain.Validators.Tickets
{
    public class CreateTicketRequestValidator : DrabeTiaValidatorBase<CreateTicketRequest>
    {
        public CreateTicketRequestValidator()
        {
            RuleFor(x => x.Type)
                .NotNull()
                .WithMessage(TicketValidationCodes.TicketTypeRequired.GetValidationMessage());

            RuleFor(x => x.Title)
                .Must(x => !string.IsNullOrWhiteSpace(x))
                .WithMessage(TicketValidationCodes.TicketTitleRequired.GetValidationMessage());

            // A null title skips this rule and reports only the required error. Length is counted
            // after trimming, so "  abc  " counts as 3 against the 256 limit.
            RuleFor(x => x.Title)
                .Must(x => x == null || x.Trim().Length <= 256)
                .WithMessage(TicketValidationCodes.TicketTitleMaxLength.GetValidationMessage(256));

            // When guards only this rule, so StepsToReproduce is required just for Bug tickets.
            // Wanted, below, is required just for Feature tickets.
            RuleFor(x => x.StepsToReproduce)
                .Must(x => !string.IsNullOrWhiteSpace(x))
                .When(x => x.Type == TicketType.Bug)
                .WithMessage(TicketValidationCodes.TicketStepsToReproduceRequired.GetValidationMessage());

            RuleFor(x => x.Wanted)
                .Must(x => !string.IsNullOrWhiteSpace(x))
                .When(x => x.Type == TicketType.Feature)
                .WithMessage(TicketValidationCodes.TicketWantedRequired.GetValidationMessage());

            // When AttachLogs is false, any LogLineCount passes. Otherwise the value must be one
            // of TicketConstants.LogLineCounts, and the message lists those values separated by
            // commas.
            RuleFor(x => x.LogLineCount)
                .Must(x => TicketConstants.LogLineCounts.Contains(x))
                .When(x => x.AttachLogs)
                .WithMessage(TicketValidationCodes.TicketLogLineCountInvalid.GetValidationMessage(string.Join(", ", TicketConstants.LogLineCounts)));
        }
    }
}
