namespace CYRINO.Contracts.Dtos.Performance;

/// <summary>How a set of trades has gone.</summary>
public class TradeStatsDto
{
	/// <summary>The number of trades.</summary>
	public int TradeCount { get; set; }

	/// <summary>The number of trades that made money.</summary>
	public int Wins { get; set; }

	/// <summary>The number of trades that lost money.</summary>
	public int Losses { get; set; }

	/// <summary>The net profit/loss. Per contract.</summary>
	public double NetPnl { get; set; }

	/// <summary>The gross profit/loss, before commission. Per contract.</summary>
	public double GrossPnl { get; set; }

	/// <summary>The commissions. Per contract.</summary>
	public double Commissions { get; set; }

	/// <summary>The win rate, wins against trades made.</summary>
	public double? WinRate { get; set; }

	/// <summary>The average winning trade. Per contract.</summary>
	public double? AverageWin { get; set; }

	/// <summary>The average losing trade. Per contract.</summary>
	public double? AverageLoss { get; set; }

	/// <summary>Gross profit over gross loss.</summary>
	public double? ProfitFactor { get; set; }

	/// <summary>The largest winning trade. Per contract.</summary>
	public double? LargestWin { get; set; }

	/// <summary>The largest losing trade. Per contract.</summary>
	public double? LargestLoss { get; set; }

	/// <summary>The average trade. Per contract.</summary>
	public double? Expectancy { get; set; }
}
