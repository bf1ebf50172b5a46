/*
 * Settings item that shows an account manager's connection status and watched handles. The user
 * can connect with a pasted token or through a login callback, disconnect, and add or remove
 * handles. Each Changed event from the manager is posted to the UI thread, where Refresh re-reads
 * the status and rebuilds every row. Token connect and add share IsBusy, which disables the
 * token-connect, add and disconnect commands while either runs; their failures are logged and
 * shown in ErrorText rather than rethrown. The running login's cancellation source sits in _login
 * so CancelLogin and Dispose can cancel it.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.X;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Settings;

/// <summary>
/// Configures the "X" provider account: connecting (paste the <c>auth_token</c> cookie or the login window)
/// plus the one or more watched handles.
/// </summary>
public partial class XAccountsSettingViewModel : SettingItemViewModel, IDisposable
{
    private readonly IXAccountManager _accountManager;
    private readonly DisplayTimeStore _displayTime;
    private readonly ILogger _logger;
    /// <summary>
    /// Non-null only while ConnectWithLoginAsync is running, so CancelLogin and Dispose do nothing
    /// at other times.
    /// </summary>
    private CancellationTokenSource? _login;

    /// <summary>The watched accounts.</summary>
    public ObservableCollection<XAccountRowViewModel> Accounts { get; } = [];

    /// <summary>
    /// Each change re-evaluates CanAct for the three listed commands, which is what disables them
    /// during an operation.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectWithTokenCommand))]
    [NotifyCanExecuteChangedFor(nameof(AddAccountCommand))]
    [NotifyCanExecuteChangedFor(nameof(DisconnectCommand))]
    public partial bool IsBusy { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    public partial string? ErrorText { get; set; }

    public bool HasError => !string.IsNullOrEmpty(ErrorText);

    [ObservableProperty]
    public partial string? AuthTokenText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string? HandleText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string StatusText { get; set; } = "";

    [ObservableProperty]
    public partial bool IsConnected { get; set; }

    [ObservableProperty]
    public partial bool IsHealthy { get; set; }

    /// <summary>True while connected but the connection is not healthy.</summary>
    [ObservableProperty]
    public partial bool IsProblem { get; set; }

    /// <summary>Whether the login window is being shown.</summary>
    [ObservableProperty]
    public partial bool IsLoggingIn { get; set; }

    /// <summary>Whether the login window is available.</summary>
    public bool CanUseLoginWindow { get; init; } = true;

    public XAccountsSettingViewModel(
        IXAccountManager accountManager,
        DisplayTimeStore displayTime,
        ILogger logger,
        string title,
        string? description = null,
        string? keywords = null)
        : base(title, description, keywords)
    {
        _accountManager = accountManager;
        _displayTime = displayTime;
        _logger = logger;

        // Subscribing before the first Refresh means a change raised meanwhile still queues a
        // later rebuild instead of being missed.
        accountManager.Changed += OnChanged;
        Refresh();
    }

    public bool HasAccounts => Accounts.Count > 0;

    /// <summary>
    /// Logs in through the login window, then connects with the <c>auth_token</c> and <c>ct0</c>
    /// the window captured. Returns when that has finished.
    /// </summary>
    public async Task ConnectWithLoginAsync(Func<ILogger, CancellationToken, Task<XSessionDto?>> login)
    {
        IsBusy = true;
        ErrorText = null;

        // The using disposes the source only after the finally block has cleared _login, so
        // CancelLogin never reaches a disposed source.
        using var cancel = new CancellationTokenSource();
        _login = cancel;
        IsLoggingIn = true;

        try
        {
            var session = await login(_logger, cancel.Token);
            // A null session is reported as an error, and no connect is attempted; the finally
            // block still resets the flags.
            if (session is null)
            {
                ErrorText = "The login window was closed before logging in.";
                return;
            }

            await _accountManager.ConnectAsync(new ConnectXRequest { AuthToken = session.AuthToken, Ct0 = session.Ct0 });
        }
        catch (Exception ex)
        {
            // Every exception, cancellation included, is logged and turned into ErrorText, so the
            // awaiting caller does not see it.
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
            ErrorText = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            _login = null;
            IsLoggingIn = false;
            IsBusy = false;
        }
    }

    public void Dispose()
    {
        _accountManager.Changed -= OnChanged;
        // Cancels a login still in progress so the login callback's token is signalled.
        _login?.Cancel();
    }

    [RelayCommand]
    private void CancelLogin() => _login?.Cancel();

    [RelayCommand(CanExecute = nameof(CanAct))]
    private async Task ConnectWithTokenAsync()
    {
        IsBusy = true;
        ErrorText = null;
        try
        {
            await _accountManager.ConnectAsync(new ConnectXRequest { AuthToken = AuthTokenText });
            // Cleared only after a successful connect, so a failed token stays in the box for
            // correction.
            AuthTokenText = string.Empty;
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
            ErrorText = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanAct))]
    private void Disconnect()
    {
        ErrorText = null;
        _accountManager.Disconnect();
    }

    [RelayCommand(CanExecute = nameof(CanAct))]
    private async Task AddAccountAsync()
    {
        // Blank input returns without setting IsBusy or clearing an earlier error.
        if (string.IsNullOrWhiteSpace(HandleText))
            return;

        IsBusy = true;
        ErrorText = null;
        try
        {
            await _accountManager.AddAccountAsync(new AddXAccountRequest { Handle = HandleText });
            HandleText = string.Empty;
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
            ErrorText = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanAct() => !IsBusy;

    /// <summary>Called by the manager on some background thread; hop to the UI thread.</summary>
    private void OnChanged() => Dispatcher.UIThread.Post(Refresh);

    private void Refresh()
    {
        var status = _accountManager.GetStatus();
        // Connected states use the helper's description, with times formatted by FormatTime;
        // otherwise a fixed prompt is shown.
        StatusText = status.IsConnected ? XHelpers.DescribeStatus(status, FormatTime) : "Not connected: log in with Connect X…, or paste the auth_token cookie.";
        IsConnected = status.IsConnected;
        IsHealthy = status.State == XConnectionState.Connected;
        // e.g. IsConnected true with any state other than Connected sets IsProblem; disconnected
        // is never a problem.
        IsProblem = status.IsConnected && !IsHealthy;

        Accounts.Clear();
        foreach (var account in _accountManager.GetAccounts())
            Accounts.Add(new XAccountRowViewModel(
                account,
                XHelpers.DescribeAccount(account, FormatTime) ?? (account.LastReadAt is { } time ? "Read at " + FormatTime(time) : status.IsConnected ? "Not read yet (read while a News widget shows it)" : "Not read (X isn't connected)"),
                account.State is not XAccountState.Active and not XAccountState.Paused,
                () => _accountManager.RemoveAccount(account.ScreenName)));

        // HasAccounts is computed from Accounts, so its change is announced by hand after the
        // rebuild.
        OnPropertyChanged(nameof(HasAccounts));
    }

    /// <summary>
    /// Hands three format strings to the display-time store, which picks the one that applies.
    /// </summary>
    private string FormatTime(DateTimeOffset time) => _displayTime.FormatDayTime(time, "HH:mm", "MMM dd HH:mm", "MMM dd yyyy HH:mm");
}

/// <summary>One row in the account list.</summary>
public partial class XAccountRowViewModel : ObservableObject
{
    /// <summary>
    /// Callback supplied by the settings view model, so the row needs no reference to the manager.
    /// </summary>
    private readonly Action _remove;

    public XAccountRowViewModel(XAccountDto account, string statusText, bool isProblem, Action remove)
    {
        _remove = remove;
        ProviderCode = account.ProviderCode;
        Name = account.Name;
        StatusText = statusText;
        IsProblem = isProblem;
    }

    public string ProviderCode { get; }
    public string Name { get; }
    public string StatusText { get; }
    public bool IsProblem { get; }

    [RelayCommand]
    private void Remove() => _remove();
}
