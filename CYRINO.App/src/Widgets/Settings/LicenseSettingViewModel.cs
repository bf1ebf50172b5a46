/*
 * Presents license status as settings text and runs check, activate and deactivate operations
 * against the license manager. Every outcome, including the initial status and StatusChanged
 * events, goes through Apply, which rewrites all display properties from one status object. The
 * async commands share an IsBusy flag and an ErrorText slot: each sets busy and clears the error
 * before awaiting, then resets busy in finally, so all three are disabled while any one runs.
 * Deactivation is two steps: AskDeactivate, then ConfirmDeactivate or CancelDeactivate. Dispose
 * must be called to detach from the manager's event.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.Contracts.Dtos.License;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.License;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.Settings;

public partial class LicenseSettingViewModel : SettingItemViewModel, IDisposable
{
    private readonly ILicenseManager _licenseManager;
    private readonly DisplayTimeStore _displayTime;
    private readonly ILogger _logger;

    public Uri PortalUri { get; } = new("https://polar.sh/example-vendor/portal");
    public Uri CheckoutUri { get; } = new("https://vendor.example/buy/");

    /// <summary>
    /// Subscribes before the first Apply so display properties are filled at once; the subscription
    /// keeps this instance referenced from the manager until Dispose removes it.
    /// </summary>
    public LicenseSettingViewModel(ILicenseManager licenseManager, DisplayTimeStore displayTime, ILogger logger, string title, string? description = null, string? keywords = null) : base(title, description, keywords)
    {
        _licenseManager = licenseManager;
        _displayTime = displayTime;
        _logger = logger;

        licenseManager.StatusChanged += OnStatusChanged;
        Apply(licenseManager.Status);
    }

    public int MaxKeyLength => 200;

    [ObservableProperty] public partial string ExpiryText { get; set; } = string.Empty;
    [ObservableProperty] public partial bool IsExpiryWarning { get; set; }
    [ObservableProperty] public partial bool CanEnterKey { get; set; }
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ActivateCommand))] public partial string? Key { get; set; }
    [ObservableProperty] public partial string StateText { get; set; } = string.Empty;
    [ObservableProperty] public partial bool IsLicensed { get; set; }
    [ObservableProperty] public partial string DetailsText { get; set; } = string.Empty;
    [ObservableProperty] public partial string? MessageText { get; set; }
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AskDeactivateCommand)), NotifyCanExecuteChangedFor(nameof(CheckNowCommand))] public partial bool HasKey { get; set; }
    /// <summary>
    /// Listed for every command whose CanExecute reads it, so toggling it enables or disables them
    /// together.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AskDeactivateCommand)), NotifyCanExecuteChangedFor(nameof(ConfirmDeactivateCommand)), NotifyCanExecuteChangedFor(nameof(CheckNowCommand)), NotifyCanExecuteChangedFor(nameof(ActivateCommand))] public partial bool IsBusy { get; set; }
    [ObservableProperty] public partial bool IsConfirmingDeactivate { get; set; }
    [ObservableProperty] public partial string? ErrorText { get; set; }

    /// <summary>
    /// Shared by CheckNow and AskDeactivate: both need a stored key and no operation in progress.
    /// </summary>
    private bool CanAct() => HasKey && !IsBusy;

    [RelayCommand(CanExecute = nameof(CanAct))]
    private async Task CheckNowAsync()
    {
        IsBusy = true;
        ErrorText = null;
        try
        {
            // Apply runs only on success; on failure the previous display stays and only ErrorText
            // changes.
            var status = await _licenseManager.RevalidateAsync();
            Apply(status);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(CheckNowAsync));
            ErrorText = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Whitespace-only keys count as empty, so activation stays disabled until real text is typed.
    /// </summary>
    private bool CanActivate() => !IsBusy && !string.IsNullOrWhiteSpace(Key);

    [RelayCommand(CanExecute = nameof(CanActivate))]
    private async Task ActivateAsync()
    {
        IsBusy = true;
        ErrorText = null;
        try
        {
            var result = await _licenseManager.ActivateAsync(new ActivateLicenseRequest { Key = Key });
            // The manager's error is shown as returned, and the typed key is cleared only after a
            // successful activation, so a rejected key stays in place to be corrected.
            ErrorText = result.Error;
            if (result.IsActivated) Key = null;
            Apply(result.Status);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(ActivateAsync));
            ErrorText = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    //Deactivation asks for confirmation first
    [RelayCommand(CanExecute = nameof(CanAct))]
    private void AskDeactivate() => IsConfirmingDeactivate = true;

    [RelayCommand]
    private void CancelDeactivate() => IsConfirmingDeactivate = false;

    [RelayCommand(CanExecute = nameof(CanConfirmDeactivate))]
    private async Task ConfirmDeactivateAsync()
    {
        IsBusy = true;
        ErrorText = null;
        try
        {
            // Deactivation returns only an error string, so the refreshed status is read back from
            // the manager rather than from the call result.
            var error = await _licenseManager.DeactivateAsync();
            ErrorText = error;
            Apply(_licenseManager.Status);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(ConfirmDeactivateAsync));
            ErrorText = ErrorMessageHelpers.ToUserMessage(ex);
        }
        finally
        {
            // Resetting the confirmation in finally closes the prompt whether deactivation
            // succeeded, reported an error or threw.
            IsBusy = false;
            IsConfirmingDeactivate = false;
        }
    }

    private bool CanConfirmDeactivate() => !IsBusy;

    public void Dispose()
    {
        _licenseManager.StatusChanged -= OnStatusChanged;
    }

    /// <summary>
    /// Posts through the UI dispatcher so Apply's property changes happen on the UI thread,
    /// whatever thread raises StatusChanged.
    /// </summary>
    private void OnStatusChanged(LicenseStatusDto status) => Dispatcher.UIThread.Post(() => Apply(status));

    private void Apply(LicenseStatusDto status)
    {
        IsLicensed = status.IsLicensed;
        HasKey = status.HasKey;

        //A source build is exempt regardless of any key, so the status line says so rather than implying a key is required or broken.
        StateText = _licenseManager.IsRequired ? LicenseHelpers.Describe(status.State) : $"{LicenseHelpers.Describe(status.State)} (not needed: this is a build from source)";

        if (status.HasKey)
        {
            // For example, a grace-period status with both timestamps reads "Key <masked> on
            // <label>, last validated <time>; works offline until <time>"; with no validation time
            // it says "never", and outside the grace period the offline clause is dropped.
            DetailsText = $"Key {status.MaskedKey} on {status.Label}, last validated {(status.LastValidatedAt.HasValue ? _displayTime.FormatDayTime(status.LastValidatedAt.Value, "HH:mm", "d MMM HH:mm", "d MMM yyyy HH:mm") : "never")}" + (status.State == LicenseState.GracePeriod && status.GraceEndsAt.HasValue ? $"; works offline until {_displayTime.FormatDayTime(status.GraceEndsAt.Value, "HH:mm", "d MMM HH:mm", null)}" : string.Empty);
        }
        else
        {
            DetailsText = "No license key on this computer.";
        }

        MessageText = status.Message;
        // The prefix becomes "Expired on" only when the state is Expired; with no expiry date the
        // text is empty.
        ExpiryText = status.ExpiresAt.HasValue ? $"{(status.State == LicenseState.Expired ? "Expired on " : "Expires on ")}{_displayTime.FormatDayTime(status.ExpiresAt.Value, "HH:mm", "d MMM HH:mm", "d MMM yyyy HH:mm")}; a fixed-term key can't be extended." : string.Empty;
        // Flags both keys nearing expiry and keys already expired.
        IsExpiryWarning = status.IsExpiringSoon || status.State == LicenseState.Expired;

        // Key entry stays open when unlicensed or when the key is fixed-term, so a fixed-term
        // holder can enter a replacement; a licensed key that is not fixed-term hides it.
        CanEnterKey = !status.IsLicensed || status.IsFixedTerm;
    }
}
