/*
 * Turns batches of execution reports into fill alerts. Each batch is checked against a set of
 * execution ids already seen, the new executions are logged, and a sound plays when the batch
 * added executions. The first batch after construction or after BeginSession counts as a replay,
 * so it is logged at Debug and never plays a sound. The seen set and the replay flag are shared
 * state guarded by one lock, and logging and sound run only after that lock is released.
 */
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers
{
    /// <summary>
    /// Singleton.  Dedups executions by ExecId (under a Lock), plays the
    /// fill sound for newly seen executions, and logs every new fill.
    /// </summary>
    public class FillAlertManager : IFillAlertManager
    {
        private ISettingsManager _settingsManager;
        private ISoundPlayer _soundPlayer;
        private ILogger<FillAlertManager> _logger;

        /// <summary>
        /// Guards both _seen and _replayPending, and is held only while they are read and updated.
        /// </summary>
        private readonly Lock _lock = new();
        private readonly HashSet<string> _seen = [];
        /// <summary>
        /// Starts true, so the very first batch after construction is treated as a replay, just
        /// like the first batch after BeginSession.
        /// </summary>
        private bool _replayPending = true;

        public FillAlertManager(ISettingsManager settingsManager,
                            ISoundPlayer soundPlayer,
                            ILogger<FillAlertManager> logger)
        {
            _settingsManager = settingsManager;
            _soundPlayer = soundPlayer;
            _logger = logger;
        }


        /// <summary>
        /// Makes the next OnExecutions batch count as replayed on connect, so it is logged at Debug
        /// and plays no sound.
        /// </summary>
        public void BeginSession()
        {
            using (_lock.EnterScope())
            {
                _replayPending = true;
            }
        }


        public int OnExecutions(IReadOnlyList<ExecutionDto> executions)
        {
            int added;
            bool isReplay;
            IReadOnlyList<ExecutionDto> fresh;

            using (_lock.EnterScope())
            {
                // Taken before AddNewExecutions updates _seen, so it lists the executions whose
                // ids were unseen when the call began.
                fresh =
                [
                    .. executions.Where(execution => !_seen.Contains(execution.ExecId))
                ];

                added = FillAlertHelpers.AddNewExecutions(_seen, executions);

                // The flag is read and cleared in the same lock scope, so only one batch per
                // session is treated as the replay.
                isReplay = _replayPending;
                _replayPending = false;
            }

            foreach (ExecutionDto execution in fresh)
            {
                // The account is masked and quantity and price are written as ***. LocalSymbol is
                // used when it is non-empty, otherwise Symbol.
                _logger.Log(isReplay
                                ? LogLevel.Debug
                                : LogLevel.Information,
                            "{Kind}: {Side} {Symbol} ({SecurityType}, {Exchange}) " +
                                "order {OrderId} exec {ExecId} account {Account} " +
                                "qty={Quantity} price={Price}",
                            isReplay
                                ? "Fill (replayed on connect)"
                                : "Fill",
                            execution.Side,
                            string.IsNullOrEmpty(execution.LocalSymbol)
                                ? execution.Symbol
                                : execution.LocalSymbol,
                            execution.SecurityType,
                            execution.Exchange,
                            execution.OrderId,
                            execution.ExecId,
                            LogRedactionHelpers.MaskAccount(execution.Account),
                            "***",
                            "***");
            }

            // A replay returns 0 even when it added ids. For example, 3 unseen executions in the
            // replay batch return 0, while 2 unseen in the next batch return 2 and may play the
            // sound.
            if (isReplay ||
                added == 0)
            {
                return 0;
            }

            // A failure while reading settings or playing the sound is only logged, so the caller
            // still gets the added count.
            try
            {
                if (_settingsManager.GetAppSettings().PlayFillSound)
                {
                    _soundPlayer.PlayFill();
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "The fill sound could not be played");
            }

            return added;
        }

    }
}
