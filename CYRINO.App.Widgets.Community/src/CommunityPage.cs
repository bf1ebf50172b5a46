namespace CYRINO.App.Widgets.Community;

/// <summary>The page the Community widget shows.</summary>
public enum CommunityPage
{
    Mine,
    Browse,
    Create,
    Chat,
    Edit,
    Tags
}
