namespace CYRINO.Contracts.Requests.Community;

/// <summary>
/// A null Id creates a tag, and a set Id updates that tag.
/// </summary>
public class SaveCommunityTagRequest
{
    /// <summary>Null creates a tag; with an Id, updates it. Only CYRINO staff write tags.</summary>
    public long? Id { get; set; }

    public string Name { get; set; }

    public bool IsLtOnly { get; set; }
}
