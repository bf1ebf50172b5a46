using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;

namespace CYRINO.App.Helpers;

/// <summary>
/// Keeps a context menu inside the screen.
/// </summary>
/// <remarks>
/// The popup can be placed before the menu has been measured. Nudging the offset once it has measured asks
/// for a fresh placement pass, and that pass sees the final size. One pixel and back: it must be a real
/// change, else the pass is skipped.
/// </remarks>
public static class ContextMenuHelpers
{
    /// <summary>
    /// Attaches a handler that keeps <paramref name="menu"/> inside the screen when it opens.
    /// </summary>
    /// <param name="menu">The context menu to fit.</param>
    public static void FitPopupOnOpen(ContextMenu menu) =>
        menu.Opened += (_, _) => Dispatcher.UIThread.Post(() => Refit(menu), DispatcherPriority.Background);

    private static void Refit(ContextMenu menu)
    {
        if (menu.Parent as Popup is not { IsOpen: true } popup)
        {
            return;
        }

        // Two assignments with different values force a placement pass; setting the same value
        // alone would be ignored.
        var horizontal = popup.HorizontalOffset;
        popup.HorizontalOffset = horizontal + 1;
        popup.HorizontalOffset = horizontal;
    }
}
