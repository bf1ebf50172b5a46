/*
 * Drives a settings panel for signing in and out of a trading account and for storing a custom
 * client ID, secret and redirect port, all through an optional login manager. The constructor
 * prefills the stored app details and then calls Refresh, which rereads the manager's status and
 * derives every flag and status string from it. Sign-in, sign-out and save each end with Refresh,
 * so the panel follows the manager rather than keeping its own copy of the state. Sign-in and save
 * failures are logged and shown through ErrorText instead of being thrown. Without a manager the
 * panel shows as unavailable and saving does nothing.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Ctrader;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Ctrader;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CYRINO.App.Widgets.Settings;

/// <summary>The cTrader panel: sign in, sign out, and optionally use your own Open API app.</summary>
public partial class CtraderSettingViewModel : SettingItemViewModel
{
    /// <summary>
    /// Null means there is no login manager; every use goes through ?. or a null check, so the
    /// panel stays unavailable and Save returns false.
    /// </summary>
    private readonly ICtraderLoginManager? _loginManager;
    private readonly ILogger _logger;

    /// <summary>Shown when this build has no cTrader application to sign in with.</summary>
    public const string UnavailableText = "cTrader sign-in isn't available in this build. To sign in, enter your own Open API app under \"Use your own Open API app\" below.";

    public CtraderSettingViewModel(ICtraderLoginManager? loginManager, ILogger logger, string title, string? description = null, string? keywords = null)
        : base(title, description, keywords)
    {
        _loginManager = loginManager;
        _logger = logger;

        // Only prefills the form; with no stored app the fields keep their empty defaults and
        // RedirectPort stays null.
        var app = loginManager?.GetOwnApp();
        if (app != null)
        {
            ClientId = app.ClientId;
            ClientSecret = app.ClientSecret;
            RedirectPort = app.RedirectPort;
        }

        // Runs last so the flags and texts match the manager's status when the panel first shows.
        Refresh();
    }

    /// <summary>
    /// The bounds and RedirectPort are decimal so they bind to a numeric input; Save converts the
    /// port to int.
    /// </summary>
    public decimal MinRedirectPort => 1024;

    public decimal MaxRedirectPort => 65535;

    /// <summary>
    /// Placeholder text only; RedirectPort stays null until the user types a value.
    /// </summary>
    public string RedirectPortPlaceholder => 5389.ToString();

    [ObservableProperty] private string _statusText = string.Empty;

    /// <summary>
    /// Changing this re-evaluates SignOutCommand, whose CanExecute is IsSignedIn.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SignOutCommand))]
    private bool _isSignedIn;

    [ObservableProperty]
    private bool _isAvailable;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ClearOwnAppCommand))]
    private bool _usesOwnApp;

    [ObservableProperty] private string? _ownAppStatus = string.Empty;
    [ObservableProperty] private string? _clientId = string.Empty;
    [ObservableProperty] private string? _clientSecret = string.Empty;
    [ObservableProperty] private decimal? _redirectPort;
    [ObservableProperty] private string? _ownAppMessage;

    /// <summary>An error from the last action, shown in red; cleared when an action starts.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string? _errorText;

    public bool HasError => !string.IsNullOrEmpty(ErrorText);

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "A failed sign-in must not escape the UI")]
    public async Task SignInAsync(Func<Task> showLogin)
    {
        ErrorText = null;
        try
        {
            // The caller supplies the login UI; this method only clears the old error, reports a
            // failure and refreshes.
            await showLogin();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // A failed sign-in is logged at Warning, while a rejected save is logged at
            // Information.
            _logger.LogCaught(ex, LogLevel.Warning);
            ErrorText = ex.ToUserMessage();
        }

        // Runs on success and failure alike, so the status shows whatever the manager now reports.
        Refresh();
    }

    [RelayCommand(CanExecute = nameof(IsSignedIn))]
    private void SignOut()
    {
        _loginManager?.SignOut();
        Refresh();
        // Cleared after Refresh so an old save message does not stay beside the signed-out status.
        OwnAppMessage = null;
        ErrorText = null;
    }

    [RelayCommand]
    private void SaveOwnApp() => Save(ClientId, ClientSecret, RedirectPort);

    [RelayCommand(CanExecute = nameof(UsesOwnApp))]
    private void ClearOwnApp()
    {
        // Passing all nulls asks the manager to drop the custom app; the fields are wiped only if
        // that succeeded, so a failure leaves the user's entries in place.
        if (Save(null, null, null))
        {
            ClientId = string.Empty;
            ClientSecret = string.Empty;
            RedirectPort = null;
        }
    }

    /// <summary>Saves the app details and returns whether they were accepted.</summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "A failed save must not escape the UI")]
    private bool Save(string? clientId, string? clientSecret, decimal? redirectPort)
    {
        if (_loginManager == null)
            return false;

        ErrorText = null;
        OwnAppMessage = null;

        // Taken before saving so the message can tell whether the save ended the session.
        var wasSignedIn = IsSignedIn;
        try
        {
            // The cast drops any fraction, so 5389.7 becomes 5389; a null port stays null.
            _loginManager.SaveOwnApp(new SaveCtraderOwnAppRequest
            {
                ClientId = clientId,
                ClientSecret = clientSecret,
                RedirectPort = redirectPort.HasValue ? (int)redirectPort.Value : null,
            });
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            _logger.LogCaught(ex, LogLevel.Information);
            ErrorText = ex.ToUserMessage();
            return false;
        }

        Refresh();
        // Example: with a custom app saved while signed in, after which the manager reports signed
        // out, the text is "Saved: cTrader signs in with your own app. Sign in again with
        // cTrader."
        OwnAppMessage = (UsesOwnApp
                            ? "Saved: cTrader signs in with your own app."
                            : IsAvailable
                                ? "Cleared: cTrader signs in with the built-in app."
                                : "Cleared.")
                        + (wasSignedIn && !IsSignedIn ? " Sign in again with cTrader." : string.Empty);
        return true;
    }

    public void Refresh()
    {
        var status = _loginManager?.GetStatus();
        IsAvailable = status?.IsAppConfigured ?? false;
        IsSignedIn = status?.IsSignedIn ?? false;
        UsesOwnApp = status?.UsesOwnApp ?? false;

        // status is non-null past the first branch, because a null status makes IsAvailable false.
        StatusText = !IsAvailable
            ? UnavailableText
            : !IsSignedIn
                ? "Not signed in."
                : status!.CanTrade
                    ? "Signed in with cTrader, trading allowed."
                    : "Signed in with cTrader, view only.";

        // Empty when the built-in app is in use.
        OwnAppStatus = UsesOwnApp ? "Your own Open API app is used instead of the built-in one." : string.Empty;
    }
}
