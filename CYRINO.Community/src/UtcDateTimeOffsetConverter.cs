using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CYRINO.Community;

/// <summary>
/// Reads a time as UTC when it carries no offset, and writes every time in UTC,
/// so that all the times, in the answers and in the pushed DTOs, are read the same way.
/// </summary>
public sealed class UtcDateTimeOffsetConverter : JsonConverter<DateTimeOffset>
{
    /// <summary>
    /// AssumeUniversal applies only when the text has no offset; an explicit offset is kept. A JSON
    /// null fails with JsonException instead of parsing.
    /// </summary>
    public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => DateTimeOffset.Parse(reader.GetString()
                ?? throw new JsonException("A time is missing."),
            CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

    /// <summary>
    /// Example: 10:00+02:00 is written as 08:00 with a zero offset.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToUniversalTime());
}
