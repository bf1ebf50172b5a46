/*
 * Records one trade execution: account, time and instrument, side, size and price, the order and
 * position it belongs to, commission, realized profit or loss, and the full contract.
 */
using System;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Executions;

public class ExecutionDto
{
    public string ExecId { get; set; } = string.Empty;
    public string Account { get; set; } = string.Empty;
    public DateTimeOffset? Time { get; set; }
    public int ConId { get; set; }
    public string InstrumentKey { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public string LocalSymbol { get; set; } = string.Empty;
    public string SecurityType { get; set; } = string.Empty;
    public BrokerKind Broker { get; set; }

    public double? Multiplier { get; set; }

    /// <summary>
    /// Action is nullable while Side is a plain string, so an execution can carry a side even when
    /// no OrderAction is set.
    /// </summary>
    public OrderAction? Action { get; set; }
    public string Side { get; set; } = string.Empty;
    public decimal Shares { get; set; }
    public double Price { get; set; }
    public string Exchange { get; set; } = string.Empty;

    public long OrderId { get; set; }
    public string PositionId { get; set; } = string.Empty;

    /// <summary>
    /// Commission and RealizedPnl are nullable, so a reported zero stays distinct from a value that
    /// was never reported.
    /// </summary>
    public double? Commission { get; set; }
    public string CommissionCurrency { get; set; } = string.Empty;
    public double? RealizedPnl { get; set; }

    public ContractDto Contract { get; set; } = new();
}
