/*
 * Stores one cell value keyed by broker, instrument key, ConId and exchange. A default Broker and
 * a null InstrumentKey are omitted from the JSON and read back as defaults.
 */
using CYRINO.Contracts.Enums;
using System.Text.Json.Serialization;

namespace CYRINO.Contracts.Entities;

public class WatchlistCellEntity
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public BrokerKind Broker { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? InstrumentKey { get; set; }
    public int ConId { get; set; }
    public string Exchange { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
