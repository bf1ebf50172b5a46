using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Performance;

/// <summary>A round-trip trade: a position opened and fully closed, rebuilt from the fills in the history.</summary>
public class TradeLegDto
{
	/// <summary>The account the trade was made in.</summary>
	public string Account { get; set; } = string.Empty;

	/// <summary>The side of the position.</summary>
	public TradeSide Side { get; set; }

	/// <summary>The number of units traded.</summary>
	public decimal Quantity { get; set; }

	/// <summary>When the position was opened.</summary>
	public DateTimeOffset EntryTime { get; set; }

	/// <summary>The average entry price.</summary>
	public double EntryPrice { get; set; }

	/// <summary>When the position was closed.</summary>
	public DateTimeOffset ExitTime { get; set; }

	/// <summary>The average exit price.</summary>
	public double ExitPrice { get; set; }

	/// <summary>The gross profit/loss, before commission. Per contract.</summary>
	public double GrossPnl { get; set; }

	/// <summary>The commission. Per contract.</summary>
	public double Commission { get; set; }

	/// <summary>The net profit/loss. Per contract.</summary>
	public double NetPnl => GrossPnl - Commission;

	/// <summary>The exec id of an entry fill.</summary>
	public string EntryExecId { get; set; } = string.Empty;

	/// <summary>The exec id of an exit fill.</summary>
	public string ExitExecId { get; set; } = string.Empty;
}
