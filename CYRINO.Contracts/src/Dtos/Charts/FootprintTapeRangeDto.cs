/*
 * A list of tape trades together with the From and To instants of the range they cover.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class FootprintTapeRangeDto
{
    public DateTimeOffset From { get; set; }
    public DateTimeOffset To { get; set; }
    public IReadOnlyList<FootprintTapeTradeDto> Trades { get; set; } = Array.Empty<FootprintTapeTradeDto>();
}
