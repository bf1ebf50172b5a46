using CYRINO.Contracts.Dtos.Community;

namespace CYRINO.App.Widgets.Community;

/// <summary>
/// Filter option wrapper so "All tags" can be represented as null.
/// </summary>
public class CommunityTagFilterOption
{
    public CommunityTagFilterOption(CommunityTagDto? tag)
    {
        Tag = tag;
    }

    public CommunityTagDto? Tag { get; }

    /// <summary>
    /// A null tag stands for no filter.
    /// </summary>
    public string Name => Tag?.Name ?? "All tags";

    public bool IsLtTag => Tag?.IsLtOnly == true;
}
