using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System.Collections.Specialized;
using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.Community;

/// <summary>
/// The chat pane: the message list and a composer.
/// New messages arriving at the end scroll the list to the latest message;
/// reading back in a community doesn't get interrupted by replies coming in.
/// </summary>
public partial class CommunityView : UserControl
{
	private CommunityViewModel? _viewModel;

	public CommunityView()
	{
		InitializeComponent();
	}

	protected override void OnDataContextChanged(EventArgs e)
	{
		base.OnDataContextChanged(e);

		if (_viewModel is not null)
		{
			// Detach from the previous view model first, or its collection keeps raising scrolls
			// into this view.
			_viewModel.Messages.CollectionChanged -= OnMessagesChanged;
		}
		_viewModel = DataContext as CommunityViewModel;
		if (_viewModel is not null)
		{
			_viewModel.Messages.CollectionChanged += OnMessagesChanged;
		}
	}

	/// <summary>Scrolls to the newest message after an add that reached the end
	/// of the list.</summary>
	private void OnMessagesChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// New messages land at the end of the list, so only an add that
		// reached the latest one is worth scrolling for — reading back in a
		// busy community doesn't get interrupted.
		if (e.Action != NotifyCollectionChangedAction.Add ||
			sender is not IList<CommunityMessageRowViewModel> rows ||
			e.NewStartingIndex + (e.NewItems?.Count ?? 1) < rows.Count ||
			ChatScroll.Offset.Y < ChatScroll.Extent.Height - ChatScroll.Viewport.Height)
		{
			return;
		}
		// Posted at Background priority so the new row is laid out before scrolling; scrolling
		// right away would stop short of it.
		Dispatcher.UIThread.Post(() => ChatScroll.ScrollToEnd(), DispatcherPriority.Background);
	}

	/// <summary>Confirms before hard-deleting — the rows under a community go
	/// with it, which the member can't undo and other members feel.</summary>
	private async void OnDeleteClick(object? sender, RoutedEventArgs e)
	{
		// Captured before awaiting, because the DataContext can change while the dialog is open.
		var viewModel = _viewModel;
		// Without a selection or a hosting Window there's nothing to confirm, so the click does
		// nothing.
		if (viewModel?.Selected is not { } community ||
			TopLevel.GetTopLevel(this) is not Window owner)
		{
			return;
		}

		var confirmed = await ConfirmDialog.ShowAsync(
			owner,
			"Delete community",
			$"Delete “{community.Name}”?",
			"Its messages and members go with it, for everyone. This can't be undone.",
			"Delete community");
		// The dialog is awaited, so the selection may have moved meanwhile; delete only if the
		// confirmed community is still selected.
		if (confirmed && ReferenceEquals(viewModel.Selected, community))
		{
			await viewModel.DeleteCommand.ExecuteAsync(null);
		}
	}
}
