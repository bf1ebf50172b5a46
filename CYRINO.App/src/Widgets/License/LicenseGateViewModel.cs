/*
 * Runs a license gate screen through the steps held in Step: checking, offline, log-in, account
 * creation, code verification, no license and failure. Every async command goes through RunAsync,
 * which sets IsBusy to disable the busy-guarded commands, clears ErrorText and turns exceptions
 * into user messages. A successful log-in or code verification runs CheckAsync again, and its
 * result picks the next step or raises Licensed. Account creation takes two calls:
 * StartRegistrationAsync returns a registration id, which CompleteRegistrationAsync sends back
 * with the code. Start must be called to begin the first check.
 */
using System;
using System.Threading.Tasks;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Dtos.License;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.AppAccount;
using CYRINO.Contracts.Requests.License;
using Avalonia.Threading;
using CYRINO.App.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Exceptions;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.License;

public partial class LicenseGateViewModel : ViewModels.ViewModelBase
{
    private readonly ILicenseManager _licenseManager;
    private readonly IAppAccountManager _appAccountManager;
    private readonly ILogger<LicenseGateViewModel> _logger;
    /// <summary>
    /// Set once Licensed has fired, so later Ready results or activations do not raise it again.
    /// </summary>
    private bool _licensedRaised;
    /// <summary>
    /// Comes from StartRegistrationAsync; stays null until a code is sent and is cleared after a
    /// verified registration.
    /// </summary>
    private long? _registrationId;


    /// <summary>
    /// Fires at most once per instance, through RaiseLicensed, after a Ready check or a licensed
    /// activation.
    /// </summary>
    public event Action? Licensed;


    public LicenseGateViewModel(
        ILicenseManager licenseManager,
        IAppAccountManager appAccountManager,
        ILogger<LicenseGateViewModel> logger)
    {
        _licenseManager = licenseManager;
        _appAccountManager = appAccountManager;
        _logger = logger;
    }

    public Uri CheckoutUri { get; } = new Uri("https://workstation.example/buy/");
    public Uri PortalUri { get; } = new Uri("https://polar.sh/example-vendor/portal");

    /// <summary>
    /// Fixed limits exposed as properties; none of the CanExecute checks below compare input
    /// against them.
    /// </summary>
    public int MaxKeyLength => 200;
    public int MaxEmailLength => 320;
    public int MaxPasswordLength => 256;
    public int CodeLength => 6;
    public string PasswordHint => $"At least {10} characters";


    /// <summary>
    /// Each change raises notifications for every derived step flag and both key-entry flags, so
    /// those computed properties need no setters.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsChecking))]
    [NotifyPropertyChangedFor(nameof(IsOffline))]
    [NotifyPropertyChangedFor(nameof(IsLogIn))]
    [NotifyPropertyChangedFor(nameof(IsCreateAccount))]
    [NotifyPropertyChangedFor(nameof(IsVerifyCode))]
    [NotifyPropertyChangedFor(nameof(IsNoLicense))]
    [NotifyPropertyChangedFor(nameof(IsFailed))]
    [NotifyPropertyChangedFor(nameof(ShowKeyEntry))]
    [NotifyPropertyChangedFor(nameof(ShowKeyEntryLink))]
    private GateStep _step = GateStep.Checking;

    public bool IsChecking => Step == GateStep.Checking;
    public bool IsOffline => Step == GateStep.Offline;
    public bool IsLogIn => Step == GateStep.LogIn;
    public bool IsCreateAccount => Step == GateStep.CreateAccount;
    public bool IsVerifyCode => Step == GateStep.VerifyCode;
    public bool IsNoLicense => Step == GateStep.NoLicense;
    public bool IsFailed => Step == GateStep.Failed;

