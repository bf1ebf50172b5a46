using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace CYRINO.App.Controls;

/// <summary>A one-pixel horizontal rule between sections.</summary>
public class HDivider : Border
{
    public HDivider() { Height = 1; Background = new SolidColorBrush(Colors.Gray, 0.35); }
}

/// <summary>A one-pixel vertical rule on the left edge of its cell.</summary>
public class VDivider : Border
{
    public VDivider() { Width = 1; HorizontalAlignment = HorizontalAlignment.Left; Background = new SolidColorBrush(Colors.Gray, 0.35); }
}
