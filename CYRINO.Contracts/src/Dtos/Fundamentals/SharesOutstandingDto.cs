/*
 * Pairs a share count with the date it applies to.
 */
namespace CYRINO.Contracts.Dtos.Fundamentals;

public class SharesOutstandingDto
{
    public long Shares { get; set; }
    public DateOnly AsOf { get; set; }
}
