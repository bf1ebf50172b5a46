/*
 * Sets up Serilog as the static logger, writing a daily rolling file under the logs directory in
 * which every line is rendered and then passed through redaction. The log level is governed by a
 * shared switch that LogSettingsWatcher keeps in step with the DetailedLogging setting. Avalonia's
 * log output and unhandled exceptions feed into the same file. Configure must run before the other
 * members, because they log through the static Log.Logger and events written before it is replaced
 * are dropped by Serilog's default silent logger.
 */
using System.Globalization;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Ibkr;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;
using AvaloniaLogEventLevel = Avalonia.Logging.LogEventLevel;

namespace CYRINO.App.Logging;

/// <summary>
///     Diagnostics logging to a rolling file in the data directory. Avalonia's own log output is routed into the
///     same log and every unhandled exception, on the UI thread or otherwise, is recorded. Toggling detailed
///     logging lowers the minimum level to Debug; the settings watcher logs each setting that changes.
/// </summary>
public static class AppLogging
{
    /// <summary>
    /// Changing this switch takes effect on the live logger without rebuilding it; only SetDetailed
    /// moves it between Information and Debug.
    /// </summary>
    public static LoggingLevelSwitch LevelSwitch { get; } = new(LogEventLevel.Information);

    /// <summary>
    /// As a property, it builds the context logger from the current Log.Logger on every use, so it
    /// picks up the logger installed by Configure.
    /// </summary>
    private static Serilog.ILogger Startup => Log.ForContext<CYRINO.App.Program>();

    public static void Configure()
    {
        // The user profile path is handed to the redacting formatter with every rendered line.
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // ThreadId comes from ThreadIdEnricher, and {Message:l} writes string values without
        // quotes.
        var console = new MessageTemplateTextFormatter(
            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] ({ThreadId}) {SourceContext}: {Message:l}{NewLine}{Exception}",
            CultureInfo.InvariantCulture);

        // "Microsoft" and "System" sources are held at Warning, except hosting lifetime at
        // Information; the switch governs everything else. The file sink itself passes Verbose, so
        // the switch alone filters. With daily rolling, the date goes into "lt-.log" before the
        // extension. A file that reaches 20 MB rolls to a new one, and 7 files are kept.
        // Unbuffered, shared writes let each event land immediately even if another process has
        // the file open.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(LevelSwitch)
            .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
            .MinimumLevel.Override("Microsoft.Hosting.Lifetime", LogEventLevel.Information)
            .MinimumLevel.Override("System", LogEventLevel.Warning)
            .Enrich.FromLogContext()
            .Enrich.With(new ThreadIdEnricher())
            .WriteTo.File(new RedactingTextFormatter(console, home),
                Path.Combine(AppPathHelpers.GetLogsDirectory(), "lt-.log"),
                LogEventLevel.Verbose,
                20 * 1024 * 1024,
                null,
                buffered: false,
                shared: true,
                retainedFileCountLimit: 7,
                encoding: null,
                flushToDiskInterval: null,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true)
            .CreateLogger();
    }

    /// <summary>
    /// Detailed mode goes down to Debug only, so Verbose events stay filtered either way.
    /// </summary>
    public static void SetDetailed(bool detailed) =>
        LevelSwitch.MinimumLevel = detailed ? LogEventLevel.Debug : LogEventLevel.Information;

    /// <summary>
    /// Unobserved task exceptions are logged as Error and do not end the process; AppDomain
    /// exceptions are logged as Fatal.
    /// </summary>
    public static void RegisterCrashHandlers()
    {
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            Startup.Fatal(e.ExceptionObject as Exception, "Unhandled exception (terminating: {IsTerminating})", e.IsTerminating);
            // When the runtime is terminating, closing and flushing ensures the fatal line reaches
            // the file before the process exits.
            if (e.IsTerminating) Log.CloseAndFlush();
        };
        TaskScheduler.UnobservedTaskException += (_, e) => Startup.Error(e.Exception, "Unobserved task exception");
    }

    /// <summary>
    /// The sink is installed at Warning before setup, and the UI thread handler only logs; it does
    /// not mark the exception handled.
    /// </summary>
    public static AppBuilder LogToFile(this AppBuilder builder)
    {
        Avalonia.Logging.Logger.Sink = new AvaloniaLogSink(AvaloniaLogEventLevel.Warning);
        return builder.AfterSetup(_ =>
        {
            Avalonia.Threading.Dispatcher.UIThread.UnhandledException += (_, e) =>
                Startup.Fatal(e.Exception, "Unhandled exception on the UI thread");
        });
    }

    public static void WriteStartupHeader(IServiceProvider services)
    {
        // A missing entry assembly or attribute yields null, which is logged as "unknown".
        var version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        Startup.Information("==== Limitless Workstation {Version} starting ====", version ?? "unknown");
        Startup.Information("IBKR.Net: {Version}", IbkrNetInfo.Version);
        Startup.Information("Log level: {Level}", LevelSwitch.MinimumLevel);
        try
        {
            // Each summary line is written as its own entry, so it gets its own timestamp and
            // prefix.
            foreach (var line in services.GetRequiredService<ILogExportManager>().GetSummary())
                Startup.Information("{Line}", line);
        }
        catch (Exception ex)
        {
            // The summary must never keep the app from starting.
            Startup.Warning(ex, "Settings summary unavailable");
        }
    }

    /// <summary>
    /// Only Moved and Failed write a line; any other result leaves the log untouched.
    /// </summary>
    public static void WriteAppDataMigration(AppDataMigrationResult result, Exception? error)
    {
        switch (result)
        {
            case AppDataMigrationResult.Moved:
                Startup.Information("Moved the app data from {Legacy} to {Directory} (renamed to Limitless Workstation)",
                    AppPathHelpers.GetLegacyAppDataDirectory(), AppPathHelpers.GetRenamedAppDataDirectory());
                break;
            case AppDataMigrationResult.Failed:
                Startup.Warning(error, "Could not move the app data from {Legacy} to {Directory}; using the old folder, tried again on the next start",
                    AppPathHelpers.GetLegacyAppDataDirectory(), AppPathHelpers.GetRenamedAppDataDirectory());
                break;
        }
    }

    /// <summary>
    /// Passing false means shutdown did not finish within its time limit.
    /// </summary>
    public static void WriteShutdown(bool completed) =>
        Startup.Information(completed
            ? "==== Limitless Workstation exited cleanly ===="
            : "==== Limitless Workstation exited (shutdown timed out) ====");
}

