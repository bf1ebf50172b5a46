/*
 * Holds one parsed statement: its query type, accounts, Nav rows, cash flows, transfers, trades,
 * cancelled trade ids and account opening dates, plus flags for which sections were present.
 */
using System;
using System.Collections.Generic;

namespace CYRINO.Contracts.Dtos.Flex;

public class FlexStatementDto
{
    public string QueryType { get; set; } = string.Empty;
    public IReadOnlyList<string> Accounts { get; set; } = Array.Empty<string>();
    public IReadOnlyList<FlexNavDto> Nav { get; set; } = Array.Empty<FlexNavDto>();
    public IReadOnlyList<FlexCashFlowDto> CashFlows { get; set; } = Array.Empty<FlexCashFlowDto>();
    public IReadOnlyList<FlexCashFlowDto> Transfers { get; set; } = Array.Empty<FlexCashFlowDto>();
    public IReadOnlyList<FlexTradeDto> Trades { get; set; } = Array.Empty<FlexTradeDto>();
    public IReadOnlyList<string> CancelledTradeIds { get; set; } = Array.Empty<string>();
    public IReadOnlyDictionary<string, DateOnly> AccountsOpened { get; set; } = new Dictionary<string, DateOnly>();
    /// <summary>
    /// These section flags live apart from the lists, so a section that was present but had no rows
    /// can be told from one that was missing.
    /// </summary>
    public bool HasNavSection { get; set; }
    public bool HasTradesSection { get; set; }
    public bool HasCashTransactionsSection { get; set; }
    public bool HasTransfersSection { get; set; }
    /// <summary>
    /// Empty when the four data lists have no rows, whatever the accounts, cancelled ids or section
    /// flags hold; a statement with only CancelledTradeIds still counts as empty.
    /// </summary>
    public bool IsEmpty => Nav.Count == 0 && CashFlows.Count == 0 && Transfers.Count == 0 && Trades.Count == 0;
}
