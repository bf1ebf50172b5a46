/*
 * Builds the JSON variables string for each GraphQL request: a public method writes its own
 * fields, then Build appends every provided variable of the operation as a boolean from XHelpers.
 */
using System.Text;
using System.Text.Json;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Helpers;

namespace CYRINO.X;

public static class XRequestBuilder
{
    public static string UserByScreenNameVariables(string screenName, XOperationDto operation) => Build(writer =>
    {
        writer.WriteString("screenName", screenName);
        writer.WriteBoolean("withIdentity", true);
    }, operation);

    public static string ViewerVariables(XOperationDto operation) => Build(_ => { }, operation);

    public static string UserTweetsVariables(string screenName, string? cursor, XOperationDto operation) => Build(writer =>
    {
        writer.WriteString("screenName", screenName);
        writer.WriteNumber("count", 20);
        // A null cursor leaves the key out entirely.
        if (cursor is not null) writer.WriteString("cursor", cursor);
        writer.WriteBoolean("sortByMostLiked", false);
    }, operation);

    private static string Build(Action<Utf8JsonWriter> write, XOperationDto operation)
    {
        using var stream = new MemoryStream();
        // Disposing the writer flushes its buffer into the stream; reading the stream before this
        // block ends could return incomplete JSON.
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            write(writer);
            foreach (var variable in operation.ProvidedVariables) writer.WriteBoolean(variable, XHelpers.GetProvidedVariableValue(variable));
            writer.WriteEndObject();
        }
        return Encoding.UTF8.GetString(stream.ToArray());
    }
}
