/*
 * Builds this user control's visual tree from its paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CYRINO.App.Widgets.Community;

public partial class CommunityView : UserControl
{
    /// <summary>
    /// Without this load, the control would have no XAML content.
    /// </summary>
    public CommunityView() { AvaloniaXamlLoader.Load(this); }
}
