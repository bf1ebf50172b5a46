using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

// One code per distinct input problem; the same checks run again in the API, so a plugged-in
// shell can't bypass them (see each code).

public enum TicketValidationCodes // TVC - Ticket Validation Codes
{
    [DrabeTiaValidationMessage("Pick whether this is a bug or a feature request.")]
    TVC_001,
    [DrabeTiaValidationMessage("Give the ticket a title.")]
    TVC_002,
    [DrabeTiaValidationMessage("A title can be at most {0} characters long.")]
    TVC_003,
    [DrabeTiaValidationMessage("Describe the steps to reproduce the bug.")]
    TVC_004,
    [DrabeTiaValidationMessage("Describe what you would like.")]
    TVC_005,
    [DrabeTiaValidationMessage("Attach one of these log line counts: {0}.")]
    TVC_006,
    /// <summary>
    /// {0} is the destination's character limit.
    /// </summary>
    [DrabeTiaValidationMessage("The report is too long to send (at most {0} characters): shorten the text.")]
    TVC_007, // the forwarded ticket hit the destination's text limit

    // The forwarding call's own outcome. "The report may have arrived" warnings name the one
    // case where the outcome is unknown: the server got it, but its answer didn't get back.
    [DrabeTiaValidationMessage("Couldn't reach TalroZa's support server ({0}). Check the internet connection and try again.")]
    TVC_011,
    /// <summary>
    /// TVC_012 and TVC_015 are the cases where delivery is unknown. Both warn against an immediate
    /// resend so the report isn't duplicated.
    /// </summary>
    [DrabeTiaValidationMessage("TalroZa's support server didn't answer within {0} seconds. The report may still have arrived: wait a few minutes before sending it again.")]
    TVC_012,
    /// <summary>
    /// This form carries no wait time. TVC_022 is the form that gives a known delay as {0}.
    /// </summary>
    [DrabeTiaValidationMessage("Too many reports were sent from this internet address: try again later (in an hour or so).")]
    TVC_013,
    [DrabeTiaValidationMessage("The support server refused the report: {0}")]
    TVC_014,
    [DrabeTiaValidationMessage("The report was sent, but the support server's answer couldn't be read. It may have arrived: wait a few minutes before sending it again.")]
    TVC_015,

    // The destination's answers on the authenticated report path.
    [DrabeTiaValidationMessage("The support server couldn't take the report right now (error {0}): try again later.")]
    TVC_016,
    /// <summary>
    /// The text promises the typed content is kept, so the form must not be cleared on this code.
    /// </summary>
    [DrabeTiaValidationMessage("You've been logged out of your Limitless Workstation account. Log in again to send the report. What you typed is still here.")]
    TVC_020,
    [DrabeTiaValidationMessage("Too many reports were sent from this internet address. Try again in {0}.")]
    TVC_022,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Pick whether this is a bug or a feature request.")]
    TicketTypeRequired = TVC_001,
    [DrabeTiaValidationMessage("Give the ticket a title.")]
    TicketTitleRequired = TVC_002,
    [DrabeTiaValidationMessage("A title can be at most {0} characters long.")]
    TicketTitleMaxLength = TVC_003,
    [DrabeTiaValidationMessage("Describe the steps to reproduce the bug.")]
    TicketStepsToReproduceRequired = TVC_004,
    [DrabeTiaValidationMessage("Describe what you would like.")]
    TicketWantedRequired = TVC_005,
    [DrabeTiaValidationMessage("Attach one of these log line counts: {0}.")]
    TicketLogLineCountInvalid = TVC_006,
    [DrabeTiaValidationMessage("The report is too long to send (at most {0} characters): shorten the text.")]
    AttachedLogsTooLarge = TVC_007,
    [DrabeTiaValidationMessage("You've been logged out of your Limitless Workstation account. Log in again to send the report. What you typed is still here.")]
    SiteSignInRequired = TVC_020,
}
