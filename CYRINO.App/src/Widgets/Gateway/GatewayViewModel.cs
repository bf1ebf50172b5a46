using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Gateway;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Gateway;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.Gateway;

/// <summary>View-model for <see cref="GatewayView"/>: install discovery on mount, live
/// status subscription, locate/start/stop commands, and the derived per-status copy.</summary>
public partial class GatewayViewModel : ViewModelBase
{
    private readonly IGatewayManager _gatewayManager;
    private readonly ILogger<GatewayViewModel> _logger;

    public GatewayViewModel(IGatewayManager gatewayManager, ILogger<GatewayViewModel> logger)
    {
        _logger = logger;
        _gatewayManager = gatewayManager;

        // Prefill the form from the last launch.
        var last = gatewayManager.GetLastStartRequest();
        // Both values are set before Apply and CheckInstallAsync, so discovery starts from the
        // last launch's folder and SetGatewayFound can keep its version.
        GatewayPath = last.GatewayPath;
        GatewayVersion = last.GatewayVersion;
        Apply(gatewayManager.Status);
        // Status events can arrive off the UI thread, so Apply is marshalled through the
        // dispatcher before it touches bound properties.
        gatewayManager.StatusChanged += status => Avalonia.Threading.Dispatcher.UIThread.Post(() => Apply(status));

        // Fire-and-forget from the constructor; CheckInstallAsync catches resolution failures
        // itself, but an exception from the locate fallback is not observed here.
        _ = CheckInstallAsync();
    }

    /// <summary>Path the gateway install resolves to — checked on mount,
    /// or chosen by the user via Locate. Pre-filled from the last launch.</summary>
    [ObservableProperty]
    public partial string GatewayPath { get; set; } = string.Empty;

