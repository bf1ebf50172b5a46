using Avalonia.Controls;

namespace CYRINO.App.Workspace;

/// Top-level hook for whole-frame fullscreen (the widget at real size +
/// scrollable).
public interface IFullscreenHost
{
    /// <summary>
    /// The frame is shown at its real size inside a scrollable host, not scaled to fit.
    /// </summary>
    void ShowFullscreen(Control frame);
}
