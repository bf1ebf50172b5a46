/*
 * Classifies market-data failures: a broker exception by its error kind, or a bad-request
 * exception by exact match against the validation message formatted with the same limit.
 */
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;

namespace CYRINO.App.Helpers;

public static class MarketDataErrorHelpers
{
    public static bool IsNoFreeLine(Exception exception, int maxLines) => exception switch
    {
        BrokerRequestException e => e.Kind == BrokerErrorKind.NoFreeLine,
        DrabeTiaBadRequestException => exception.Message == ValidationCodes.MarketDataValidationCodes.NoFreeMarketDataLine.GetValidationMessage(maxLines),
        _ => false
    };

    /// <summary>
    /// Snapshot limits are recognised only by message text, so maxSnapshots must equal the value
    /// the message was built with.
    /// </summary>
    public static bool IsSnapshotLimit(Exception exception, int maxSnapshots) =>
        exception is DrabeTiaBadRequestException && exception.Message == ValidationCodes.MarketDataValidationCodes.SnapshotLimitReached.GetValidationMessage(maxSnapshots);
}
