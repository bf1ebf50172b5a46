/*
 * Keeps a directory of C# indicator scripts: it seeds the directory from workspace entries, reads
 * scripts on request and reports which file names changed. Changes arrive through a
 * FileSystemWatcher, or through a polling timer whose Scan compares a snapshot of name, length and
 * last write time when the watcher cannot start or reports an error. Both paths call Queue, which
 * collects names in a pending set and restarts a one-shot debounce timer. When that timer fires,
 * Flush updates the snapshot for those names and raises Changed once for the batch. One lock
 * guards the watcher, the timers, the pending set, the snapshot and the disposed flag.
 */
using System.Collections.Generic;
using CYRINO.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;

namespace CYRINO.Repository.Repositories
{
	public class IndicatorScriptRepository : IIndicatorScriptRepository, IDisposable
	{
		public IndicatorScriptRepository(TimeProvider timeProvider, ILogger<IndicatorScriptRepository> logger) : this(timeProvider, AppPathHelpers.GetIndicatorsDirectory(), logger)
		{
		}

		/// <summary>
		/// Raised from the debounce timer callback with every name changed since the last flush,
		/// including names of deleted files.
		/// </summary>
		public event Action<IReadOnlyCollection<string>> Changed;

		public IndicatorScriptRepository(TimeProvider timeProvider, string directory, ILogger<IndicatorScriptRepository> logger = null)
		{
			_timeProvider = timeProvider;
			_directory = directory;
			_logger = logger;
		}

		public string GetDirectory()
		{
			return _directory;
		}

