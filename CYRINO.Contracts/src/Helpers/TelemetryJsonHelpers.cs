/*
 * Writes telemetry records as single-line camelCase JSON objects tagged with a leading type
 * property, and reads such lines back into typed records. Serialize turns the DTO into a node and
 * inserts the type at position 0. ParseLine reads the type first and uses it to pick which DTO to
 * deserialize. Null properties are omitted, and the relaxed encoder leaves characters such as ≥
 * unescaped.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CYRINO.Contracts.Dtos.Telemetry;

namespace CYRINO.Contracts.Helpers;

public static class TelemetryJsonHelpers
{
    static readonly JsonSerializerOptions Options = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static string Serialize(TelemetrySampleDto sample) => Serialize("sample", sample);

    public static string Serialize(TelemetrySpikeDto spike) => Serialize("spike", spike);

    public static string Serialize(string type, TelemetryRunDto run) => Serialize<TelemetryRunDto>(type, run);

    public static TelemetryRecordDto? ParseLine(string line)
    {
        if (string.IsNullOrWhiteSpace(line)) return null;
        try
        {
            using var document = JsonDocument.Parse(line);
            // Anything that is not an object with a string type is skipped with null instead of
            // throwing.
            if (document.RootElement.ValueKind != JsonValueKind.Object || !document.RootElement.TryGetProperty("type", out var type) || type.ValueKind != JsonValueKind.String) return null;
            var result = new TelemetryRecordDto { Type = type.GetString(), Raw = line };
            switch (result.Type)
            {
            case "sample": result.Sample = document.RootElement.Deserialize<TelemetrySampleDto>(Options); result.Time = result.Sample?.Time ?? default; break;
            case "spike": result.Spike = document.RootElement.Deserialize<TelemetrySpikeDto>(Options); result.Time = result.Spike?.Time ?? default; break;
            // Both run markers share one DTO, and only the type string tells them apart.
            case "start" or "stop": result.Run = document.RootElement.Deserialize<TelemetryRunDto>(Options); result.Time = result.Run?.Time ?? default; break;
            default: return null;
            }
            return result.Sample is null && result.Spike is null && result.Run is null ? null : result;
        }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Unreadable or unknown lines are dropped silently, so the result can be shorter than the
    /// input.
    /// </summary>
    public static List<TelemetryRecordDto> ParseLines(IEnumerable<string> lines) => lines.Select(ParseLine).OfType<TelemetryRecordDto>().ToList();

    static string Serialize<T>(string type, T record)
    {
        var node = JsonSerializer.SerializeToNode(record, Options)!.AsObject();
        // Putting the type first keeps it at the start of every written line.
        node.Insert(0, "type", type);
        return node.ToJsonString(Options);
    }
}
