/*
 * Asks the user to confirm deleting a clicked tag, then runs the view model's delete command.
 */
using Avalonia.Controls;
using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.Community;

public partial class CommunityView : UserControl
{
    private async void DeleteTagClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (_viewModel is not { } vm) return;
        // The tag comes from the clicked control's DataContext; with no hosting window or if the
        // command refuses the item, no dialog is shown.
        if (sender is Control { DataContext: CommunityTagItemViewModel item } &&
            TopLevel.GetTopLevel(this) is Window window &&
            vm.DeleteTagCommand.CanExecute(item))
        {
            var ok = await ConfirmDialog.ShowAsync(window,
                "Delete tag", $"Delete the tag “{item.Tag.Name}”?",
                "Only a tag no community has can be deleted. This can't be undone.",
                "Delete tag");
            // The item may leave TagItems while the dialog is open, so it is checked again.
            if (ok && vm.TagItems.Contains(item))
                await vm.DeleteTagCommand.ExecuteAsync(item);
        }
    }
}