/// <summary>
///     Routes Avalonia's own log output into Serilog, so it lands in the log file with everything else.
/// </summary>
public sealed class AvaloniaLogSink : Avalonia.Logging.ILogSink
{
    /// <summary>
    /// Fixed at construction; LogToFile passes Warning.
    /// </summary>
    private readonly AvaloniaLogEventLevel _minimumLevel;

    public AvaloniaLogSink(AvaloniaLogEventLevel minimumLevel) => _minimumLevel = minimumLevel;

    /// <summary>
    /// The area is ignored; only the level is compared with the threshold.
    /// </summary>
    public bool IsEnabled(AvaloniaLogEventLevel level, string area) => level >= _minimumLevel;

    /// <summary>
    /// The overload without values forwards an empty array, so both entry points share one filter
    /// and formatting path.
    /// </summary>
    public void Log(AvaloniaLogEventLevel level, string area, object? source, string messageTemplate) =>
        Log(level, area, source, messageTemplate, []);

    public void Log(AvaloniaLogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
    {
        if (!IsEnabled(level, area)) return;

        // The source's type name is placed first in the values to match the {AvaloniaSource}
        // placeholder prepended to the template. Avalonia's own values therefore shift one place
        // and still line up with their placeholders. The area becomes part of SourceContext, so
        // lines read like "Avalonia.<area>".
        Serilog.Log.ForContext("SourceContext", "Avalonia." + area)
            .Write(ToSerilog(level), "{AvaloniaSource}: " + messageTemplate, [source?.GetType().Name, .. propertyValues]);
    }

    /// <summary>
    /// Any level not listed, including Avalonia's Fatal, maps to Serilog Fatal.
    /// </summary>
    private static Serilog.Events.LogEventLevel ToSerilog(AvaloniaLogEventLevel level) => level switch
    {
        AvaloniaLogEventLevel.Verbose => Serilog.Events.LogEventLevel.Verbose,
        AvaloniaLogEventLevel.Debug => Serilog.Events.LogEventLevel.Debug,
        AvaloniaLogEventLevel.Information => Serilog.Events.LogEventLevel.Information,
        AvaloniaLogEventLevel.Warning => Serilog.Events.LogEventLevel.Warning,
        AvaloniaLogEventLevel.Error => Serilog.Events.LogEventLevel.Error,
        _ => Serilog.Events.LogEventLevel.Fatal
    };
}

/// <summary>
///     Logs every setting line that changed, with its new value.
/// </summary>
public sealed class LogSettingsWatcher : IHostedService
{
    private readonly ISettingsManager _settingsManager;
    private readonly IGatewayManager _gatewayManager;
    private readonly ILogger<LogSettingsWatcher> _logger;
    /// <summary>
    /// The snapshot in _lines is read and replaced only under this lock.
    /// </summary>
    private readonly Lock _lock = new();
    private IReadOnlyList<string> _lines = [];

