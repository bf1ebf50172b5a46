/*
 * Fetches the app's release list from the updater, saves it with a fetch time, and reports each
 * refresh stage through StatusChanged. It also decides once per instance whether the running
 * version differs from the stored last-seen one. RefreshAsync and TakeIsNewVersion both read and
 * save the same repository entity under _stateLock, while a semaphore allows only one refresh at a
 * time.
 */
using CYRINO.Contracts.Dtos.PatchNotes;
using CYRINO.Contracts.Dtos.Updates;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Threading;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Owns the feature's single-flight refresh state and the persisted
/// LastSeenVersion.
/// </summary>
public class PatchNotesManager(
    IAppUpdater appUpdater,
    IPatchNotesRepository repository,
    TimeProvider timeProvider,
    ILogger<PatchNotesManager> logger)
    : IPatchNotesManager
{
    private readonly string _currentVersion = UpdateHelpers.NormalizeVersion(appUpdater.CurrentVersion);
    /// <summary>
    /// WaitAsync(0) below means an overlapping refresh call returns at once instead of queuing
    /// behind the running one.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly Lock _stateLock = new();
    /// <summary>
    /// Set by the first TakeIsNewVersion call, so every later call on this instance returns false.
    /// </summary>
    private bool _versionTaken;
    private PatchNotesStatusDto? _status;

    public event Action<PatchNotesStatusDto>? StatusChanged;

    public PatchNotesStatusDto Status
    {
        // The first read builds an Idle status from persisted state without raising StatusChanged.
        get => _status ??= PatchNotesHelpers.CreateStatus(
            PatchNotesState.Idle, _currentVersion, repository.Get(), null);
        private set
        {
            _status = value;
            StatusChanged?.Invoke(value);
        }
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        if (!await _gate.WaitAsync(0, cancellationToken))
        {
            return;
        }

        try
        {
            Status = PatchNotesHelpers.CreateStatus(PatchNotesState.Loading, _currentVersion, repository.Get(), null);

            List<AppReleaseDto> releases = await appUpdater.GetReleasesAsync(cancellationToken);

            // Makes the get-modify-save atomic against TakeIsNewVersion, which saves the same
            // entity, so neither overwrites the other's change.
            lock (_stateLock)
            {
                PatchNotesStateEntity state = repository.Get();
                state.Releases = releases.Select(PatchNotesHelpers.ToEntity).ToList();
                state.FetchedAt = timeProvider.GetUtcNow();
                repository.Save(state);
                Status = PatchNotesHelpers.CreateStatus(PatchNotesState.Loaded, _currentVersion, state, null);
            }
        }
        catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
        {
            // The filter only matches caller-requested cancellation; any other
            // OperationCanceledException falls through to the general catch and yields Failed.
            LogHelpers.LogCancelled(logger, ex, "RefreshAsync");
            Status = PatchNotesHelpers.CreateStatus(PatchNotesState.Idle, _currentVersion, repository.Get(), null);
        }
        catch (Exception ex)
        {
            LogHelpers.LogCaught(logger, ex, LogLevel.Warning, "RefreshAsync");
            Status = PatchNotesHelpers.CreateStatus(
                PatchNotesState.Failed, _currentVersion, repository.Get(),
                $"Couldn't load the patch notes: {ex.Message}");
        }
        finally
        {
            // Reached only after a successful wait, because the early return sits before the try.
            _gate.Release();
        }
    }

    public bool TakeIsNewVersion()
    {
        lock (_stateLock)
        {
            if (_versionTaken) return false;
            _versionTaken = true;

            PatchNotesStateEntity state = repository.Get();
            // Computed before the save, so it compares against the previously stored version.
            bool isNew = PatchNotesHelpers.IsNewVersion(state.LastSeenVersion, _currentVersion);

            // Dev builds never commit the version.
            if (!UpdateHelpers.IsDevVersion(_currentVersion) && state.LastSeenVersion != _currentVersion)
            {
                state.LastSeenVersion = _currentVersion;
                try
                {
                    repository.Save(state);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // The failure is only logged; isNew is still returned and _versionTaken stays
                    // set, so this instance does not retry the save.
                    LogHelpers.LogCaught(logger, ex, LogLevel.Warning, "TakeIsNewVersion");
                }
            }

            return isNew;
        }
    }
}
