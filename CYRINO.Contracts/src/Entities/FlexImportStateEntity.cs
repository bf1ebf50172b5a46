namespace CYRINO.Contracts.Entities;

/// <summary>
/// The persisted per-credential state of the Flex trade import.
///
/// The activity watermark, the trade-confirmation watermark and the two section flags each get their
/// own field rather than being collapsed into one shared watermark. The nullable section flags
/// distinguish "not fetched yet" from "fetched and this section's rows were absent".
/// </summary>
public class FlexImportStateEntity
{
    /// <summary>
    /// Matched against the configured activity query, so state kept for one query id is not reused
    /// for another.
    /// </summary>
    public string ActivityQueryId { get; set; } = string.Empty;
    /// <summary>
    /// Both bounds stay null until a first import covers a range.
    /// </summary>
    public DateOnly? CoveredFrom { get; set; }
    public DateOnly? CoveredTo { get; set; }
    public bool BackfillComplete { get; set; }
    public DateTimeOffset? LastActivitySuccess { get; set; }
    public DateTimeOffset? LastActivityAttempt { get; set; }
    public DateTimeOffset? LastTradeConfirmSuccess { get; set; }
    public DateTimeOffset? LastTradeConfirmAttempt { get; set; }
    public string? LastError { get; set; }
    public DateTimeOffset? LastErrorAt { get; set; }
    /// <summary>
    /// Records whether the last error needs the user's action rather than a retry.
    /// </summary>
    public bool LastErrorNeedsUser { get; set; }
    /// <summary>
    /// Null means not fetched yet; false means fetched with this section absent.
    /// </summary>
    public bool? HadCashTransactionsSection { get; set; }
    public bool? HadTransfersSection { get; set; }
}
