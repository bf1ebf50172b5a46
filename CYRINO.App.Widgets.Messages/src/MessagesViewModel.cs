/*
 * Keeps an observable newest-first list of rows that mirrors the message log. The whole list is
 * rebuilt when the display zone changes, because each row's time text is fixed when the row is
 * made. Later log entries are posted to the UI thread and added at the front, and the list is
 * trimmed to 5000 rows. Clear empties both the log and the list, and Dispose unhooks both event
 * subscriptions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Messages;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Widgets.Messages;

public partial class MessagesViewModel : ViewModelBase, System.IDisposable
{
    private readonly IMessageLogManager _messageLogManager;
    private readonly DisplayTimeStore _displayTime;

    public ObservableCollection<MessageRowViewModel> Messages { get; } = [];

    public MessagesViewModel(IMessageLogManager messageLogManager, DisplayTimeStore displayTime)
    {
        _messageLogManager = messageLogManager;
        _displayTime = displayTime;

        ShowAll();

        displayTime.ZoneChanged += ShowAll;
        messageLogManager.MessageAdded += OnMessageAdded;
    }

    [RelayCommand]
    private void Clear()
    {
        _messageLogManager.Clear();
        Messages.Clear();
    }

    /// <summary>Text for the selected rows, in display order, ready for the clipboard.</summary>
    public string? GetCopyText(IEnumerable<MessageRowViewModel> selected)
    {
        // A set gives fast membership checks and collapses duplicate selections.
        HashSet<MessageRowViewModel> set = selected.ToHashSet();
        if (set.Count == 0) return null;

        // Walking Messages rather than the selection keeps display order, so picking rows 3 then 1
        // yields row 1's line before row 3's.
        return MessageHelpers.JoinCopyLines(Messages.Where(set.Contains).Select(x => x.CopyLine));
    }

    public void Dispose()
    {
        _displayTime.ZoneChanged -= ShowAll;
        _messageLogManager.MessageAdded -= OnMessageAdded;
        System.GC.SuppressFinalize(this);
    }

    // Events may arrive on background threads; the collection belongs to the UI thread.
    private void OnMessageAdded(MessageDto message)
    {
        Dispatcher.UIThread.Post(() =>
        {
            Messages.Insert(0, ToRow(message));
            // At the cap, each insert pushes the count to 5001 and drops the oldest row at the
            // end.
            while (Messages.Count > 5000)
                Messages.RemoveAt(Messages.Count - 1);
        });
    }

    private void ShowAll()
    {
        Messages.Clear();
        // Reversed to match OnMessageAdded's insert-at-front order, so the log's last item lands
        // at index 0.
        foreach (MessageDto message in _messageLogManager.GetAll().Reverse())
            Messages.Add(ToRow(message));
    }

    private MessageRowViewModel ToRow(MessageDto message)
    {
        return new MessageRowViewModel(message, _displayTime.Format(message.Time, "HH:mm:ss"));
    }
}
