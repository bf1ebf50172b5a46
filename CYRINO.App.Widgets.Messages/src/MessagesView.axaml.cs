/*
 * Code-behind for a grid of message rows that sends Ctrl+C and the context menu's Copy item down
 * one copy path. That path asks the view model for text and writes it to the window's clipboard. A
 * right-click first moves the selection onto the clicked row, and the menu's Copy item is enabled
 * only while something is selected.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace CYRINO.App.Widgets.Messages;

public partial class MessagesView : UserControl
{
    public MessagesView()
    {
        InitializeComponent();

        // With handledEventsToo false, only bubbling events that no earlier handler marked handled
        // reach these two handlers.
        Grid.AddHandler(PointerPressedEvent, OnGridPointerPressed, RoutingStrategies.Bubble, handledEventsToo: false);
        Grid.AddHandler(KeyDownEvent, OnGridKeyDown, RoutingStrategies.Bubble, handledEventsToo: false);
    }

    // Right-click selects the row under the cursor first, so the context menu's Copy acts on
    // what was clicked rather than whatever stale selection existed.
    private void OnGridPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        PointerPoint point = e.GetCurrentPoint(Grid);
        if (!point.Properties.IsRightButtonPressed) return;

        if (e.Source is Avalonia.Visual visual
            && visual.FindAncestorOfType<DataGridRow>(includeSelf: true) is { DataContext: MessageRowViewModel row }
            && !Grid.SelectedItems.Contains(row))
        {
            Grid.SelectedItem = row;
        }
    }

    private async void OnGridKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.C || !e.KeyModifiers.HasFlag(KeyModifiers.Control)) return;
        // Marked handled before the await, so the key press stops here and the grid does not go on
        // to process it.
        e.Handled = true;
        await CopySelectedAsync();
    }

    private void OnMenuOpening(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        CopyItem.IsEnabled = Grid.SelectedItems.Count > 0;
    }

    private async void OnCopyClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await CopySelectedAsync();
    }

    private async System.Threading.Tasks.Task CopySelectedAsync()
    {
        if (DataContext is not MessagesViewModel viewModel) return;
        // A null result means no rows were selected, and the clipboard is then left untouched.
        if (viewModel.GetCopyText(Grid.SelectedItems.OfType<MessageRowViewModel>()) is not { } text) return;

        // With no top-level window, such as when the control is detached, nothing is copied.
        IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard is not null) await clipboard.SetTextAsync(text);
    }
}
