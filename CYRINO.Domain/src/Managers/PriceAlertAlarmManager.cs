/*
 * Tracks triggered price alerts that have not been dismissed and repeats an alarm sound while any
 * remain. One lock guards both the pending list and the timer. IsRinging is simply whether the
 * timer exists. Changed is raised after the lock is released, and only when the list actually
 * changed.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Domain-level authority for pending unacknowledged price alerts. Owns audio
/// playback (shared across every UI) and exposes pending alerts plus a Changed
/// event so screens and the nav badge render a single source of truth.
/// </summary>
public class PriceAlertAlarmManager : IPriceAlertAlarmManager
{
	private ISoundPlayer _soundPlayer;
	private TimeProvider _timeProvider;
	private Microsoft.Extensions.Logging.ILogger<PriceAlertAlarmManager> _logger;

	public PriceAlertAlarmManager(
		ISoundPlayer soundPlayer,
		TimeProvider timeProvider,
		Microsoft.Extensions.Logging.ILogger<PriceAlertAlarmManager> logger)
	{
		_soundPlayer = soundPlayer;
		_timeProvider = timeProvider;
		_logger = logger;
	}

	private readonly Lock _lock = new();
	private readonly List<PriceAlertDto> _pending = [];
	private ITimer? _timer;

	public event Action? Changed;

	public bool IsRinging
	{
		get
		{
			using (_lock.EnterScope())
				return _timer is not null;
		}
	}

	public IReadOnlyList<PriceAlertDto> GetPending()
	{
		using (_lock.EnterScope())
			return [.. _pending];
	}

	public void OnTriggered(PriceAlertDto alert)
	{
		using (_lock.EnterScope())
		{
			// Removing by Id first means a re-triggered alert replaces its earlier entry and moves
			// to the end rather than appearing twice.
			_pending.RemoveAll(x => x.Id == alert.Id);
			_pending.Add(alert);
			// A zero due time plays at once, then every AlarmRepeatInterval; an existing timer is
			// kept, so further triggers do not restart the cycle.
			_timer ??= _timeProvider.CreateTimer(
				_ =>
				{
					using (_lock.EnterScope())
					{
						if (_pending.Count == 0)
							return;
					}

					// Played outside the lock so a slow player does not block callers; a failure
					// is logged and the timer keeps repeating.
					try
					{
						_soundPlayer.PlayAlarm();
					}
					catch (Exception ex)
					{
						_logger.LogCaught(ex, Microsoft.Extensions.Logging.LogLevel.Warning);
					}
				},
				state: null,
				dueTime: TimeSpan.Zero,
				period: PriceAlertConstants.AlarmRepeatInterval);
		}

		Changed?.Invoke();
	}

	public void Dismiss(string id)
	{
		using (_lock.EnterScope())
		{
			var removed = _pending.RemoveAll(x => x.Id == id);
			// An unknown id changes nothing and raises no Changed event.
			if (removed == 0)
				return;

			// The timer stops only when the last pending alert is dismissed.
			if (_pending.Count == 0)
			{
				_timer?.Dispose();
				_timer = null;
			}
		}

		Changed?.Invoke();
	}

	public void DismissAll()
	{
		using (_lock.EnterScope())
		{
			if (_pending.Count == 0)
				return;

			_pending.Clear();
			_timer?.Dispose();
			_timer = null;
		}

		Changed?.Invoke();
	}
}
