/*
 * Formats messages as single text lines for copying and joins them with the platform newline; a
 * blank source is left out.
 */
using CYRINO.Contracts.Dtos.Messages;

namespace CYRINO.Contracts.Helpers;

public static class MessageHelpers
{
    public static string FormatCopyLine(MessageDto message, string timeText)
    {
        var source = string.IsNullOrWhiteSpace(message.Source) ? string.Empty : message.Source + ": ";
        return $"{timeText} [{message.Severity}] {source}{message.Text}";
    }

    public static string JoinCopyLines(IEnumerable<string> lines)
    {
        return string.Join(Environment.NewLine, lines);
    }
}
