/*
 * Turns an exception into display text: a bad-request message shaped as a JSON array becomes its
 * ErrorMessage values joined by spaces, and every other message passes through unchanged.
 */
using System.Text.Json;
using DrabeTia.Exceptions;

namespace CYRINO.App.Helpers;

public static class ErrorMessageHelpers
{
    public static string ToUserMessage(this Exception exception)
    {
        if (exception is not DrabeTiaBadRequestException || !exception.Message.StartsWith('['))
        {
            return exception.Message;
        }

        try
        {
            using var problems = JsonDocument.Parse(exception.Message);
            return string.Join(' ', problems.RootElement.EnumerateArray().Select(x => x.GetProperty("ErrorMessage").GetString()));
        }
        catch (JsonException)
        {
            // Text that starts with '[' but isn't valid JSON is returned as is.
            return exception.Message;
        }
    }
}
