/*
 * Identifies one pinned instrument by broker, instrument key, ConId and exchange. A default Broker
 * and a null InstrumentKey are left out when serialized.
 */
using CYRINO.Contracts.Enums;
using System.Text.Json.Serialization;

namespace CYRINO.Contracts.Entities;

public class WatchlistPinEntity
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public BrokerKind Broker { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? InstrumentKey { get; set; }
    public int ConId { get; set; }
    public string Exchange { get; set; } = string.Empty;
}
