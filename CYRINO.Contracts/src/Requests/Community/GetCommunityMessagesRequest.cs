namespace CYRINO.Contracts.Requests.Community;

/// <summary>
/// A null BeforeId returns the latest page. Limit defaults to 50.
/// </summary>
public class GetCommunityMessagesRequest
{
    public long CommunityId { get; set; }

    /// <summary>The message id to page back from; null for the latest page.</summary>
    public long? BeforeId { get; set; }

    public int Limit { get; set; } = 50;
}
