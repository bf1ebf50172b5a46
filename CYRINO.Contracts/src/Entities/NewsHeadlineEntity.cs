/*
 * Holds one news headline: its time, source, provider and article ids, headline text, optional
 * summary, link, symbols, language and sentiment and confidence scores, linked to an instrument by
 * ContractId.
 */
using System.Text.Json.Serialization;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class NewsHeadlineEntity
{
    public DateTimeOffset Time { get; set; }
    public string SourceId { get; set; } = string.Empty;
    public string ProviderCode { get; set; } = string.Empty;
    public string ArticleId { get; set; } = string.Empty;
    public string Headline { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public string? Url { get; set; }
    public List<string>? Symbols { get; set; }
    public int ContractId { get; set; }
    /// <summary>
    /// Broker is left out of the JSON at the enum's default value, and InstrumentKey while it is
    /// null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public BrokerKind Broker { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? InstrumentKey { get; set; }
    public string? Language { get; set; }
    public double? Sentiment { get; set; }
    public double? Confidence { get; set; }
}
