/*
 * Mirrors the alarm manager's pending fired alerts as popup cards, newest first. Refresh rebuilds
 * the whole card list and the title from the manager's current snapshot, once at construction and
 * again after each Changed event, which is first posted to the UI thread. The dismiss commands
 * only forward to the manager, and the cards change only when a later Refresh runs. Dispose
 * detaches the Changed handler.
 */
using System;
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Widgets.PriceAlerts;

/// <summary>
/// The fired-alert popup: one card per fired alert.
/// </summary>
public partial class PriceAlertPopupViewModel : ViewModelBase, IDisposable
{
    private readonly IPriceAlertAlarmManager _alarmManager;
    private readonly DisplayTimeStore _displayTime;

    /// <summary>The fired alerts, newest first.</summary>
    public ObservableCollection<PriceAlertPopupItem> Alerts { get; } = [];

    [ObservableProperty]
    public partial string Title { get; set; } = "Price alert";

    [ObservableProperty]
    public partial bool HasSeveral { get; set; }

    public PriceAlertPopupViewModel(
        IPriceAlertAlarmManager alarmManager,
        DisplayTimeStore displayTime)
    {
        _alarmManager = alarmManager;
        _displayTime = displayTime;

        // Fills the cards right away; subscribing afterwards means only later changes go through
        // the UI-thread post.
        Refresh();
        alarmManager.Changed += OnChanged;
    }

    [RelayCommand]
    private void Dismiss(PriceAlertPopupItem item) => _alarmManager.Dismiss(item.Id);

    [RelayCommand]
    private void DismissAll() => _alarmManager.DismissAll();

    public void Dispose()
    {
        _alarmManager.Changed -= OnChanged;
        GC.SuppressFinalize(this);
    }

    /// <summary>Called by the manager on some background thread; hop to the UI thread.</summary>
    private void OnChanged() => Dispatcher.UIThread.Post(Refresh);

    private void Refresh()
    {
        var pending = _alarmManager.GetPending();

        Alerts.Clear();
        // Walks the pending list backwards so its last entry becomes the first card, e.g. pending
        // [A, B, C] gives cards C, B, A.
        for (var i = pending.Count - 1; i >= 0; i--)
        {
            var alert = pending[i];
            // A missing trigger price gives a null line, a blank note becomes null and other notes
            // are trimmed, and a missing trigger time gives an empty string.
            Alerts.Add(new PriceAlertPopupItem(
                alert.Id,
                ContractHelpers.GetDisplayName(alert.Contract),
                PriceAlertHelpers.GetDescription(alert.Condition, alert.Price),
                alert.TriggerPrice is { } price ? "Last " + PriceAlertHelpers.FormatPrice(price) : null,
                string.IsNullOrWhiteSpace(alert.Note) ? null : alert.Note.Trim(),
                alert.TriggeredAt is { } at ? _displayTime.FormatDayTime(at, "HH:mm:ss", "d MMM HH:mm", (string?)null) : ""));
        }

        HasSeveral = pending.Count > 1;
        // e.g. 3 pending gives "3 price alerts"; 0 or 1 keep the singular title.
        Title = pending.Count > 1 ? $"{pending.Count} price alerts" : "Price alert";
    }
}
