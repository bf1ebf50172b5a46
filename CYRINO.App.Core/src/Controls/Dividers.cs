using Avalonia.Controls;
using Avalonia.Layout;

namespace CYRINO.App.Controls;

/// <summary>A one-pixel horizontal rule in the panel stroke colour.</summary>
public class HDivider : Border
{
    public HDivider()
    {
        Height = 1;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        Bind(BackgroundProperty, this.GetResourceObservable("PanelStroke"));
    }

    protected override Type StyleKeyOverride => typeof(Border);
}

/// <summary>A one-pixel vertical rule in the panel stroke colour, at the left of its cell.</summary>
public class VDivider : Border
{
    public VDivider()
    {
        Width = 1;
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Stretch;
        Bind(BackgroundProperty, this.GetResourceObservable("PanelStroke"));
    }

    protected override Type StyleKeyOverride => typeof(Border);
}
