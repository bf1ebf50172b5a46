/*
 * Keeps the indicator catalogue, made of built-in definitions from the engine plus user scripts
 * compiled from the repository, and computes indicator results for a set of bars. RunAsync
 * prepares the workspace, subscribes to file changes, loads every script and then waits until
 * cancelled; watcher events reach the same ReloadAsync path. ReloadAsync first marks each affected
 * script as compiling under _lock and raises DefinitionsChanged, then compiles the files one by
 * one on the thread pool while holding _compile. _lock guards _scripts, which GetDefinitions,
 * GetDefinition and Compute read while compiles replace its entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IEngines;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Indicators;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

//Implements IIndicatorManager.
//The definition list is the built-ins followed by the scripts, each read under the lock.
//A compile or watcher pass is bracketed by _compile, so passes run one at a time.
public class IndicatorManager : IIndicatorManager
{
    private IIndicatorEngine _engine;

    private IIndicatorScriptRepository _repository;

    private IMessageLogManager _messageLogManager;

    private ILogger<IndicatorManager> _logger;

    private readonly Lock _lock = new();

    /// <summary>
    /// Keyed by the script id derived from the file name; an entry is replaced on every reload and
    /// removed when its file is gone.
    /// </summary>
    private readonly Dictionary<string, IndicatorDefinitionDto> _scripts = new();

    /// <summary>
    /// A count of one lets only one compile pass hold it at a time; later passes wait their turn.
    /// </summary>
    private readonly SemaphoreSlim _compile = new(1, 1);

    private IReadOnlyList<IndicatorDefinitionDto> _builtIns;

    public IndicatorManager(IIndicatorEngine engine, IIndicatorScriptRepository repository,
        IMessageLogManager messageLogManager, ILogger<IndicatorManager> logger)
    {
        _engine = engine;
        _repository = repository;
        _messageLogManager = messageLogManager;
        _logger = logger;
    }

    public event Action<IReadOnlyCollection<string>> DefinitionsChanged;

    /// <summary>
    /// Fetched from the engine on first access and cached for the manager's lifetime; both readers
    /// touch it only while holding _lock.
    /// </summary>
    private IReadOnlyList<IndicatorDefinitionDto> BuiltIns => _builtIns ??= _engine.GetBuiltInDefinitions();

    public IReadOnlyList<IndicatorDefinitionDto> GetDefinitions()
    {
        using (_lock.EnterScope())
        {
            List<IndicatorDefinitionDto> list = [];
            list.AddRange(BuiltIns);
            // Scripts are sorted by name, ignoring case in the current culture, so their order
            // does not depend on dictionary order; built-ins keep the engine's order ahead of
            // them.
            list.AddRange(_scripts.Values.OrderBy(static x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            return list.AsReadOnly();
        }
    }

    public IndicatorDefinitionDto GetDefinition(string definitionId)
    {
        using (_lock.EnterScope())
        {
            // Script ids are checked first, so a script with the same id as a built-in shadows it
            // here. If neither matches, the result is null.
            return _scripts.TryGetValue(definitionId, out IndicatorDefinitionDto script)
                ? script : BuiltIns.FirstOrDefault(x => x.Id == definitionId);
        }
    }

    public string GetScriptsDirectory()
    {
        return _repository.GetDirectory();
    }

    //The workspace and the watcher are set up inside the run rather than in the constructor.
    public async Task RunAsync(CancellationToken stoppingToken)
    {
        try
        {
            // Only IO and permission failures are caught and logged as warnings so startup
            // continues; any other exception leaves RunAsync.
            _repository.EnsureWorkspace(IndicatorWorkspaceHelpers.GetFiles(_engine.GetSdkAssemblyPath(),
                Environment.Version.Major));
        }
        catch (Exception e) when(e is IOException or UnauthorizedAccessException)
        {
            _messageLogManager.Add(MessageSeverity.Warning, "Indicators",
                $"Couldn't set up the indicators folder {_repository.GetDirectory()}: {e.Message}", e);
        }

        // Subscribed before watching starts, so change events raised once the watcher runs reach
        // OnFilesChanged.
        _repository.Changed += OnFilesChanged;

        try
        {
            _repository.StartWatching();
            List<string> files = _repository.GetAll().Select(static x => x.FileName).ToList();
            await ReloadAsync(files, stoppingToken);
            // Keeps the run alive until the token is cancelled; the resulting
            // OperationCanceledException is logged and the finally block unsubscribes.
            await Task.Delay(Timeout.Infinite, stoppingToken);
        }
        catch (OperationCanceledException e)
        {
            LogHelpers.LogCancelled(_logger, e, nameof(RunAsync));
        }
        finally
        {
            _repository.Changed -= OnFilesChanged;
        }
    }

    public IndicatorInstanceDto CreateInstance(string definitionId)
    {
        // An unknown id is reported as a bad request rather than returning null.
        IndicatorDefinitionDto definition = GetDefinition(definitionId)
            ?? throw new DrabeTiaBadRequestException(ValidationCodes.IndicatorValidationCodes.IndicatorNotFound
                .GetValidationMessage(definitionId));
        return new IndicatorInstanceDto
        {
            DefinitionId = definition.Id,
            Inputs = IndicatorHelpers.GetDefaultInputs(definition),
        };
    }

    public IndicatorInstanceDto UpdateInputs(UpdateIndicatorInputsRequest request)
    {
        request.Validate();
        // Inputs are copied into a new dictionary, so the returned instance does not share the
        // request's dictionary.
        return new IndicatorInstanceDto
        {
            Id = request.Instance.Id,
            DefinitionId = request.Instance.DefinitionId,
            Inputs = new Dictionary<string, double>(request.Inputs),
            IsVisible = request.Instance.IsVisible,
            PlotColors = request.Instance.PlotColors,
        };
    }

    public IReadOnlyList<IndicatorResultDto> Compute(ComputeIndicatorsRequest request)
    {
        request.Validate();
        // Results line up with request.Indicators by index; each run keeps the index of the result
        // it belongs to.
        IndicatorResultDto[] results = new IndicatorResultDto[request.Indicators.Count];
        List<(int, IndicatorRunDto)> runs = [];
        for (int i = 0; i < request.Indicators.Count; i++)
        {
            IndicatorInstanceDto instance = request.Indicators[i];
            IndicatorDefinitionDto definition = GetDefinition(instance.DefinitionId);
            // With no definition, the instance's own inputs are used as they are and the result
            // carries a not-found error.
            Dictionary<string, double> inputs = definition is not null
                ? IndicatorHelpers.ResolveInputs(definition, instance) : instance.Inputs;
            results[i] = new IndicatorResultDto
            {
                InstanceId = instance.Id,
                DefinitionId = instance.DefinitionId,
                Label = definition is null ? IndicatorHelpers.GetMissingLabel(instance.DefinitionId)
                    : IndicatorHelpers.GetLabel(definition, inputs),
                Pane = definition?.Pane ?? IndicatorPane.Chart,
                IsVisible = instance.IsVisible,
                BarCount = request.Bars.Count,
                Error = definition is null
                    ? ValidationCodes.IndicatorValidationCodes.IndicatorNotFound
                        .GetValidationMessage(IndicatorHelpers.GetMissingLabel(instance.DefinitionId))
                    : definition.Error,
            };
            //Only visible indicators without errors, past their first compile, are run.
            if (definition is not null && definition.Error is null && instance.IsVisible
                && !IndicatorHelpers.IsFirstCompile(definition))
            {
                runs.Add((i, new IndicatorRunDto { DefinitionId = definition.Id, Inputs = inputs }));
            }
        }
        // The engine gets one batch in run order, and computed[i] is written back to
        // results[runs[i].Item1]. For example, with A hidden and B and C visible, runs holds (1,B)
        // and (2,C), so computed[0] fills results[1].
        IReadOnlyList<IndicatorResultDto> computed = _engine.Compute(request.Bars,
            request.IsIntraday, runs.Select(static x => x.Item2).ToList(),
            IndicatorConstants.ComputeBudget);
        for (int i = 0; i < runs.Count; i++)
        {
            // Indicators that were not run keep the placeholder built above, with the definition
            // error or the not-found message and no engine output.
            IndicatorResultDto target = results[runs[i].Item1];
            IndicatorResultDto source = computed[i];
            target.Pane = source.Pane;
            target.ScaleMin = source.ScaleMin;
            target.ScaleMax = source.ScaleMax;
            target.Decimals = source.Decimals;
            target.Plots = source.Plots;
            target.Error = source.Error;
            IndicatorChartHelpers.ApplyPlotColors(target.Plots,
                request.Indicators[runs[i].Item1].PlotColors);
        }
        return results;
    }

    //Raised by the script watcher; the reload is not awaited.
    private void OnFilesChanged(IReadOnlyCollection<string> fileNames)
    {
        _ = ReloadAsync(fileNames, CancellationToken.None);
    }

    private async Task ReloadAsync(IReadOnlyCollection<string> fileNames, CancellationToken token)
    {
        List<string> ids = fileNames.Select(IndicatorHelpers.GetScriptId).ToList();
        using (_lock.EnterScope())
        {
            foreach (string id in ids)
            {
                // GetCompiling is given the current entry, or null for a new script, so each
                // script shows a compiling state before the slow work starts.
                _scripts[id] = IndicatorHelpers.GetCompiling(_scripts.GetValueOrDefault(id), id);
            }
        }
        // Raised outside the lock and before waiting on _compile, so listeners see the compiling
        // state even while another pass is still running.
        DefinitionsChanged?.Invoke(ids);
        // A cancellation while waiting throws before the try block, so Release is only reached
        // after the semaphore was acquired.
        await _compile.WaitAsync(token);
        try
        {
            foreach (string fileName in fileNames)
            {
                token.ThrowIfCancellationRequested();
                // Files are compiled one after another on the thread pool, keeping the compile off
                // the caller's thread.
                await Task.Run(() => Reload(fileName, token), token);
            }
        }
        finally
        {
            _compile.Release();
        }
    }

    private void Reload(string fileName, CancellationToken token)
    {
        string id = IndicatorHelpers.GetScriptId(fileName);
        IndicatorScriptEntity entity = _repository.Get(fileName);
        // A file the repository no longer returns is dropped from the engine and from _scripts,
        // and listeners are told about that id.
        if (entity is null)
        {
            _engine.RemoveScript(id);
            using (_lock.EnterScope())
            {
                _scripts.Remove(id);
            }
            DefinitionsChanged?.Invoke([id]);
            return;
        }
        IndicatorDefinitionDto definition;
        try
        {
            // Any failure other than cancellation becomes a definition named after the file that
            // carries the message as its Error; a cancellation propagates to ReloadAsync.
            definition = _engine.CompileScript(id, fileName, entity.FilePath, entity.Source, token);
        }
        catch (Exception e) when(e is not OperationCanceledException)
        {
            LogHelpers.LogCaught(_logger, e, LogLevel.Warning, nameof(Reload));
            definition = new IndicatorDefinitionDto
            {
                Id = id,
                Name = Path.GetFileNameWithoutExtension(fileName),
                ShortName = Path.GetFileNameWithoutExtension(fileName),
                Source = IndicatorSource.Script,
                FilePath = entity.FilePath,
                Error = e.Message,
            };
        }
        string previousError;
        using (_lock.EnterScope())
        {
            _scripts.TryGetValue(id, out IndicatorDefinitionDto previous);
            // The revision counts up from the entry being replaced, which can be the compiling
            // placeholder; for example, a stored revision of 3 becomes 4.
            definition.Revision = (previous?.Revision ?? 0) + 1;
            _scripts[id] = definition;
            previousError = previous?.Error;
        }
        // An error is only logged when it differs from the replaced entry's error, so recompiling
        // a script that fails the same way adds no new message.
        if (definition.Error is not null && definition.Error != previousError)
        {
            _messageLogManager.Add(MessageSeverity.Warning, "Indicators",
                $"{fileName}: {definition.Error}", null);
        }
        DefinitionsChanged?.Invoke([id]);
    }
}
