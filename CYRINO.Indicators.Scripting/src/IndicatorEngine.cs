/*
 * Registers the built-in indicator factories when constructed, compiles user scripts into separate
 * load contexts, and computes indicator results for a list of runs over one bar series. Built-ins
 * are fixed after construction; the script map is shared state guarded by _lock, which is held
 * only for short lookups and swaps, never while compiling or computing. Each script is described
 * once right after loading, so a script that throws with no bars is stored with an error rather
 * than a type. Definitions leave the engine only as copies, so callers cannot change the cached
 * ones.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IEngines;
using CYRINO.Contracts.Telemetry;
using CYRINO.Indicators.Scripting.DtoMappings;
using CYRINO.Indicators.Sdk;
using Microsoft.Extensions.Logging;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace CYRINO.Indicators.Scripting;

/// <summary>Hosts the built-in indicators and the user's C# scripts.</summary>
public class IndicatorEngine : IIndicatorEngine
{
    private readonly ILogger<IndicatorEngine> _logger;
    private readonly Lock _lock = new();
    /// <summary>
    /// Maps built-in ids to factories; a new Indicator is made for every run, so no state carries
    /// from one compute to the next.
    /// </summary>
    private readonly Dictionary<string, Func<Indicator>> _builtIns = new();
    private readonly List<IndicatorDefinitionDto> _builtInDefinitions = [];
    /// <summary>
    /// Keyed by definition id. A failed compile is still stored here, so later computes can report
    /// its error instead of a generic message.
    /// </summary>
    private readonly Dictionary<string, LoadedScript> _scripts = new();

    public IndicatorEngine(ILogger<IndicatorEngine> logger = null)
    {
        _logger = logger;
        foreach ((string Name, Func<Indicator> Factory) in BuiltIns.BuiltInIndicators.All)
        {
            string id = IndicatorHelpers.GetBuiltInId(Name);
            _builtIns[id] = Factory;
            // Each built-in is described once up front under the compute budget, and the result
            // becomes its cached definition.
            var output = IndicatorHost.Describe(Factory, IndicatorConstants.ComputeBudget);
            _builtInDefinitions.Add(ToDefinition(id, IndicatorSource.BuiltIn, output));
        }
    }

    public IReadOnlyList<IndicatorDefinitionDto> GetBuiltInDefinitions()
        => [.. _builtInDefinitions.Select(Copy)];

    public string GetSdkAssemblyPath() => typeof(Indicator).Assembly.Location;

    public IndicatorDefinitionDto CompileScript(string definitionId, string fileName, string filePath, string source, CancellationToken cancellationToken = default)
    {
        // Hashed before taking the lock, so saving an unchanged file returns the cached definition
        // without recompiling.
        string hash = ScriptCompiler.GetHash(source);

        using (_lock.EnterScope())
        {
            // Needs both the same id and the same hash; the same id with edited source falls
            // through to a full recompile.
            if (_scripts.TryGetValue(definitionId, out var existing) && existing.Hash == hash)
            {
                return Copy(existing.Definition);
            }
        }

        // Compiling happens outside the lock so computes are not blocked; if two compiles of one
        // id overlap, the one that stores its entry last wins.
        ScriptCompileResult result = ScriptCompiler.Compile(fileName, source, cancellationToken);
        var definition = new IndicatorDefinitionDto
        {
            Id = definitionId,
            Name = Path.GetFileNameWithoutExtension(fileName),
            ShortName = Path.GetFileNameWithoutExtension(fileName),
            Source = IndicatorSource.Script,
            FilePath = filePath,
            Diagnostics = result.Diagnostics
        };

        ScriptLoadContext context = null;
        System.Type type = null;

        if (!result.Success)
        {
            // On compile errors the definition keeps the file-based names and gets no inputs, and
            // no load context is created.
            definition.Error = IndicatorHelpers.DescribeErrors(result.Diagnostics);
        }
        else
        {
            // A fresh context per compile lets the previous version be unloaded on its own when
            // this one replaces it.
            context = new ScriptLoadContext($"script:{fileName}");
            try
            {
                using MemoryStream assemblyStream = new(result.Assembly);
                using MemoryStream pdbStream = new(result.Pdb);
                Assembly assembly = context.LoadFromStream(assemblyStream, pdbStream);
                type = assembly.GetType(result.TypeName, throwOnError: true);

                // Prove the script can actually compute before pretending it loaded.
                System.Type loaded = type;
                // Creating through Create means a constructor exception reaches the catch below as
                // the script's own exception.
                IndicatorOutput output = IndicatorHost.Describe(() => Create(loaded), IndicatorConstants.ComputeBudget);
                // The described definition replaces the file-based one, so the file path and
                // diagnostics must be set again.
                definition = ToDefinition(definitionId, IndicatorSource.Script, output);
                definition.FilePath = filePath;
                definition.Diagnostics = result.Diagnostics;
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Indicator script {File} fails with no bars", fileName);
                definition.Error = $"Fails with no bars: {DescribeException(ex, fileName)}";
                // A null type marks the entry as not runnable and causes the context to be
                // unloaded below.
                type = null;
            }
        }

        using (_lock.EnterScope())
        {
            // The old context is unloaded under the lock while its entry is being replaced.
            if (_scripts.TryGetValue(definitionId, out LoadedScript replaced))
            {
                replaced.Context?.Unload();
            }
            _scripts[definitionId] = new LoadedScript(hash, fileName, context, type, definition);
        }

        if (type is null)
        {
            // On failure the entry keeps only the error definition, so the context holding the
            // unusable assembly is released.
            context?.Unload();
        }

        return Copy(definition);
    }

    public void RemoveScript(string definitionId)
    {
        using (_lock.EnterScope())
        {
            if (_scripts.Remove(definitionId, out LoadedScript removed))
            {
                removed.Context?.Unload();
            }
        }
    }

    /// <summary>
    /// The bars are converted once and shared by every run; results come back in the same order as
    /// runs.
    /// </summary>
    public IReadOnlyList<IndicatorResultDto> Compute(IReadOnlyList<BarDto> bars, bool isIntraday, IReadOnlyList<IndicatorRunDto> runs, TimeSpan budget)
    {
        using TelemetryScope scope = TelemetryCounters.Shared.Time("indicators.compute");
        TelemetryCounters.Shared.Increment("indicators.runs", runs.Count);

        var data = ToBarData(bars, isIntraday);
        var results = new List<IndicatorResultDto>(runs.Count);
        foreach (IndicatorRunDto run in runs)
        {
            results.Add(Compute(data, run, budget));
        }
        return results;
    }

    private IndicatorResultDto Compute(BarData bars, IndicatorRunDto run, TimeSpan budget)
    {
        var result = new IndicatorResultDto
        {
            DefinitionId = run.DefinitionId,
            BarCount = bars.Count
        };

        Func<Indicator> factory = null;
        string fileName = null;
        using (_lock.EnterScope())
        {
            // Script ids are checked first, so a script stored under a built-in id shadows that
            // built-in.
            if (_scripts.TryGetValue(run.DefinitionId, out LoadedScript script))
            {
                fileName = script.FileName;
                System.Type type = script.Type;
                factory = type is not null ? () => Create(type) : null;
                // Carries a stored compile or load error; a script that loaded has none.
                result.Error = script.Definition.Error;
            }
            else
            {
                _builtIns.TryGetValue(run.DefinitionId, out factory);
            }
        }

        if (factory is null)
        {
            // ??= keeps a script's stored error; only an id found in neither map gets this
            // message.
            result.Error ??= "This indicator is not loaded.";
            return result;
        }

        try
        {
            IndicatorOutput output = IndicatorHost.Run(factory, bars, run.Inputs, budget);
            result.Pane = IndicatorPlotDtoMapper.ToPane(output.Pane);
            result.ScaleMin = output.ScaleMin;
            result.ScaleMax = output.ScaleMax;
            result.Decimals = output.Decimals;
            IndicatorPlotDtoMapper indicatorPlotDtoMapper = new();
            result.Plots = [.. output.Plots.Select(indicatorPlotDtoMapper.ToMapped)];
        }
        catch (Exception ex)
        {
            // Logged at debug level because the failure is already returned to the user in
            // result.Error.
            _logger?.LogDebug(ex, "Indicator {File} failed to compute", fileName);
            result.Error = DescribeException(ex, fileName);
            // Plots are cleared so a failed run never returns partial output.
            result.Plots = [];
        }

        return result;
    }

    /// <summary>Calling <c>Activator.CreateInstance</c> directly would hide the script's own exception behind a
    /// <see cref="TargetInvocationException"/>, which is all the user would see.</summary>
    private static Indicator Create(System.Type type)
    {
        try
        {
            return (Indicator)Activator.CreateInstance(type);
        }
        catch (TargetInvocationException tie) when (tie.InnerException is not null)
        {
            // Rethrows the inner exception with its original stack trace, which DescribeException
            // then searches for a script line. If InnerException is null, the filter does not
            // match and the wrapper propagates unchanged.
            ExceptionDispatchInfo.Capture(tie.InnerException).Throw();
            throw;
        }
    }

    /// <summary>
    /// Splits the bars into parallel arrays indexed by bar position, with volume converted to
    /// double, and attaches the trade-day time zone.
    /// </summary>
    private static BarData ToBarData(IReadOnlyList<BarDto> bars, bool isIntraday)
    {
        int count = bars.Count;
        var times = new DateTimeOffset[count];
        var open = new double[count];
        var high = new double[count];
        var low = new double[count];
        var close = new double[count];
        var volume = new double[count];
        for (int i = 0; i < count; i++)
        {
            BarDto bar = bars[i];
            times[i] = bar.Time;
            open[i] = bar.Open;
            high[i] = bar.High;
            low[i] = bar.Low;
            close[i] = bar.Close;
            volume[i] = (double)bar.Volume;
        }
        return new BarData(times, open, high, low, close, volume, isIntraday, TradeJournalHelpers.GetTradeDayTimeZone());
    }

    /// <summary>
    /// ShortName falls back to Name when the indicator gives none.
    /// </summary>
    private static IndicatorDefinitionDto ToDefinition(string id, IndicatorSource source, IndicatorOutput output)
    {
        IndicatorInputDtoMapper indicatorInputDtoMapper = new();
        return new IndicatorDefinitionDto
        {
            Id = id,
            Name = output.Name,
            ShortName = output.ShortName ?? output.Name,
            Source = source,
            Pane = IndicatorPlotDtoMapper.ToPane(output.Pane),
            Inputs = [.. output.Inputs.Select(indicatorInputDtoMapper.ToMapped)]
        };
    }

    /// <summary>The message is all the script author gets back in the UI, so it carries a line number when it has one
    /// (a recursive script throws a bare <see cref="InsufficientExecutionStackException"/> with no location).</summary>
    private static string DescribeException(Exception ex, string fileName)
    {
        // A timeout already has a message meant for the user; any other exception is prefixed with
        // its type name, e.g. "NullReferenceException: ...".
        string message = ex switch
        {
            IndicatorTimeoutException => ex.Message,
            InsufficientExecutionStackException => "Recursion too deep: stopped before the stack ran out.",
            _ => $"{ex.GetType().Name}: {ex.Message}"
        };

        // Built-ins and runs with no loaded script have no file name, so no line is looked up.
        if (fileName is null)
        {
            return message;
        }

        int? line = new System.Diagnostics.StackTrace(ex, fNeedFileInfo: true)
            .GetFrames()
            .FirstOrDefault(x => x.GetFileName() == fileName && x.GetFileLineNumber() > 0)?
            .GetFileLineNumber();

        return line is { } l ? $"line {l}: {message}" : message;
    }

    /// <summary>
    /// Inputs are copied one by one and diagnostics go into a new list, so callers cannot reach the
    /// cached definition's collections.
    /// </summary>
    private static IndicatorDefinitionDto Copy(IndicatorDefinitionDto source)
        => new()
    {
        Id = source.Id,
        Name = source.Name,
        ShortName = source.ShortName,
        Source = source.Source,
        Pane = source.Pane,
        Inputs = [.. source.Inputs.Select(x => new IndicatorInputDto
        {
            Name = x.Name,
            Type = x.Type,
            DefaultValue = x.DefaultValue,
            Min = x.Min,
            Max = x.Max,
            Step = x.Step
        })],
        FilePath = source.FilePath,
        IsCompiling = source.IsCompiling,
        Error = source.Error,
        Diagnostics = [.. source.Diagnostics]
    };

    /// <summary>
    /// Context and Type are null when compiling failed; Definition then holds the error shown to
    /// the user.
    /// </summary>
    private sealed record LoadedScript(string Hash, string FileName, ScriptLoadContext Context, System.Type Type, IndicatorDefinitionDto Definition);
}
