/*
 * One watchlist entry, naming an instrument by broker, key, ConId and exchange, with a text Value.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Watchlists;

public class WatchlistCellDto
{
    public BrokerKind Broker { get; set; }
    public string InstrumentKey { get; set; } = string.Empty;
    public int ConId { get; set; }
    public string Exchange { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