    public LogSettingsWatcher(ISettingsManager settingsManager, IGatewayManager gatewayManager, ILogger<LogSettingsWatcher> logger)
    {
        _settingsManager = settingsManager;
        _gatewayManager = gatewayManager;
        _logger = logger;
    }

    /// <summary>
    /// Applying DetailedLogging and taking the baseline snapshot before subscribing means the first
    /// change event reports only real differences.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        var settings = _settingsManager.GetAppSettings();
        AppLogging.SetDetailed(settings.DetailedLogging);
        lock (_lock) _lines = Describe(settings, _settingsManager.GetFlexSettings());

        _settingsManager.AppSettingsChanged += OnAppSettingsChanged;
        _settingsManager.FlexSettingsChanged += OnFlexSettingsChanged;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _settingsManager.AppSettingsChanged -= OnAppSettingsChanged;
        _settingsManager.FlexSettingsChanged -= OnFlexSettingsChanged;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Every app settings change re-applies the level switch before diffing, so toggling detailed
    /// logging works even when no line is logged.
    /// </summary>
    private void OnAppSettingsChanged(CYRINO.Contracts.Dtos.Settings.AppSettingsDto settings)
    {
        AppLogging.SetDetailed(settings.DetailedLogging);
        LogChanges(Describe(settings, _settingsManager.GetFlexSettings()));
    }

    /// <summary>
    /// A flex change re-reads the current app settings, so the description always covers both sets.
    /// </summary>
    private void OnFlexSettingsChanged(CYRINO.Contracts.Dtos.Flex.FlexSettingsDto flex) =>
        LogChanges(Describe(_settingsManager.GetAppSettings(), flex));

    /// <summary>
    /// The gateway's last start request is included in the description, but it is read only when a
    /// settings event fires or at start.
    /// </summary>
    private IReadOnlyList<string> Describe(CYRINO.Contracts.Dtos.Settings.AppSettingsDto settings, CYRINO.Contracts.Dtos.Flex.FlexSettingsDto flex) =>
        LogExportHelpers.DescribeSettings(settings, flex, _gatewayManager.GetLastStartRequest(), null);

    /// <summary>
    /// Except is set-based: it reports only lines that are new, collapses duplicates, and never
    /// logs removed lines. For example, old ["A=1","B=2"] and new ["A=1","B=3"] log just "B=3". The
    /// result is materialized inside the lock, and logging happens outside it.
    /// </summary>
    private void LogChanges(IReadOnlyList<string> lines)
    {
        IEnumerable<string> changed;
        lock (_lock)
        {
            changed = lines.Except(_lines).ToList();
            _lines = lines;
        }

        foreach (var line in changed)
            _logger.LogInformation("Setting changed: {Setting}", line);
    }
}

/// <summary>
/// Renders the whole line, message and exception text included, into a buffer, then writes it to
/// the output only after LogRedactionHelpers.Redact has processed it with the home directory.
/// </summary>
public sealed class RedactingTextFormatter : ITextFormatter
{
    private readonly ITextFormatter _inner;
    private readonly string _homeDirectory;

    public RedactingTextFormatter(ITextFormatter inner, string homeDirectory)
    {
        _inner = inner;
        _homeDirectory = homeDirectory;
    }

    public void Format(LogEvent logEvent, TextWriter output)
    {
        using var buffer = new StringWriter(CultureInfo.InvariantCulture);
        _inner.Format(logEvent, buffer);
        output.Write(LogRedactionHelpers.Redact(buffer.ToString(), _homeDirectory));
    }
}

/// <summary>
/// Records the managed id of the thread making the logging call; AddPropertyIfAbsent leaves a
/// ThreadId already set, for example through LogContext, unchanged.
/// </summary>
public sealed class ThreadIdEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory) =>
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ThreadId", Environment.CurrentManagedThreadId));
}
