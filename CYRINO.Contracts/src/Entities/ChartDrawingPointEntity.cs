/*
 * One drawing anchor point: a time with its offset, and a price.
 */
namespace CYRINO.Contracts.Entities;

public class ChartDrawingPointEntity
{
    public DateTimeOffset Time { get; set; }
    public double Price { get; set; }
}
