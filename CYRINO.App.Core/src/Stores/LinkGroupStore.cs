using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Stores;

/// <summary>
/// App-wide channel for <see cref="ContractLink"/>: holds the ETF underlying each widget-link group is currently
/// following and notifies its members when it changes.
/// </summary>
public class LinkGroupStore(ILogger<LinkGroupStore> logger)
{
    private readonly Dictionary<LinkGroup, ContractDto> _contracts = [];
    private int _restoring;

    /// <summary>
    /// Raised whenever a group's underlying changes.
    /// </summary>
    public event Action<LinkGroup, ContractDto>? ContractChanged;

    /// <summary>The ETF underlying the group is currently following, or null when no member has reported one.</summary>
    /// <param name="group">The group to read. <see cref="LinkGroup.None"/> has no underlying and returns null.</param>
    public ContractDto? Get(LinkGroup group) => _contracts.GetValueOrDefault(group);

    /// <summary>
    /// Tells the group to follow <paramref name="contract"/>, notifying its members.
    /// </summary>
    /// <param name="group">The group to update. <see cref="LinkGroup.None"/> never shares, so the call is ignored.</param>
    /// <param name="contract">The ETF underlying to follow.</param>
    public void Set(LinkGroup group, ContractDto contract)
    {
        if (group == LinkGroup.None)
        {
            // Unlinked is logged but never stored, so Get(Unlinked) always stays null.
            logger.Log(ReportLevel, "Unlinked widget -> {Symbol} ({SecurityType}, conId {ConId})", contract.GetDisplayName(), contract.SecurityType, contract.ConId);
            return;
        }

        // Compared by instrument id, not reference: a fresh DTO for the same instrument raises no
        // event, which also stops members that republish on receipt from looping.
        if (Get(group)?.GetInstrumentId() == contract.GetInstrumentId())
        {
            return;
        }

        // Stored before the event fires, so a handler calling Get sees the new underlying.
        _contracts[group] = contract;
        logger.LogInformation("Link group {Group} -> {Symbol} ({SecurityType}, conId {ConId})", group, contract.GetDisplayName(), contract.SecurityType, contract.ConId);
        ContractChanged?.Invoke(group, contract);
    }

    /// <summary>Logs a widget joining a group, and what that group is now following.</summary>
    public void ReportJoined(LinkGroup group) => logger.Log(ReportLevel, "A widget joined link group {Group} (showing {Symbol})", group, Get(group)?.GetDisplayName() ?? "nothing yet");

    /// <summary>
    /// Re-adoption while links are being restored — reports quietly instead of logging every event.
    /// </summary>
    public IDisposable BeginRestore()
    {
        // A counter, not a flag, so nested restore scopes keep logging at Debug until the
        // outermost one is disposed.
        _restoring++;
        return new RestoreScope(this);
    }

    private LogLevel ReportLevel => _restoring > 0 ? LogLevel.Debug : LogLevel.Information;

    private sealed class RestoreScope(LinkGroupStore store) : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            // Guards against double dispose, which would drop the counter below zero and undo
            // another scope's quiet logging.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            store._restoring--;
        }
    }
}
