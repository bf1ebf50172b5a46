/*
 * Code-behind for the depth widget's view, which loads its XAML markup and exposes a HeaderHost
 * styled property. The widget host drives its lifecycle: SetState attaches a DepthViewModel as
 * DataContext and then calls Start, while Unbind calls Stop and clears the DataContext. Bind does
 * nothing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

using CYRINO.Contracts.Crypto;

namespace CYRINO.App.Widgets.Depth;

[Widget("Depth",
    nameof(Common.Resources.Widget_Depth_Title),
    nameof(Common.Resources.Widget_Depth_Description),
    nameof(Common.Resources.Widget_Group_DataWatchers),
    "Crypto",
    nameof(Common.Resources.LucideIcon_List),
    Width = 6,
    Height = 6,
    MinWidth = 6,
    MinHeight = 6,
    SettingsType = typeof(DepthSettingsViewModel))]
public partial class DepthView : Activable, IWidgetView
{
    public static readonly StyledProperty<object?> HeaderHostProperty =
        AvaloniaProperty.Register<DepthView, object?>(nameof(HeaderHost));

    public DepthView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public object? HeaderHost
    {
        get => GetValue(HeaderHostProperty);
        set => SetValue(HeaderHostProperty, value);
    }

    void IWidgetView.Bind(IWidgetHost host)
    {
    }

    void IWidgetView.Unbind()
    {
        Stop();
        // SetCurrentValue changes the effective value without replacing any binding or style set
        // on DataContext.
        SetCurrentValue(DataContextProperty, null);
    }

    public void SetState(IWidgetHost host)
    {
        // Any other view model type returns here, leaving DataContext unchanged and Start
        // uncalled.
        if (host.ViewModel is not DepthViewModel vm)
            return;
        SetCurrentValue(DataContextProperty, vm);
        Start();
    }
}
