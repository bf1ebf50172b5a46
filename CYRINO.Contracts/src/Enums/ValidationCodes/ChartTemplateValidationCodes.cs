/*
 * Lists the chart template validation codes. Each code carries its user-facing text in a
 * DrabeTiaValidationMessage attribute. The CHTVC_ members and ChartTemplateIdIsRequired have no
 * initializer, so C# numbers them 0, 1, 2 in declaration order. The members after the comment are
 * aliases set to one of those codes, so an alias and its code are the same value and compare
 * equal.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum ChartTemplateValidationCodes
{
    [DrabeTiaValidationMessage("Template name is required.")]
    CHTVC_001,
    [DrabeTiaValidationMessage("Template name can be at most {0} characters long.")]
    CHTVC_002,
    [DrabeTiaValidationMessage("A template named {0} already exists.")]
    CHTVC_003,
    [DrabeTiaValidationMessage("That template no longer exists.")]
    CHTVC_004,
    [DrabeTiaValidationMessage("This file is not a chart template file.")]
    CHTVC_005,
    [DrabeTiaValidationMessage("The file has no templates.")]
    CHTVC_006,
    [DrabeTiaValidationMessage("A file can hold at most {0} templates.")]
    CHTVC_007,
    [DrabeTiaValidationMessage("{0}: unknown timeframe.")]
    CHTVC_008,
    [DrabeTiaValidationMessage("{0}: a template can hold at most {1} indicators.")]
    CHTVC_009,
    [DrabeTiaValidationMessage("{0}: an indicator has no type.")]
    CHTVC_010,
    [DrabeTiaValidationMessage("{0}: indicator input {1} must be a number.")]
    CHTVC_011,
    [DrabeTiaValidationMessage("{0}: the right margin must be a number of at least 0.")]
    CHTVC_012,
    [DrabeTiaValidationMessage("The file is larger than {0} MB.")]
    CHTVC_013,
    [DrabeTiaValidationMessage("{0}: unknown period.")]
    CHTVC_014,

    /// <summary>
    /// ChartTemplateIdIsRequired follows CHTVC_014 (value 13), so it is 14; inserting a code above
    /// it changes that value.
    /// </summary>
    [DrabeTiaValidationMessage("Pick a template first.")]
    ChartTemplateIdIsRequired,
    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("That template no longer exists.")]
    NotFound = CHTVC_004,
    /// <summary>
    /// An alias repeats its code's exact text because Enum.ToString and Enum.GetName may return any
    /// of the names that share a value; with identical texts, a lookup by name gives one message
    /// whichever name comes back.
    /// </summary>
    [DrabeTiaValidationMessage("This file is not a chart template file.")]
    ChartTemplateFormatIsInvalid = CHTVC_005,
    [DrabeTiaValidationMessage("The file has no templates.")]
    ChartTemplatesAreRequired = CHTVC_006,
    [DrabeTiaValidationMessage("A file can hold at most {0} templates.")]
    ImportCannotExceedNTemplates = CHTVC_007,
    [DrabeTiaValidationMessage("A template named {0} already exists.")]
    TemplateNameExists = CHTVC_003,
    [DrabeTiaValidationMessage("That template no longer exists.")]
    TemplateNotFound = CHTVC_004,
    [DrabeTiaValidationMessage("The file is larger than {0} MB.")]
    FileTooLarge = CHTVC_013,
    /// <summary>
    /// An unvalued member added after this line would take CHTVC_005 + 1, the value of CHTVC_006,
    /// so new codes go above the aliases.
    /// </summary>
    [DrabeTiaValidationMessage("This file is not a chart template file.")]
    InvalidTemplateFile = CHTVC_005,
}
