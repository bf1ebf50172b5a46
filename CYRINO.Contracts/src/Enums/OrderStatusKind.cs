/*
 * Order status kinds; Unknown is zero, the value of an unset status.
 */
namespace CYRINO.Contracts.Enums;

public enum OrderStatusKind
{
    Unknown,
    PendingSubmit,
    Working,
    PartiallyFilled,
    Filled,
    PendingCancel,
    Cancelled,
    ApiCancelled,
    Rejected,
    Inactive,
}
