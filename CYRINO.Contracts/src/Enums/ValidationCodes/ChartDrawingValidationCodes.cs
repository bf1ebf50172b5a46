/*
 * Validation codes for chart drawings: which drawing, its instrument and kind, its points and
 * text, color and line styling, Fibonacci levels, and count limits, each tagged with its message.
 * After the existing note come aliases: InvalidDrawingId equals ChartDrawingIdNotSpecified, two
 * names equal InvalidPointCount, ChartDrawingTextTooLong equals InvalidTextLength.
 */
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Enums.ValidationCodes;

public enum ChartDrawingValidationCodes
{
    [DrabeTiaValidationMessage("Pick a drawing first.")]
    ChartDrawingIdNotSpecified,
    [DrabeTiaValidationMessage("That drawing no longer exists.")]
    ChartDrawingNotFound,
    [DrabeTiaValidationMessage("A drawing needs a resolved contract.")]
    InvalidInstrument,
    [DrabeTiaValidationMessage("Unknown drawing kind.")]
    InvalidKind,
    [DrabeTiaValidationMessage("The drawing has the wrong number of points for its kind.")]
    InvalidPointCount,
    [DrabeTiaValidationMessage("A drawing's prices must be numbers.")]
    InvalidPricePoint,
    [DrabeTiaValidationMessage("A text drawing needs some text.")]
    TextRequired,
    [DrabeTiaValidationMessage("An icon drawing needs its icon.")]
    InvalidText,
    [DrabeTiaValidationMessage("A drawing's text can be at most {0} characters long.")]
    InvalidTextLength,
    /// <summary>
    /// Six hex digits give an opaque color; the eight-digit form puts the alpha byte first.
    /// </summary>
    [DrabeTiaValidationMessage("A color must look like #RRGGBB or #AARRGGBB.")]
    InvalidColor,
    [DrabeTiaValidationMessage("Unknown line style.")]
    InvalidLineStyle,
    /// <summary>
    /// Takes two arguments, the smallest and largest allowed width; InvalidFibLevelValue's range
    /// works the same way.
    /// </summary>
    [DrabeTiaValidationMessage("The line width must be from {0} to {1}.")]
    InvalidLineWidth,
    [DrabeTiaValidationMessage("A Fibonacci drawing can have at most {0} levels.")]
    InvalidFibLevelCount,
    [DrabeTiaValidationMessage("A Fibonacci level must be from {0} to {1}.")]
    InvalidFibLevelValue,
    [DrabeTiaValidationMessage("Each Fibonacci level can be used once.")]
    DuplicateFibLevelValue,
    /// <summary>
    /// This limit counts every drawing kept; ChartDrawingLimitExceeded counts those for one
    /// instrument on one chart.
    /// </summary>
    [DrabeTiaValidationMessage("At most {0} drawings can be kept in all.")]
    ChartDrawingCapacityExceeded,
    [DrabeTiaValidationMessage("A chart can hold at most {0} drawings per instrument.")]
    ChartDrawingLimitExceeded,
    // Names callers use for the codes above.
    [DrabeTiaValidationMessage("Pick a drawing first.")]
    InvalidDrawingId = ChartDrawingIdNotSpecified,
    /// <summary>
    /// Three names share this value, so ToString may return any of them; code that stores or
    /// compares codes should use the number.
    /// </summary>
    [DrabeTiaValidationMessage("The drawing has the wrong number of points for its kind.")]
    InvalidChartDrawingPointCount = InvalidPointCount,
    [DrabeTiaValidationMessage("The drawing has the wrong number of points for its kind.")]
    ChartDrawingPointsInvalid = InvalidPointCount,
    [DrabeTiaValidationMessage("A drawing's text can be at most {0} characters long.")]
    ChartDrawingTextTooLong = InvalidTextLength,
}
