/*
 * Gathers the app's log files and a text summary of the environment and settings so they can be
 * exported. The export is either a single text or a zip archive written to a caller's stream. Both
 * paths locate the source files in the logs directory and build the summary from the update,
 * settings and gateway managers. The heavy building then runs on a thread-pool thread.
 */
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class LogExportManager : ILogExportManager
{
	private ISettingsManager _settingsManager;
	private IGatewayManager _gatewayManager;
	private IUpdateManager _updateManager;
	private TimeProvider _timeProvider;
	private ILogger<LogExportManager> _logger;

	public LogExportManager(ISettingsManager settingsManager, IGatewayManager gatewayManager, IUpdateManager updateManager, TimeProvider timeProvider, ILogger<LogExportManager> logger)
	{
		_settingsManager = settingsManager;
		_gatewayManager = gatewayManager;
		_updateManager = updateManager;
		_timeProvider = timeProvider;
		_logger = logger;
	}

	public string GetLogsDirectory()
	{
		var directory = AppPathHelpers.GetLogsDirectory();

		// Creates the directory if it doesn't exist, so the export helpers always receive a
		// directory that exists.
		Directory.CreateDirectory(directory);

		return directory;
	}

	public string GetExportFileName()
	{
		return LogExportHelpers.GetExportFileName(_timeProvider.GetLocalNow());
	}

	public IReadOnlyList<string> GetSummary()
	{
		var environment = LogExportHelpers.DescribeEnvironment(_updateManager.Status.CurrentVersion, null);
		var settings = LogExportHelpers.DescribeSettings(_settingsManager.GetAppSettings(), _settingsManager.GetFlexSettings(), _gatewayManager.GetLastStartRequest(), Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

		// Environment lines come first, followed by settings lines.
		return [.. environment, .. settings];
	}

	public async Task<string> GetExportTextAsync(CancellationToken cancellationToken = default)
	{
		var files = LogExportHelpers.GetExportSources(GetLogsDirectory(), 3);
		var summary = string.Join(Environment.NewLine, GetSummary());

		// The token only prevents the work from starting. Once BuildExportText runs, cancelling
		// doesn't stop it.
		return await Task.Run(() => LogExportHelpers.BuildExportText(summary, files, 512 * 1024L), cancellationToken);
	}

	public async Task ExportAsync(Stream destination, CancellationToken cancellationToken = default)
	{
		var directory = GetLogsDirectory();
		var files = LogExportHelpers.GetExportSources(directory, 3);

		_logger.LogInformation("Exporting {Count} log files from {Directory}", files.Count, directory);

		var summary = string.Join(Environment.NewLine, GetSummary()) + Environment.NewLine;

		// The archive is built in memory first, so if WriteZip throws, nothing reaches the
		// destination.
		using var buffer = new MemoryStream();
		await Task.Run(() => LogExportHelpers.WriteZip(buffer, files, summary), cancellationToken);

		// Writing leaves the position at the end. Without this reset, CopyToAsync would copy
		// nothing.
		buffer.Position = 0;
		await buffer.CopyToAsync(destination, cancellationToken);

		_logger.LogInformation("Log export written ({Bytes} bytes)", buffer.Length);
	}
}
