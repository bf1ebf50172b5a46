/*
 * Holds one persisted chart drawing: its kind, anchor points, optional text, style and Fibonacci
 * levels, plus lock and hide flags, tied to an instrument by ConId.
 */
using System.Text.Json.Serialization;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class ChartDrawingEntity
{
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Broker is left out of the JSON while it has the enum's default value, and InstrumentKey
    /// while it is null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public BrokerKind Broker { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? InstrumentKey { get; set; }
    public int ConId { get; set; }
    public ChartDrawingKind Kind { get; set; }
    public List<ChartDrawingPointEntity> Points { get; set; } = [];
    public string? Text { get; set; }
    public ChartDrawingStyleEntity? Style { get; set; }
    public bool IsLocked { get; set; }
    public bool IsHidden { get; set; }
    public List<ChartDrawingFibLevelEntity>? FibLevels { get; set; }
}
