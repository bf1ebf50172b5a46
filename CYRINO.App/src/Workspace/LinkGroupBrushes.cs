/*
 * Maps each link group value to a fixed solid color brush. All the brushes are built once, when
 * the class is first used, and callers share them. Values with no matching arm get the grey None
 * brush.
 */
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using Avalonia.Media;

namespace CYRINO.App.Workspace;

public static class LinkGroupBrushes
{
    /// <summary>
    /// A value with no arm here, such as a cast integer, falls to None and does not throw.
    /// </summary>
    public static IBrush Get(LinkGroup group) => group switch
    {
        LinkGroup.Red => Red,
        LinkGroup.Green => Green,
        LinkGroup.Blue => Blue,
        LinkGroup.Yellow => Yellow,
        LinkGroup.Orange => Orange,
        LinkGroup.Purple => Purple,
        LinkGroup.Cyan => Cyan,
        LinkGroup.Pink => Pink,
        LinkGroup.Lime => Lime,
        LinkGroup.White => White,
        _ => None
    };

    /// <summary>
    /// Color.Parse reads these hex strings when the type initializes, so one malformed string would
    /// throw there and leave every member of the class unusable.
    /// </summary>
    public static IBrush None { get; } = new SolidColorBrush(Color.Parse("#8A93A3"));
    public static IBrush Red { get; } = new SolidColorBrush(Color.Parse("#EF5350"));
    public static IBrush Green { get; } = new SolidColorBrush(Color.Parse("#66BB6A"));
    public static IBrush Blue { get; } = new SolidColorBrush(Color.Parse("#42A5F5"));
    public static IBrush Yellow { get; } = new SolidColorBrush(Color.Parse("#FFCA28"));
    public static IBrush Orange { get; } = new SolidColorBrush(Color.Parse("#FFA726"));
    public static IBrush Purple { get; } = new SolidColorBrush(Color.Parse("#AB47BC"));
    public static IBrush Cyan { get; } = new SolidColorBrush(Color.Parse("#26C6DA"));
    public static IBrush Pink { get; } = new SolidColorBrush(Color.Parse("#EC407A"));
    public static IBrush Lime { get; } = new SolidColorBrush(Color.Parse("#D4E157"));
    public static IBrush White { get; } = new SolidColorBrush(Color.Parse("#E0E0E0"));
}
