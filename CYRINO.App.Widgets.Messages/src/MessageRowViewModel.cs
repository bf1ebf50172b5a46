/*
 * Pairs a message with its pre-formatted time text and derives the row's clipboard line from both.
 */
using CYRINO.Contracts.Dtos.Messages;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Messages;

public sealed record MessageRowViewModel(MessageDto Message, string TimeText)
{
    public string CopyLine => MessageHelpers.FormatCopyLine(Message, TimeText);
}
