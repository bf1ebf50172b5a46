/*
 * Mirrors the broker's account list into a bindable collection and keeps one account selected. The
 * constructor applies the current connection status once, then re-applies each later status on the
 * UI thread. Each non-null selection is written to settings, and that saved account is preferred
 * whenever the list is rebuilt.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Stores;

public partial class AccountStore : ObservableObject
{
    public ObservableCollection<string> Accounts { get; } = [];

    [ObservableProperty]
    private string? _selectedAccount;

    private readonly ISettingsManager _settingsManager;

    public AccountStore(
        IConnectionManager connectionManager,
        ISettingsManager settingsManager)
    {
        _settingsManager = settingsManager;

        Apply(connectionManager.Status);

        // Apply is posted to the dispatcher so Accounts and SelectedAccount are only changed on
        // the UI thread, whatever thread raises the event.
        connectionManager.StatusChanged += status
            => Dispatcher.UIThread.Post(() => Apply(status));
    }

    partial void OnSelectedAccountChanged(string? value)
    {
        // A null selection, as with an empty account list, is not saved, so the previously stored
        // account stays.
        if (value is not null)
            _settingsManager.SaveSelectedAccount(value);
    }

    // Falls back to the saved selection while none is selected.
    public string? SnapshotAccount => SelectedAccount ?? _settingsManager.GetSelectedAccount();

    // The account list only changes when its contents do, and the selection
    // always settles on an account the broker still reports.
    private void Apply(ConnectionStatusDto status)
    {
        // Statuses other than Connected leave the last list and selection in place, and an
        // identical list is skipped so bindings see no Clear/Add churn.
        if (status.State != ConnectionState.Connected
            || Accounts.SequenceEqual(status.Accounts))
            return;

        Accounts.Clear();

        foreach (var account in status.Accounts)
            Accounts.Add(account);

        var remembered = _settingsManager.GetSelectedAccount();

        // Example: saved "B" with list [A, B] selects B; saved "C" selects A, which is then saved;
        // an empty list selects null.
        SelectedAccount = remembered is not null && Accounts.Contains(remembered)
            ? remembered
            : Accounts.FirstOrDefault();
    }
}
