namespace CYRINO.Contracts.Dtos.AccountPerformance;

// The drawdown of a calculation window's net liquidation curve.
public class DrawdownDto
{
    /// <summary>
    /// Null when the window has too few points to give a drawdown.
    /// </summary>
    public double? Money { get; set; }
    public double? Percent { get; set; }
}
