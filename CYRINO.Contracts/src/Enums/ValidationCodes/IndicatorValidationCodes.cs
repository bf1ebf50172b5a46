/*
 * Lists the indicator validation codes IVC_001 through IVC_009 (values 0 to 8), then exactly one
 * alias for each code.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;
public enum IndicatorValidationCodes
{
    [DrabeTiaValidationMessage("The indicator {0} is no longer available.")]
    IVC_001,
    [DrabeTiaValidationMessage("{0} is not an input of this indicator.")]
    IVC_002,
    [DrabeTiaValidationMessage("{0} must be a number.")]
    IVC_003,
    [DrabeTiaValidationMessage("{0} must be a whole number.")]
    IVC_004,
    /// <summary>
    /// {0} is the input's name and {1} the bound; IVC_006 uses the same order for the upper bound.
    /// </summary>
    [DrabeTiaValidationMessage("{0} must be at least {1}.")]
    IVC_005,
    [DrabeTiaValidationMessage("{0} must be at most {1}.")]
    IVC_006,
    [DrabeTiaValidationMessage("{0} must be on or off.")]
    IVC_007,
    /// <summary>
    /// {0} is the most indicators one chart may show.
    /// </summary>
    [DrabeTiaValidationMessage("A chart can show at most {0} indicators.")]
    IVC_008,
    [DrabeTiaValidationMessage("Bars are required.")]
    IVC_009,

    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Bars are required.")]
    BarsRequired = IVC_009,
    [DrabeTiaValidationMessage("A chart can show at most {0} indicators.")]
    InstancesLimitExceeded = IVC_008,
    [DrabeTiaValidationMessage("{0} is not an input of this indicator.")]
    IndicatorInputNotFound = IVC_002,
    [DrabeTiaValidationMessage("{0} must be a number.")]
    IndicatorInputNotFinite = IVC_003,
    [DrabeTiaValidationMessage("{0} must be a whole number.")]
    IndicatorInputNotInteger = IVC_004,
    [DrabeTiaValidationMessage("{0} must be on or off.")]
    IndicatorInputNotBoolean = IVC_007,
    [DrabeTiaValidationMessage("{0} must be at least {1}.")]
    IndicatorInputBelowMinimum = IVC_005,
    [DrabeTiaValidationMessage("{0} must be at most {1}.")]
    IndicatorInputAboveMaximum = IVC_006,
    /// <summary>
    /// IndicatorNotFound equals IVC_001, which is 0, so default(IndicatorValidationCodes) reads as
    /// this code.
    /// </summary>
    [DrabeTiaValidationMessage("The indicator {0} is no longer available.")]
    IndicatorNotFound = IVC_001,
}
