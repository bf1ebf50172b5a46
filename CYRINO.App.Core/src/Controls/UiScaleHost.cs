/*
 * Scales its content by the global UiScale factor through a layout transform, following changes
 * only while attached to the visual tree.
 */
using Avalonia.Controls;
using Avalonia.Media;
using CYRINO.App.Helpers;

namespace CYRINO.App.Controls;

public class UiScaleHost : LayoutTransformControl
{
    protected override Type StyleKeyOverride => typeof(LayoutTransformControl);

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        UiScale.Changed += Apply;
        Apply();
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        UiScale.Changed -= Apply;
        base.OnDetachedFromVisualTree(e);
    }

    void Apply()
    {
        var scale = UiScale.Factor;
        // A factor of exactly 1.0 clears the transform rather than applying an identity scale.
        LayoutTransform = scale.Equals(1.0) ? null : new ScaleTransform(scale, scale);
    }
}