    /// <summary>
    /// Every listed command re-queries CanExecute when this flips, so all of them are disabled
    /// while one RunAsync call is in flight.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RetryCommand))]
    [NotifyCanExecuteChangedFor(nameof(LogInCommand))]
    [NotifyCanExecuteChangedFor(nameof(CreateAccountCommand))]
    [NotifyCanExecuteChangedFor(nameof(VerifyCodeCommand))]
    [NotifyCanExecuteChangedFor(nameof(SendNewCodeCommand))]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    [NotifyCanExecuteChangedFor(nameof(UseAnotherAccountCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private string? _messageText;

    [ObservableProperty]
    private string? _errorText;

    [ObservableProperty]
    private string _accountText = string.Empty;

    [ObservableProperty]
    private bool _showPortalLink;

    /// <summary>True when the license server allows entering a key directly.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowKeyEntry))]
    [NotifyPropertyChangedFor(nameof(ShowKeyEntryLink))]
    private bool _canEnterKey;

    /// <summary>Key form is revealed on demand (link click) unless the user cannot enter a key at all.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowKeyEntry))]
    [NotifyPropertyChangedFor(nameof(ShowKeyEntryLink))]
    private bool _isKeyEntryOpen;

    /// <summary>
    /// The key form shows only on NoLicense or Failed, when keys are allowed and the form is open;
    /// ShowKeyEntryLink is the same test with the form closed, so at most one of the two is true.
    /// </summary>
    public bool ShowKeyEntry => (IsNoLicense || IsFailed) && CanEnterKey && IsKeyEntryOpen;
    public bool ShowKeyEntryLink => (IsNoLicense || IsFailed) && CanEnterKey && !IsKeyEntryOpen;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LogInCommand))]
    [NotifyCanExecuteChangedFor(nameof(CreateAccountCommand))]
    private string? _email;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LogInCommand))]
    [NotifyCanExecuteChangedFor(nameof(CreateAccountCommand))]
    private string? _password;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(VerifyCodeCommand))]
    private string? _code;

    [ObservableProperty]
    private string _codeSentText = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    private string? _key;


    /// <summary>
    /// Goes through CanExecute, so nothing happens if a command is already running.
    /// </summary>
    public void Start()
    {
        if (RetryCommand.CanExecute(null))
        {
            RetryCommand.Execute(null);
        }
    }

    private bool CanRetry() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanRetry))]
    private Task RetryAsync()
    {
        return RunAsync(CheckAsync);
    }

    /// <summary>
    /// Email needs non-whitespace text, while Password only needs to be non-empty, so a password of
    /// spaces passes.
    /// </summary>
    private bool CanLogIn() => !IsBusy &&
        !string.IsNullOrWhiteSpace(Email) &&
        !string.IsNullOrEmpty(Password);

    [RelayCommand(CanExecute = nameof(CanLogIn))]
    private Task LogInAsync()
    {
        return RunAsync(async () =>
        {
            var result = await _appAccountManager.LogInAsync(new AccountLogInRequest
            {
                Email = Email!,
                Password = Password!
            });

            if (!result.IsSuccess)
            {
                ErrorText = result.Error;
                return;
            }

            // Password is cleared only after success; on failure it stays and the step does not
            // change.
            Password = null;
            // Re-checks the license with the new session, which picks the next step.
            await CheckAsync();
        });
    }

    [RelayCommand]
    private void ShowCreateAccount()
    {
        ErrorText = null;
        MessageText = null;
        Step = GateStep.CreateAccount;
    }

    [RelayCommand]
    private void ShowLogIn()
    {
        ErrorText = null;
        MessageText = null;
        // Going back discards a typed code, but _registrationId is kept.
        Code = null;
        Step = GateStep.LogIn;
    }

    /// <summary>
    /// Uses the same test as log-in, because registration sends both email and password.
    /// </summary>
    private bool CanCreateAccount() => CanLogIn();

    [RelayCommand(CanExecute = nameof(CanCreateAccount))]
    private Task CreateAccountAsync()
    {
        return RunAsync(SendCodeAsync);
    }

    private bool CanSendNewCode() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanSendNewCode))]
    private Task SendNewCodeAsync()
    {
        // Calls StartRegistrationAsync again, replacing _registrationId; unlike CreateAccount,
        // email and password are not checked first.
        return RunAsync(SendCodeAsync);
    }

    private bool CanVerifyCode() => !IsBusy && !string.IsNullOrWhiteSpace(Code);

    [RelayCommand(CanExecute = nameof(CanVerifyCode))]
    private Task VerifyCodeAsync()
    {
        return RunAsync(async () =>
        {
            // Email and Password are sent again with the code; Password is still held from the
            // create-account step.
            var result = await _appAccountManager.CompleteRegistrationAsync(new VerifyAccountRequest
            {
                RegistrationId = _registrationId,
                Code = Code!,
                Email = Email!,
                Password = Password!
            });

            if (!result.IsSuccess)
            {
                ErrorText = result.Error;
                return;
            }

            Password = null;
            Code = null;
            _registrationId = null;
            await CheckAsync();
        });
    }

    [RelayCommand]
    private void OpenKeyEntry()
    {
        ErrorText = null;
        IsKeyEntryOpen = true;
    }

    private bool CanActivate() => !IsBusy && !string.IsNullOrWhiteSpace(Key);

    [RelayCommand(CanExecute = nameof(CanActivate))]
    private Task ActivateAsync()
    {
        return RunAsync(async () =>
        {
            var result = await _licenseManager.ActivateAsync(new ActivateLicenseRequest
            {
                Key = Key!
            });

            // If the server needs a session first, the gate moves to log-in with the error as its
            // message and skips the rest.
            if (result.NeedsLogIn)
            {
                ShowStep(GateStep.LogIn, result.Error);
                return;
            }

            ErrorText = result.Error;
            // Each activation result sets the portal link again, so it shows only while the limit
            // is reported.
            ShowPortalLink = result.IsActivationLimitReached;

            // Both flags must hold; an activation that is not licensed leaves the user on the
            // current step with any error.
            if (result.IsActivated && result.Status.IsLicensed)
            {
                RaiseLicensed();
            }
        });
    }

    private bool CanUseAnotherAccount() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanUseAnotherAccount))]
    private Task UseAnotherAccountAsync()
    {
        return RunAsync(async () =>
        {
            // If log-out throws, RunAsync reports the error and the local fields below stay
            // unchanged.
            await _appAccountManager.LogOutAsync();
            Email = null;
            AccountText = string.Empty;
            IsKeyEntryOpen = false;
            // A null message clears any earlier message text.
            ShowStep(GateStep.LogIn, null);
        });
    }

    private async Task SendCodeAsync()
    {
        var result = await _appAccountManager.StartRegistrationAsync(new CreateAccountRequest
        {
            Email = Email!,
            Password = Password!
        });

        if (!result.IsSuccess)
        {
            ErrorText = result.Error;
            return;
        }

        // This id must be sent back in VerifyCodeAsync; a later resend replaces it.
        _registrationId = result.RegistrationId;
        Code = null;
        // The email is trimmed only for display; the request above sends it as typed.
        CodeSentText = $"We emailed a {6}-digit code to {Email?.Trim()}. Enter it here to finish creating your account.";
        Step = GateStep.VerifyCode;
    }

    private async Task CheckAsync()
    {
        // Setting Checking first matters to RunAsync: an unexpected exception while Step is still
        // Checking moves the gate to Failed instead of only setting ErrorText.
        Step = GateStep.Checking;
        MessageText = null;

        var result = await _licenseManager.StartAsync();
        // An empty result email means no signed-in account, so the label is cleared.
        AccountText = result.Email is null ? string.Empty : "Logged in as " + result.Email;

        // The server email only fills an empty field, so typed input is not overwritten.
        if (result.Email is not null && string.IsNullOrWhiteSpace(Email))
        {
            Email = result.Email;
        }

        // Both flags are refreshed from every check result, so stale values from earlier checks do
        // not survive.
        ShowPortalLink = result.IsActivationLimitReached;
        CanEnterKey = result.CanEnterKey;

        // Any step not listed, including ones added later to the enum, falls to Failed with the
        // server message.
        switch (result.Step)
        {
            case LicenseStartStep.Ready:
                RaiseLicensed();
                break;
            case LicenseStartStep.Unreachable:
                ShowStep(GateStep.Offline, result.Message);
                break;
            case LicenseStartStep.LogIn:
                ShowStep(GateStep.LogIn, result.Message);
                break;
            case LicenseStartStep.NoLicense:
                ShowStep(GateStep.NoLicense, result.Message);
                break;
            default:
                ShowStep(GateStep.Failed, result.Message);
                break;
        }
    }

    /// <summary>
    /// Sets the message, then the step; used for every step reached from a server result.
    /// </summary>
    private void ShowStep(GateStep step, string? message)
    {
        MessageText = message;
        Step = step;
    }

    private async Task RunAsync(Func<Task> action)
    {
        IsBusy = true;
        ErrorText = null;

        try
        {
            await action();
        }
        catch (DrabeTiaBadRequestException ex)
        {
            // Bad-request errors are logged at Information level and shown as ErrorText; the step
            // does not change.
            _logger.LogCaught(ex, LogLevel.Information);
            ErrorText = ex.ToUserMessage();
        }
        catch (Exception ex)
        {
            _logger.LogCaught(ex, LogLevel.Warning);

            // During a check the spinner would otherwise stay up, so the gate moves to Failed; on
            // the other steps the user keeps the form and sees the error.
            if (Step == GateStep.Checking)
            {
                ShowStep(GateStep.Failed, ex.ToUserMessage());
            }
            else
            {
                ErrorText = ex.ToUserMessage();
            }
        }
        finally
        {
            // Runs after exceptions too, so commands are enabled again whatever the outcome.
            IsBusy = false;
        }
    }

    private void RaiseLicensed()
    {
        // Guards against a second Licensed call.
        if (_licensedRaised)
        {
            return;
        }

        _licensedRaised = true;
        Licensed?.Invoke();
    }


    /// <summary>
    /// Checking is the initial value and the state held during each CheckAsync.
    /// </summary>
    public enum GateStep { Checking, Offline, LogIn, CreateAccount, VerifyCode, NoLicense, Failed }
}
