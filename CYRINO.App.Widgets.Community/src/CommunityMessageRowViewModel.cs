/*
 * Holds one message DTO together with a precomputed time string and an admin-author flag, exposing
 * them read-only for a list row; nothing changes after construction, so no change notifications
 * are raised.
 */
using CYRINO.Contracts.Dtos.Community;

namespace CYRINO.App.Widgets.Community;

/// <summary>
/// Represents a single message row in the message list.
/// </summary>
public class CommunityMessageRowViewModel
{
    private readonly CommunityMessageDto message;
    private readonly bool isAdminAuthor;
    private readonly string timeText;

    public CommunityMessageRowViewModel(CommunityMessageDto message, bool isAdminAuthor, string timeText)
    {
        this.message = message;
        this.isAdminAuthor = isAdminAuthor;
        this.timeText = timeText;
    }

    public long Id => message.Id;

    public string AuthorName => message.AuthorName;

    public string Text => message.Text;

    public string TimeText => timeText;

    public bool IsAdminAuthor => isAdminAuthor;
}
