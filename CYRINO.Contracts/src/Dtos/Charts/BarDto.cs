/*
 * One price bar: open, high, low and close are doubles, while Volume is a decimal.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class BarDto
{
    public DateTimeOffset Time { get; set; }
    public double Open { get; set; }
    public double High { get; set; }
    public double Low { get; set; }
    public double Close { get; set; }
    public decimal Volume { get; set; }
}
