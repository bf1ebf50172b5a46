/*
 * Result of a calendar request; Success is zero and so the default.
 */
namespace CYRINO.Contracts.Enums;

public enum CalendarStatus
{
    Success,
    Failure,
    SourceUnavailable,
    DataUnavailable,
    RequestFailed,
    UnsupportedSource,
}
