using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Exceptions;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Ctrader;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Contracts.Requests.Ctrader;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.CtraderLogin
{
    /// <summary>One account the picker offers, with a readable label for it.</summary>
    public sealed record CtraderAccountItem(CtraderAccountDto Account)
    {
        /// <summary>The account's role, balance and the broker it is with.</summary>
        public string Label { get; } = CtraderAuthHelpers.Describe(Account);
    }

    /// <summary>The wizard behind the cTrader app's sign-in button.</summary>
    public partial class CtraderLoginViewModel : ViewModelBase
    {
        private readonly ICtraderLoginManager _loginManager;
        private readonly IConnectionManager _connectionManager;
        private readonly ILogger<CtraderLoginViewModel> _logger;
        private readonly long _lastAccountId;

        /// <summary>
        /// What the window says when this build cannot sign in.
        /// </summary>
        public const string UnavailableText =
            "cTrader sign-in isn't available in this build. To sign in anyway, " +
            "enter your own Open API app in Settings → Connection → cTrader → Use your own Open API app.";

        /// <summary>Opens the consent page in the OS browser; the host wires this.</summary>
        public Func<Uri, Task>? OpenBrowser { get; set; }

        /// <summary>Raised once the sign-in has finished — the app closes the window.</summary>
        public event Action? Done;

        /// <summary>The cTrader accounts the signed-in trader can trade with.</summary>
        public ObservableCollection<CtraderAccountItem> Accounts { get; } = new();

        public CtraderLoginViewModel(
            ICtraderLoginManager loginManager,
            IConnectionManager connectionManager,
            ILogger<CtraderLoginViewModel> logger)
        {
            _loginManager = loginManager;
            _connectionManager = connectionManager;
            _logger = logger;

            // Status is read once; IsAppConfigured is get-only, so it stays fixed for the life of
            // this window.
            var status = loginManager.GetStatus();
            IsAppConfigured = status.IsAppConfigured;
            IsSignedIn = status.IsSignedIn;
            AllowTrading = status.CanTrade;
            _lastAccountId = status.LastAccountId;
        }

        /// <summary>False when there is no Open API app at all — the product one isn't fitted and
        /// the trader hasn't entered their own — so the window can say so instead of offering here.</summary>
        public bool IsAppConfigured { get; }

        /// <summary>What the window says when there is no Open API app.</summary>
        public string AppMissingText => UnavailableText;

        /// <summary>
        /// All three commands check IsBusy, so they re-evaluate whenever it toggles.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SignInCommand), nameof(ConnectCommand), nameof(SignOutCommand))]
        private bool _isBusy;

        /// <summary>
        /// SignInText depends on IsSignedIn, so the button label updates whenever sign-in state
        /// flips.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(SignInText))]
        private bool _isSignedIn;

        [ObservableProperty]
        private bool _allowTrading;

        [ObservableProperty]
        private string? _message;

        [ObservableProperty]
        private string? _errorMessage;

        /// <summary>True when the grant came back with at least one account behind it.</summary>
        public bool HasAccounts => Accounts.Count > 0;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
        private CtraderAccountItem? _selectedAccount;

        /// <summary>The button's text, which changes once there is a grant to throw away.</summary>
        public string SignInText => IsSignedIn ? "Sign in again with cTrader" : "Sign in with cTrader";

        /// <summary>
        /// Loads the accounts behind an existing grant, without opening a browser.
        /// A no-op with no grant: a signed-out trader is meant to see the sign-in
        /// button, not a sad copy of it.
        /// </summary>
        public async Task LoadAsync()
        {
            // Without an app or a grant there is nothing to list, and this must not fall through
            // to a browser flow.
            if (!IsAppConfigured || !IsSignedIn)
            {
                return;
            }

            await RunAsync(async () =>
            {
                var accounts = await _loginManager.GetAccountsAsync();
                SetAccounts(accounts);
            });
        }

        /// <summary>
        /// Requires a configured app, so the button stays disabled when the window shows the
        /// unavailable text.
        /// </summary>
        private bool CanSignIn => IsAppConfigured && !IsBusy;

        [RelayCommand(CanExecute = nameof(CanSignIn))]
        private Task SignInAsync()
            => RunAsync(async () =>
            {
                // Say this *before* the browser opens — the whole point of the note is that the
                // trader can see what to expect before a screen has already appeared on top of it.
                Message = "Sign in in your browser and tick the accounts to share…";

                var accounts = await _loginManager.SignInAsync(
                    new CtraderSignInRequest { AllowTrading = AllowTrading },
                    uri => OpenBrowser?.Invoke(uri) ?? Task.CompletedTask);

                // Set only after SignInAsync returns; a failure leaves the previous signed-in
                // state as it was.
                IsSignedIn = true;
                SetAccounts(accounts);
            });

        private bool CanConnect => SelectedAccount is not null && !IsBusy;

        [RelayCommand(CanExecute = nameof(CanConnect))]
        private Task ConnectAsync()
            => RunAsync(async () =>
            {
                // Snapshot of the selection, so a change in the picker during the await cannot
                // swap the account halfway through.
                var selected = SelectedAccount;
                if (selected is null)
                {
                    return;
                }

                Message = $"Connecting to {selected.Label}…";

                // Any state other than Disconnected is torn down first, so switching accounts
                // never stacks a second connection on the first.
                if (_connectionManager.Status.State != ConnectionState.Disconnected)
                {
                    await _connectionManager.DisconnectAsync();
                }

                await _connectionManager.ConnectAsync(
                    BrokerConnectRequest.ForCtrader(selected.Account.AccountId, selected.Account.IsLive));

                // ConnectAsync finishing does not by itself mean success; the status is read back,
                // and only Connected closes the window.
                if (_connectionManager.Status is { State: ConnectionState.Connected })
                {
                    Done?.Invoke();
                }
                else
                {
                    // Falls back to a generic text when the manager reports no error of its own.
                    ErrorMessage = _connectionManager.Status.Error ?? "The connection failed.";
                }
            });

        private bool CanSignOut => IsSignedIn && !IsBusy;

        /// <summary>
        /// Forgets the grant on this computer. Revoking it on cTrader's side is a
        /// separate step the trader already knows — it lives next to the
        /// application in their cTrader ID's settings.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanSignOut))]
        private void SignOut()
        {
            _loginManager.SignOut();
            IsSignedIn = false;
            Accounts.Clear();
            // Same reason as in SetAccounts: clearing the list does not notify HasAccounts on its
            // own.
            OnPropertyChanged(nameof(HasAccounts));
            Message = "Signed out. The grant itself is revoked in your cTrader ID's settings.";
        }

        private void SetAccounts(IReadOnlyList<CtraderAccountDto> accounts)
        {
            Accounts.Clear();
            foreach (var account in accounts)
            {
                Accounts.Add(new CtraderAccountItem(account));
            }
            // Accounts is an observable collection, but HasAccounts is a computed property, so it
            // has to be raised by hand after every change to the list.
            OnPropertyChanged(nameof(HasAccounts));

            // Reselects the account used last time when the grant still shares it; otherwise the
            // first account, or null when the list is empty, which keeps Connect disabled.
            SelectedAccount = Accounts.FirstOrDefault(x => x.Account.AccountId == _lastAccountId)
                              ?? Accounts.FirstOrDefault();

            Message = Accounts.Count == 0
                ? "No account was shared. Sign in again and tick the accounts to share."
                : null;
        }

        /// <summary>
        /// Every command goes through here so the busy flag, which disables all three commands, is
        /// always cleared in finally even when the action throws. ErrorMessage is reset first so a
        /// stale failure never sits next to a new attempt.
        /// </summary>
        private async Task RunAsync(Func<Task> action)
        {
            IsBusy = true;
            ErrorMessage = null;
            try
            {
                await action();
            }
            catch (DrabeTiaBadRequestException ex)
            {
                LogHelpers.LogCaught(_logger, ex, LogLevel.Information);
                // Raises for humans read fine as they stand ; anything raw is mapped to one.
                Message = null;
                ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
                // Clearing the progress note keeps "Connecting…" or the browser hint from
                // lingering beside the error.
                Message = null;
                ErrorMessage = ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
