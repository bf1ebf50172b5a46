/*
 * Mirrors the update manager's status into observable properties for binding. The constructor
 * applies the current status once, then re-applies every StatusChanged notification on the UI
 * thread. The install and check commands delegate to the update manager, and whether install is
 * allowed is recomputed on each status to enable or disable InstallCommand. A status in the
 * Restarting state raises RestartRequested.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Updates;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Shell
{
    public partial class UpdateViewModel : ViewModelBase
    {
        private readonly IUpdateManager _updateManager;
        private readonly IMessageLogManager _messageLogManager;
        private readonly IPatchNotesManager _patchNotesManager;

        [ObservableProperty] private bool _isVisible;
        [ObservableProperty] private string _buttonText = string.Empty;
        [ObservableProperty] private string _versionsText = string.Empty;
        [ObservableProperty] private string? _releasePageUrl;
        [ObservableProperty] private string? _cannotInstallReason;
        [ObservableProperty] private string? _errorText;
        [ObservableProperty] private bool _isDownloading;
        [ObservableProperty] private double _progress;
        /// <summary>
        /// Each change re-queries InstallCommand's CanExecute, so bound controls enable or disable
        /// without further code.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(InstallCommand))] private bool _canInstall;

        /// <summary>
        /// Raised when the update reaches the restarting state and the workstation should close.
        /// </summary>
        public event Action? RestartRequested;

        public UpdateViewModel(
            IUpdateManager updateManager,
            IMessageLogManager messageLogManager,
            IPatchNotesManager patchNotesManager)
        {
            _updateManager = updateManager;
            _messageLogManager = messageLogManager;
            _patchNotesManager = patchNotesManager;

            // Applying the current status first fills the properties before any change arrives.
            Apply(updateManager.Status);
            // Posting runs Apply and RestartRequested on the UI thread, whatever thread raises
            // StatusChanged.
            updateManager.StatusChanged += status =>
                Avalonia.Threading.Dispatcher.UIThread.Post(() => Apply(status));
        }

        [RelayCommand(CanExecute = nameof(CanInstall))]
        private Task InstallAsync() => _updateManager.InstallAsync();

        [RelayCommand]
        private async Task CheckAsync()
        {
            await _updateManager.CheckAsync();
            // Only an UpToDate result logs a message here; other outcomes reach the view through
            // StatusChanged.
            if (_updateManager.Status.State == UpdateState.UpToDate)
                _messageLogManager.Add(MessageSeverity.Information, "Updates", $"You're on the latest version ({_updateManager.Status.CurrentVersion}).");
        }

        public bool TakeIsNewVersion()
            => _patchNotesManager.TakeIsNewVersion();

        private void Apply(UpdateStatusDto status)
        {
            IsVisible = status.LatestVersion != null;
            IsDownloading = status.State == UpdateState.Downloading;
            // Progress is a fraction scaled to a percentage, for example 0.42 becomes 42 and null
            // becomes 0. ButtonText below reads the already scaled value, giving "Updating 42%".
            Progress = (status.Progress ?? 0) * 100;

            ButtonText = status.State switch
            {
                UpdateState.Downloading => $"Updating {Progress:0}%",
                UpdateState.Restarting  => "Restarting…",
                _                       => $"Update {status.LatestVersion}"
            };
            VersionsText = $"Version {status.LatestVersion} is available — you have {status.CurrentVersion}.";
            ReleasePageUrl = status.ReleasePageUrl;
            CannotInstallReason = status.CannotInstallReason;
            ErrorText = status.State == UpdateState.Failed ? status.Error : null;

            // Failed stays installable so the user can retry. Any CannotInstallReason blocks
            // install in every state.
            CanInstall = status.CannotInstallReason == null
                && status.State is UpdateState.UpdateAvailable or UpdateState.Failed;

            // Fires on every Restarting status applied, so a repeated Restarting status raises it
            // again.
            if (status.State == UpdateState.Restarting)
                RestartRequested?.Invoke();
        }
    }
}