		/// <summary>
		/// initialized is read before the directory is created, so FirstRunOnly entries are written
		/// only when the directory did not exist before this call. Each entry is copied from
		/// CopyFrom if that is set, or else written from Content. IO and access failures are logged
		/// per file, and the loop moves on to the next entry.
		/// </summary>
		public void EnsureWorkspace(IReadOnlyList<IndicatorWorkspaceFileEntity> files)
		{
			bool initialized = Directory.Exists(_directory);
			Directory.CreateDirectory(_directory);
			foreach (IndicatorWorkspaceFileEntity file in files)
			{
				string path = Path.Combine(_directory, file.RelativePath);
				try
				{
					if ((file.FirstRunOnly && initialized) || (file.KeepExisting && File.Exists(path))) continue;
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					string source = file.CopyFrom;
					if (source != null)
					{
						// A CopyFrom entry never falls back to Content, even when the source is
						// missing. The copy is also skipped when IsSameFile judges the target
						// already current.
						if (File.Exists(source) && IsSameFile(source, path) == false) File.Copy(source, path, true);
						continue;
					}
					if (file.Content != null) File.WriteAllText(path, file.Content);
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
				{
					_logger?.LogCaught(ex);
				}
			}
		}

		/// <summary>
		/// Files that fail to read come back null from Get and are dropped. The rest are sorted by
		/// file name, ignoring case.
		/// </summary>
		public IReadOnlyList<IndicatorScriptEntity> GetAll()
		{
			if (Directory.Exists(_directory) == false) return Array.Empty<IndicatorScriptEntity>();
			List<IndicatorScriptEntity> scripts = [];
			scripts.AddRange(Directory.EnumerateFiles(_directory, "*.cs").Select(Path.GetFileName).Where(x => IsScriptFile(x)).Select(x => Get(x)).Where(x => x != null).OrderBy(x => x.FileName, StringComparer.OrdinalIgnoreCase));
			return scripts;
		}

		/// <summary>
		/// Only a bare script file name is accepted, so a name with directory parts or invalid
		/// characters returns null. A missing or unreadable file also returns null.
		/// </summary>
		public IndicatorScriptEntity Get(string fileName)
		{
			if (IsScriptFile(fileName) == false) return null;
			string path = Path.Combine(_directory, fileName);
			try
			{
				if (File.Exists(path) == false) return null;
				return new IndicatorScriptEntity
				{
					FileName = fileName,
					FilePath = path,
					Source = File.ReadAllText(path),
					ModifiedAt = File.GetLastWriteTimeUtc(path)
				};
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				_logger?.LogCaught(ex);
				return null;
			}
		}

		/// <summary>
		/// Returns at once when a watcher or a poll timer already exists, or after Dispose. If the
		/// watcher cannot be created, polling takes over.
		/// </summary>
		public void StartWatching()
		{
			using var _ = _lock.EnterScope();
			if (_watcher != null || _poll != null || _disposed) return;
			Directory.CreateDirectory(_directory);
			//The snapshot is taken before watching begins so a change made any time after this moment is always seen, by the watcher or by the next scan.
			_snapshot = TakeSnapshot();
			try
			{
				_watcher = new FileSystemWatcher(_directory, "*.cs")
				{
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
					IncludeSubdirectories = false
				};
				_watcher.Created += OnFileEvent;
				_watcher.Changed += OnFileEvent;
				_watcher.Deleted += OnFileEvent;
				_watcher.Renamed += OnRenamed;
				_watcher.Error += OnWatcherError;
				_watcher.EnableRaisingEvents = true;
			}
			catch (Exception ex) when (ex is IOException || ex is PlatformNotSupportedException)
			{
				_logger?.LogCaught(ex, LogLevel.Warning);
				StartPolling();
			}
		}

		/// <summary>
		/// _disposed is set under the lock, so later calls to Queue and Scan and later watcher
		/// error callbacks return early. The watcher and both timers are then released.
		/// </summary>
		public void Dispose()
		{
			using (_lock.EnterScope())
			{
				_disposed = true;
				_watcher?.Dispose();
				_watcher = null;
				_timer?.Dispose();
				_timer = null;
				_poll?.Dispose();
				_poll = null;
			}
			GC.SuppressFinalize(this);
		}

		private void OnFileEvent(object sender, FileSystemEventArgs e)
		{
			Queue(e.Name);
		}

		/// <summary>
		/// Both names are queued, so a rename reports the old name as gone and the new one as
		/// present. Queue drops any side that is not a script name, so renaming a.cs to a.bak
		/// queues only a.cs.
		/// </summary>
		private void OnRenamed(object sender, RenamedEventArgs e)
		{
			Queue(e.OldName);
			Queue(e.Name);
		}

		/// <summary>
		/// Each call pushes the debounce deadline out by ReloadDebounce, so a burst of events
		/// collapses into one Flush, and the set drops duplicate names. The timer is created once
		/// without being armed and is started only by Change.
		/// </summary>
		public void Queue(string fileName)
		{
			if (fileName == null || IsScriptFile(Path.GetFileName(fileName)) == false) return;
			using var scope = _lock.EnterScope();
			if (_disposed) return;
			_pending.Add(Path.GetFileName(fileName));
			_timer ??= _timeProvider.CreateTimer(_ =>
			{
				Flush();
			}, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
			_timer.Change(IndicatorConstants.ReloadDebounce, Timeout.InfiniteTimeSpan);
		}

		/// <summary>
		/// Copies and clears the pending names under the lock, then refreshes the snapshot for just
		/// those names: present files get their current length and time, and missing ones are
		/// removed. This stops the next Scan from reporting the same change again.
		/// </summary>
		private void Flush()
		{
			string[] files;
			using (_lock.EnterScope())
			{
				if (_pending.Count == 0) return;
				files = [.. _pending];
				_pending.Clear();
				Dictionary<string, (long Length, DateTime Modified)> current = TakeSnapshot();
				foreach (string file in files)
				{
					if (current.TryGetValue(file, out (long Length, DateTime Modified) entry))
					{
						_snapshot[file] = entry;
						continue;
					}
					_snapshot.Remove(file);
				}
			}
			// Invoked after the lock is released, so handlers do not run while holding it.
			Changed?.Invoke(files);
		}

		/// <summary>
		/// After the watcher is dropped, one Scan runs straight away outside the lock to pick up
		/// differences since the last snapshot.
		/// </summary>
		private void OnWatcherError(object sender, ErrorEventArgs e)
		{
			using (_lock.EnterScope())
			{
				if (_disposed) return;
				//The watcher is disposed outright rather than re-armed, polling picks the rest up on a fixed cycle.
				_watcher?.Dispose();
				_watcher = null;
				StartPolling();
			}
			Scan();
		}

		/// <summary>
		/// Every caller holds the lock. The ??= keeps at most one poll timer, which runs Scan every
		/// PollInterval, starting one interval from now.
		/// </summary>
		private void StartPolling()
		{
			_poll ??= _timeProvider.CreateTimer(_ =>
			{
				Scan();
			}, null, IndicatorConstants.PollInterval, IndicatorConstants.PollInterval);
		}

		/// <summary>
		/// A name counts as changed when it is new or its length or time differs. A name in the old
		/// snapshot but absent now counts as deleted. For example, stored {a.cs:(10,t1)} against
		/// current {a.cs:(12,t2), b.cs:(5,t3)} yields a.cs and b.cs. The snapshot is replaced
		/// whole, and the names are queued after the lock is released.
		/// </summary>
		public void Scan()
		{
			List<string> changed;
			Dictionary<string, (long Length, DateTime Modified)> current;
			using (_lock.EnterScope())
			{
				if (_disposed) return;
				current = TakeSnapshot();
				List<string> results = [];
				results.AddRange(current.Where(x =>
				{
					if (_snapshot.TryGetValue(x.Key, out (long Length, DateTime Modified) previous))
					{
						return previous.Length != x.Value.Length || previous.Modified != x.Value.Modified;
					}
					return true;
				}).Select(x => x.Key));
				results.AddRange(_snapshot.Keys.Where(x => current.ContainsKey(x) == false));
				changed = results;
				_snapshot = current;
			}
			foreach (string file in changed)
			{
				Queue(file);
			}
		}

		/// <summary>
		/// A missing directory gives an empty map. An IO or access failure during enumeration
		/// returns the entries collected so far.
		/// </summary>
		private Dictionary<string, (long Length, DateTime Modified)> TakeSnapshot()
		{
			Dictionary<string, (long Length, DateTime Modified)> snapshot = new Dictionary<string, (long Length, DateTime Modified)>(StringComparer.Ordinal);
			try
			{
				if (Directory.Exists(_directory) == false) return snapshot;
				foreach (FileInfo file in new DirectoryInfo(_directory).EnumerateFiles("*.cs"))
				{
					if (IsScriptFile(file.Name) == false) continue;
					snapshot[file.Name] = (file.Length, file.LastWriteTimeUtc);
				}
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				_logger?.LogCaught(ex);
			}
			return snapshot;
		}

		/// <summary>
		/// Trend.cs passes, while .Trend.cs, ~Trend.cs and sub/Trend.cs fail. The extension is
		/// matched in any case.
		/// </summary>
		private static bool IsScriptFile(string fileName)
		{
			return fileName.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) && fileName.StartsWith('.') == false && fileName.StartsWith('~') == false && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && Path.GetFileName(fileName) == fileName;
		}

		/// <summary>
		/// The contents are not compared. The target counts as current when it has the same length
		/// and was last written no earlier than the source.
		/// </summary>
		private static bool IsSameFile(string source, string target)
		{
			if (File.Exists(target) == false) return false;
			FileInfo one = new FileInfo(source);
			FileInfo two = new FileInfo(target);
			return one.Length == two.Length && one.LastWriteTimeUtc <= two.LastWriteTimeUtc;
		}

		private readonly string _directory;
		private readonly TimeProvider _timeProvider;
		private FileSystemWatcher _watcher;
		private ITimer _timer;
		private ITimer _poll;
		private bool _disposed;
		private readonly Lock _lock = new Lock();
		/// <summary>
		/// Names waiting for the next Flush. The ordinal comparison keeps names that differ only in
		/// case separate.
		/// </summary>
		private readonly HashSet<string> _pending = new HashSet<string>(StringComparer.Ordinal);
		/// <summary>
		/// The last known length and write time for each script name, replaced or updated by
		/// StartWatching, Flush and Scan.
		/// </summary>
		private Dictionary<string, (long Length, DateTime Modified)> _snapshot = new Dictionary<string, (long Length, DateTime Modified)>();
		private readonly ILogger<IndicatorScriptRepository> _logger;
	}
}