    /// <summary>The IB Gateway version to launch.</summary>
    [ObservableProperty]
    public partial string GatewayVersion { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsGatewayFound { get; set; } = false;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LocateCommand))]
    public partial bool IsLocating { get; set; } = false;

    [ObservableProperty]
    public partial string GatewayStatusText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string InstallError { get; set; } = null!;

    /// <summary>True when the user may browse to choose a different install — only while
    /// not already locating and the gateway is stopped or failed.</summary>
    public bool CanLocate => !IsLocating && CanEdit;

    private async Task CheckInstallAsync()
    {
        // Snapshot the user's intended folder BEFORE the async discovery, so the path written
        // back on success is the one they had, not whatever GatewayPath holds after the await.
        string userInputtedPath = GatewayPath;

        // Resolution runs off the UI thread. Any exception is turned into null, so a missing
        // install falls through to the locate fallback.
        var versions = await Task.Run(
            () => TryResolve(() => _gatewayManager.ResolveGatewayPath(userInputtedPath))?.GatewayVersions);
        if (versions is not null)
            SetGatewayFound(userInputtedPath, versions);
        else
            await LocateAsync();
    }

    public void UseGatewayFolder(string path)
    {
        // Clears any earlier error so a successful pick leaves no stale message.
        InstallError = null;
        try
        {
            // Display uses the resolved install path rather than the raw argument. A failure
            // leaves IsGatewayFound and the status text unchanged and only sets InstallError.
            GatewayInstallDto install = _gatewayManager.ResolveGatewayPath(path);
            SetGatewayFound(install.GatewayPath, install.GatewayVersions);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(UseGatewayFolder));
            InstallError = ErrorMessageHelpers.ToUserMessage(ex);
        }
    }

    /// <summary>Looks for an install in the usual folders.</summary>
    [RelayCommand(CanExecute = nameof(CanLocate))]
    private async Task LocateAsync()
    {
        IsLocating = true;
        try
        {
            var install = await Task.Run(() => TryResolve(_gatewayManager.LocateInstall));
            if (install?.GatewayPath is not null)
                SetGatewayFound(install.GatewayPath, install.GatewayVersions);
            else
                SetGatewayMissing();
        }
        finally
        {
            IsLocating = false;
        }
    }

    private void SetGatewayFound(string path, IReadOnlyList<string> versions)
    {
        GatewayPath = path;
        IsGatewayFound = true;

        // Keep a previously chosen version if it's installed; otherwise the first listed.
        if (!versions.Contains(GatewayVersion))
            GatewayVersion = versions[0];

        GatewayStatusText = $"Gateway found in {path} (versions {string.Join(", ", versions)})";
    }

    private void SetGatewayMissing()
    {
        IsGatewayFound = false;
        GatewayStatusText = "IB Gateway (offline installer) not found — install it, or Browse… to its folder";
    }

    /// <summary>
    /// Returns null when resolve throws, so callers test for null instead of catching.
    /// </summary>
    private T TryResolve<T>(Func<T> resolve) where T : class
    {
        try
        {
            return resolve();
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Information, nameof(TryResolve)); // expected when an install simply isn't found
            return null!;
        }
    }

    /// <summary>Lifecycle from the manager — never set optimistically from a button, since
    /// a click that loses to a concurrent launch must not flip the UI to Starting.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCommand), nameof(StopCommand))]
    public partial GatewayState State { get; set; } = GatewayState.Stopped;

    [ObservableProperty]
    public partial string StateText { get; set; } = "Gateway stopped";

    [ObservableProperty]
    public partial string ErrorMessage { get; set; }

    public bool IsRunning => State == GatewayState.Running;

    public bool IsBusy => State is GatewayState.Starting or GatewayState.AwaitingLogin or GatewayState.Stopping;

    public bool IsFailed => State == GatewayState.Failed;

    /// <summary>The gateway folder and version may only be edited while the gateway is
    /// stopped or failed — start consumes them.</summary>
    public bool CanEdit => State is GatewayState.Stopped or GatewayState.Failed;

    public bool CanStop => State is GatewayState.Starting or GatewayState.AwaitingLogin or GatewayState.Running;

    public string StopText => State == GatewayState.Running ? "Log out" : "Cancel";

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task StartAsync()
    {
        // Clears the previous attempt's error before a new start; Apply may set it again from
        // status.
        ErrorMessage = null;
        try
        {
            await _gatewayManager.StartAsync(new StartGatewayRequest
            {
                GatewayPath = GatewayPath.Trim(),
                GatewayVersion = GatewayVersion.Trim(),
            });
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(StartAsync));
            // State is left alone here, since State only changes through manager status.
            ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
        }
    }

    /// <summary>
    /// Exceptions from StopAsync are not caught here and go to the command.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStop))]
    private Task StopAsync() => _gatewayManager.StopAsync();

    private void Apply(GatewayStatusDto status)
    {
        State = status.State;
        StateText = status.State switch
        {
            GatewayState.Starting => "Starting IB Gateway…",
            GatewayState.AwaitingLogin => "Log in in the IB Gateway window (live or paper) — this app connects once you're in",
            GatewayState.Running => status.IsExternal
                ? $"Using a Gateway already running on port {status.ApiPort} — not started by this app"
                : $"Gateway running — {status.TradingMode}, port {status.ApiPort}",
            GatewayState.Stopping => "Stopping Gateway…",
            GatewayState.Failed => "Gateway failed",
            _ => status.Error is null ? "Gateway stopped" : "Gateway closed",
        };
        // "The window closed on its own" IS the failure for a gateway: Stopped + Error.
        ErrorMessage = status.Error;
    }

    /// <summary>
    /// These computed properties depend on State and have no notifications of their own, so each
    /// must be raised here. A new State-derived property needs a line too.
    /// </summary>
    partial void OnStateChanged(GatewayState value)
    {
        OnPropertyChanged(nameof(IsRunning));
        OnPropertyChanged(nameof(IsBusy));
        OnPropertyChanged(nameof(IsFailed));
        OnPropertyChanged(nameof(CanEdit));
        OnPropertyChanged(nameof(CanStop));
        OnPropertyChanged(nameof(StopText));
        OnPropertyChanged(nameof(CanLocate));
        // LocateCommand's can-execute depends on CanEdit, which changes with State, so it is
        // refreshed here as well as through IsLocating.
        LocateCommand.NotifyCanExecuteChanged();
    }
}
