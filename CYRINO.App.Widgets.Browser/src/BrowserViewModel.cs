using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Browser;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Browser;

/// <summary>
/// The state of one browser widget: the current page, the address, navigation, the focus area and
/// the profile.
///
/// The widget is live but hidden while its workspace or browser tab is closed. It creates no web view until
/// shown and on screen, and it keeps the page, profile and focus settings when it is hidden.
/// </summary>
public partial class BrowserViewModel : ViewModelBase, IWidgetState, IWidgetVisibility, IDisposable
{
    private readonly IBrowserProfileManager _profiles;
    private readonly ILogger<BrowserViewModel> _logger;

    private int? _profile;
    private bool _isOnScreen;
    private bool _isPickStarted;

    public BrowserViewModel(IBrowserProfileManager profiles, ILogger<BrowserViewModel> logger)
    {
        _profiles = profiles;
        _logger = logger;
    }

    /// <inheritdoc />
    [ObservableProperty]
    public partial bool IsShown { get; private set; } = true;

    [ObservableProperty]
    public partial string? UnavailableText { get; private set; }

    [ObservableProperty]
    public partial string Address { get; set; } = string.Empty;

    /// <summary>
    /// The page now, null until one is known.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty))]
    public partial string? Url { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty))]
    [NotifyCanExecuteChangedFor(nameof(ReloadCommand))]
    [NotifyCanExecuteChangedFor(nameof(PickFocusCommand))]
    public partial bool IsActivated { get; private set; }

    [ObservableProperty]
    public partial bool IsLoading { get; private set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(GoBackCommand))]
    public partial bool CanGoBack { get; private set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(GoForwardCommand))]
    public partial bool CanGoForward { get; private set; }

    /// <summary>
    /// The CSS selector of the picked focus area; null when none is set.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFocus))]
    [NotifyCanExecuteChangedFor(nameof(ToggleFocusCommand))]
    [NotifyCanExecuteChangedFor(nameof(ClearFocusCommand))]
    public partial string? FocusSelector { get; private set; }

    /// <summary>
    /// The page the focus was picked on. The focus applies only where it matches the current page.
    /// </summary>
    [ObservableProperty]
    public partial string? FocusUrl { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FocusToggleToolTip))]
    public partial bool IsFocusEnabled { get; private set; } = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PickToolTip))]
    public partial bool IsPicking { get; private set; }

    [ObservableProperty]
    public partial BrowserFocusState FocusState { get; private set; }

    /// <summary>
    /// Set when the focus area is not found on this page. The whole page is shown then; the user can pick it again.
    /// </summary>
    [ObservableProperty]
    public partial string? FocusNotice { get; private set; }

    /// <summary>
    /// True once a focus area is set, whether or not it is currently applied. Gates the show-and-hide controls.
    /// </summary>
    public bool HasFocus => FocusSelector != null;

    public string FocusToggleToolTip => IsFocusEnabled ? "Show the whole page (the focus area is kept)" : "Show only the focus area again";

    public string PickToolTip => IsPicking ? "Cancel picking (Esc)" : "Focus area: pick the part of the page to show alone";

    /// <summary>
    /// The selector to apply on the current page, or null when none applies: off, picking, no area, or
    /// the area does not apply to the current page, so it is shown whole.
    /// </summary>
    public string? DesiredFocusSelector =>
        IsFocusEnabled && !IsPicking && FocusSelector != null && BrowserFocusHelpers.FocusApplies(FocusUrl, Url) ? FocusSelector : null;

    /// <summary>True while the user is typing in the address box, so a page change does not change it.</summary>
    public bool IsEditingAddress { get; set; }

    /// <summary>
    /// True while there is nothing to show: not activated and no page known.
    /// </summary>
    public bool IsEmpty => !IsActivated && Url == null;

    /// <summary>
    /// The browser profile this widget uses; null until one is acquired.
    /// </summary>
    public int? Profile => _profile;

    public bool IsDisposed { get; private set; }

    public event Action<Uri>? NavigateRequested;
    public event Action? GoBackRequested;
    public event Action? GoForwardRequested;
    public event Action? ReloadRequested;
    public event Action? PickRequested;
    public event Action? CancelPickRequested;
    public event Action? FocusChanged;
    public event Action? Disposed;

    /// <inheritdoc />
    public void LoadState(WidgetPlacementDto placement)
    {
        var remembered = BrowserHelpers.ToRememberedUrl(placement.BrowserUrl);
        // After activation the web view owns the page, so a reload of saved state does not
        // overwrite it.
        if (remembered != null && !IsActivated)
        {
            Url = remembered;
            Address = remembered;
        }

        // The profile can only change before activation, since the web view is created with it.
        // The old one is released before the new one is acquired, so each acquired profile is
        // released once.
        if (placement.BrowserProfile is int profile && profile != _profile && !IsActivated)
        {
            if (_profile is int previous)
            {
                _profiles.Release(previous);
            }
            _profile = _profiles.Acquire(profile);
        }

        // Selector and page are taken as a pair: a focus area without a usable page is dropped,
        // since it could never be matched.
        if (BrowserFocusHelpers.IsValidSelector(placement.BrowserFocusSelector) &&
            BrowserHelpers.ToRememberedUrl(placement.BrowserFocusUrl) is { } focusUrl)
        {
            FocusSelector = placement.BrowserFocusSelector;
            FocusUrl = focusUrl;
        }

        UpdateActivation();
    }

    /// <inheritdoc />
    public void SaveState(WidgetPlacementDto placement)
    {
        placement.BrowserUrl = Url;
        placement.BrowserProfile = _profile;
        placement.BrowserFocusSelector = FocusSelector;
        // A page without a selector is not saved, so state never holds a stray focus page.
        placement.BrowserFocusUrl = FocusSelector != null ? FocusUrl : null;
    }

    public void SetShown(bool isShown)
    {
        IsShown = isShown;
        UpdateActivation();
    }

    public void SetOnScreen(bool isOnScreen)
    {
        _isOnScreen = isOnScreen;
        UpdateActivation();
    }

    [RelayCommand]
    private void Go()
    {
        var url = BrowserHelpers.NormalizeAddress(Address);
        if (url == null)
        {
            // An address it cannot make sense of: put back the current page's address.
            Address = Url ?? string.Empty;
            return;
        }
        Address = url;

        // Before activation there is no web view to ask, so the address becomes Url, which is what
        // UpdateActivation waits for to start it.
        if (IsActivated)
        {
            // Once the web view exists, it navigates on request.
            NavigateRequested?.Invoke(new Uri(url));
        }
        else
        {
            Url = url;
            UpdateActivation();
        }
    }

    [RelayCommand]
    private void RevertAddress() => Address = Url ?? string.Empty;

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void GoBack() => GoBackRequested?.Invoke();

    [RelayCommand(CanExecute = nameof(CanGoForward))]
    private void GoForward() => GoForwardRequested?.Invoke();

    [RelayCommand(CanExecute = nameof(IsActivated))]
    private void Reload() => ReloadRequested?.Invoke();

    [RelayCommand(CanExecute = nameof(IsActivated))]
    private void PickFocus()
    {
        if (IsPicking)
        {
            // Cancelling re-applies the focus area, which DesiredFocusSelector ignored while
            // picking.
            IsPicking = false;
            CancelPickRequested?.Invoke();
            FocusChanged?.Invoke();
            return;
        }

        // Cleared here so a status from before this pick, still reporting no picking, cannot end
        // the new pick at once; OnPickStarted sets it when the page confirms.
        _isPickStarted = false;
        IsPicking = true;
        FocusNotice = null;
        PickRequested?.Invoke();
    }

    [RelayCommand(CanExecute = nameof(HasFocus))]
    private void ToggleFocus()
    {
        // Turning it off keeps FocusSelector, so the area can be shown again without a new pick.
        IsFocusEnabled = !IsFocusEnabled;
        if (!IsFocusEnabled)
        {
            FocusNotice = null;
        }
        FocusChanged?.Invoke();
    }

    [RelayCommand(CanExecute = nameof(HasFocus))]
    private void ClearFocus()
    {
        FocusSelector = null;
        FocusUrl = null;
        FocusNotice = null;
        // Reset so the next picked area starts enabled.
        IsFocusEnabled = true;
        FocusChanged?.Invoke();
    }

    // --- Events from the view -----------------------------------------------------

    /// <summary>
    /// The page started picking: from now on, a page status that reports no picking ends the pick.
    /// </summary>
    public void OnPickStarted() => _isPickStarted = true;

    /// <summary>Picking could not be started.</summary>
    public void OnPickFailed(Exception ex)
    {
        LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(OnPickFailed));
        IsPicking = false;
    }

    /// <summary>
    /// One load of the page: the address a click may have gone to, and whether the script could be
    /// installed on it. Returns what the script should do now; nothing while still picking.
    /// </summary>
    public BrowserFocusAction OnPageStatus(BrowserPageStatusDto status)
    {
        // Runs first so Url is current before FocusApplies compares it with FocusUrl.
        OnLocation(status.Href);

        if (IsPicking)
        {
            if (status.Picked is { } picked)
            {
                FocusSelector = picked;
                // Falls back to the current page when the reported address has no stable form, so
                // the pick still has a page to match.
                FocusUrl = BrowserHelpers.ToRememberedUrl(status.Href) ?? Url;
                IsFocusEnabled = true;
                IsPicking = false;
            }
            else if (_isPickStarted && !status.Picking)
            {
                // The page is no longer picking: the pick ended without a choice.
                IsPicking = false;
            }
        }

        // Read after the pick handling above, so a choice just made is applied in this same
        // status.
        var desired = DesiredFocusSelector;
        // Counted as applied only when the script is installed and runs exactly the wanted
        // selector; a stale selector from an earlier page shows as Off.
        var applied = desired != null && status.Installed && status.Selector == desired;

        FocusState = applied ? status.State : BrowserFocusState.None;
        FocusNotice = applied && status.State == BrowserFocusState.Missing
            ? "Focus area not found on this page; the whole page shows. Pick it again, or wait for the page."
            : null;

        // While picking the script is left alone so the pick is not disturbed.
        return IsPicking ? BrowserFocusAction.None : BrowserFocusHelpers.GetAction(desired, status);
    }

    public void OnNavigationStarted() => IsLoading = true;

    public void OnNavigationCompleted(string? page, bool canGoBack, bool canGoForward)
    {
        IsLoading = false;
        CanGoBack = canGoBack;
        CanGoForward = canGoForward;
        OnLocation(page);
    }

    /// <summary>The page the web view now shows, kept for the next start. A page with no stable address is ignored.</summary>
    public void OnLocation(string? page)
    {
        // Repeats of the same page are ignored so the address and change notices do not churn.
        if (BrowserHelpers.ToRememberedUrl(page) is not { } url || url == Url)
        {
            return;
        }

        Url = url;
        // Typing in the address box is kept over the page the view reports.
        if (!IsEditingAddress)
        {
            Address = url;
        }
    }

    public void OnWebViewCreated(string engine)
    {
        _logger.LogDebug("Browser web view created: {Engine}, profile {Profile}", engine, _profile);
    }

    public void OnUnavailable(string reason)
    {
        _logger.LogWarning("Browser has no web engine: {Reason}", reason);
        UnavailableText = OperatingSystem.IsLinux()
            ? "No web engine found. Install WebKitGTK (Debian / Ubuntu: libwebkit2gtk-4.1-0, Fedora: webkit2gtk4.1) and open the Browser again."
            : OperatingSystem.IsWindows()
                ? "No web engine found. Install Microsoft's WebView2 Runtime and open the Browser again."
                : "No web engine found on this system.";
    }

    public void OnWebViewError(Exception ex) => LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(OnWebViewError));

    /// <summary>
    /// Releases the profile and tells the view. A disposed instance is not expected to be used again.
    /// </summary>
    public void Dispose()
    {
        // Repeat calls do nothing, so the profile is released at most once.
        if (IsDisposed)
        {
            return;
        }
        IsDisposed = true;

        if (_profile is int profile)
        {
            _profiles.Release(profile);
        }
        // Cleared so the profile cannot be saved or released again after disposal.
        _profile = null;

        Disposed?.Invoke();
    }

    // --- Internal helpers ---------------------------------------------------------

    private void UpdateActivation()
    {
        // Activation is one-way: once the web view is requested it stays, even when hidden or
        // scrolled off screen. It needs a page (Url), being shown and on screen, and a live
        // instance.
        if (IsActivated || IsDisposed || !IsShown || !_isOnScreen || Url == null)
        {
            return;
        }

        // Keeps a profile already taken from saved state; only a widget without one asks the
        // manager for a fresh one.
        _profile ??= _profiles.Acquire();
        // Leaves text the user is typing alone; otherwise the box shows the page about to load.
        Address = IsEditingAddress ? Address : Url;
        IsActivated = true;
    }
}
