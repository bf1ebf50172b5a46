using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.License;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using DrabeTia.Validation.Contracts;
using Avalonia.Threading;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.ViewModels;

/// <summary>Banner driven by <see cref="ILicenseManager"/>: warns about expiring or missing licenses and an ended session, toggling as the status changes.</summary>
public partial class LicenseBannerViewModel : ViewModelBase
{
    private enum BannerKind
    {
        None,
        ExpiringSoon,

        /// <summary>No active license, or the session ended: the app keeps running until it's closed.</summary>
        Ended
    }

    public System.Uri RenewUri { get; } = new("https://vendor.example/buy/");
    public System.Uri PortalUri { get; } = new("https://polar.sh/example-vendor/portal");

    [ObservableProperty] private bool isVisible;
    [ObservableProperty] private string text = string.Empty;
    [ObservableProperty] private bool showLicenseLinks = true;
    [ObservableProperty] private string renewText = "Renew subscription";

    private readonly bool _isRequired;
    private readonly DisplayTimeStore _displayTime;
    private readonly ILicenseManager _licenseManager;
    private readonly IAppAccountManager _appAccountManager;
    private BannerKind _kind = BannerKind.None;
    private BannerKind _dismissed = BannerKind.None;

    public LicenseBannerViewModel(ILicenseManager licenseManager, IAppAccountManager appAccountManager, DisplayTimeStore displayTime)
    {
        // Read once; a later change to whether a license is required doesn't affect the banner.
        _isRequired = licenseManager.IsRequired;
        _displayTime = displayTime;
        _licenseManager = licenseManager;
        _appAccountManager = appAccountManager;
        Apply(licenseManager.Status);
        // Status changes may arrive off the UI thread, so the update is posted to the dispatcher
        // before the bound properties change.
        licenseManager.StatusChanged += status => Dispatcher.UIThread.Post(() => Apply(status));

        // Ending the session doesn't change the license status, so the banner is re-applied when it happens.
        appAccountManager.SessionEnded += () => Dispatcher.UIThread.Post(() => Apply(_licenseManager.Status));
    }

    [RelayCommand]
    private void Dismiss()
    {
        // Remembers which kind was dismissed, not just that it was: a later change, such as
        // expiring soon becoming ended, shows the banner again.
        _dismissed = _kind;
        IsVisible = false;
    }

    /// <summary>Re-shows the banner when its kind changes after being dismissed (expiring soon, or ended).</summary>
    private void Apply(LicenseStatusDto status)
    {
        var loggedOut = _appAccountManager.IsSessionEnded;
        // Ended wins over expiring soon: an unlicensed app or an ended session shows the ended
        // banner even when an expiry date is close.
        _kind = !status.IsLicensed || loggedOut ? BannerKind.Ended : status.IsExpiringSoon ? BannerKind.ExpiringSoon : BannerKind.None;
        // Clearing the dismissal once nothing is wrong means the same kind, returning later, is
        // shown again instead of staying hidden.
        if (_kind == BannerKind.None) _dismissed = BannerKind.None;
        RenewText = status.IsFixedTerm ? "Buy subscription" : "Renew subscription";

        // The license links are offered when the license itself needs attention, not when only the session ended.
        ShowLicenseLinks = !status.IsLicensed || _kind == BannerKind.ExpiringSoon;

        Text = _kind switch
        {
            BannerKind.ExpiringSoon when status.ExpiresAt is { } expiresAt => LicenseHelpers.GetExpiryWarning(_displayTime.FormatDayTime(expiresAt)),
            BannerKind.Ended when status.IsLicensed =>
                // Licensed, but the session ended.
                ValidationCodes.LicenseValidationCodes.SessionEndFailed.GetValidationMessage(),
            _ =>
                (status.Message ?? "This computer has no active license.")
                + " The app keeps working until you close it; it checks your license again on the next start."
        };
        // When a license isn't required the banner never shows, though text and links still track
        // the status.
        IsVisible = _isRequired && _kind != BannerKind.None && _kind != _dismissed;
    }
}
