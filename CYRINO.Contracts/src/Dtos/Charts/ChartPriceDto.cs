/*
 * Mutable pairing of an instant and a price, one point in chart coordinates.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class ChartPriceDto
{
    public DateTimeOffset Time { get; set; }
    public double Price { get; set; }
}
