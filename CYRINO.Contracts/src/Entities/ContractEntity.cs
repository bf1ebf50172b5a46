/*
 * Stored form of a broker instrument, with the same fields as ContractDto except that
 * InstrumentKey may be null here.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class ContractEntity {
  public BrokerKind Broker { get; set; }
  public string? InstrumentKey { get; set; }
  public int ConId { get; set; }
  public string Symbol { get; set; } = string.Empty;
  public string LocalSymbol { get; set; } = string.Empty;
  public string SecurityType { get; set; } = string.Empty;
  public string Exchange { get; set; } = string.Empty;
  public string? PrimaryExchange { get; set; }
  public string Currency { get; set; } = string.Empty;
  public string LastTradeDateOrContractMonth { get; set; } = string.Empty;
  public double Strike { get; set; }
  public string Right { get; set; } = string.Empty;
  /// <summary>
  /// Kept as text, as in ContractDto, so it needs parsing before any arithmetic.
  /// </summary>
  public string Multiplier { get; set; } = string.Empty;
  public string TradingClass { get; set; } = string.Empty;
}
