/*
 * Reports the state of statement imports: whether they are configured and running, when each kind
 * last ran, the date range covered, backfill completion and the last error.
 */
using System;

namespace CYRINO.Contracts.Dtos.Flex;

public class FlexImportStatusDto
{
    public bool IsConfigured { get; set; }
    public bool HasTradeConfirmQuery { get; set; }
    public bool IsRunning { get; set; }
    public string? Activity { get; set; }
    public DateTimeOffset? LastActivityImport { get; set; }
    public DateTimeOffset? LastTradeConfirmImport { get; set; }
    public DateOnly? CoveredFrom { get; set; }
    public DateOnly? CoveredTo { get; set; }
    public bool BackfillComplete { get; set; }
    public string? LastError { get; set; }
    public DateTimeOffset? LastErrorAt { get; set; }
    public bool ErrorNeedsUser { get; set; }
    /// <summary>
    /// Nullable, so a section whose presence is not yet known stays distinct from one known to be
    /// absent.
    /// </summary>
    public bool? HasCashTransactionsSection { get; set; }
    public bool? HasTransfersSection { get; set; }
}
