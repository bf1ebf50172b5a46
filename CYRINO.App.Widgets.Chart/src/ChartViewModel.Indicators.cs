using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using DrabeTia.Exceptions;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Indicators;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// The indicator engine: the chart's indicator instances and recomputing them off the UI thread as bars arrive.
/// The instance list rides with the chart's template settings; everything else is derived.
/// </summary>
public partial class ChartViewModel
{
	#region Fields


	#endregion

	#region Observable Properties

	/// <summary>
	/// The added indicators in instance order. Rebuilt from the instance list, so edits update it.
	/// </summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(HasChartIndicators))]
	public partial IReadOnlyList<ChartIndicatorItem> ChartIndicators { get; set; } = [];

	#endregion

	#region Properties

	/// <summary>
	/// Whether any indicator is added.
	/// </summary>
	public bool HasChartIndicators => ChartIndicators.Count > 0;

	/// <summary>
	/// Whether another indicator may be added under the cap.
	/// </summary>
	public bool CanAddIndicator => _indicators.Count < 16;

	/// <summary>
	/// The message shown when the indicator cap is reached.
	/// </summary>
	public string IndicatorLimitMessage => "A chart holds up to 16 indicators. Remove one to add another.";

	/// <summary>
	/// The directory custom indicator scripts live in.
	/// </summary>
	public string IndicatorScriptsDirectory => _indicatorManager.GetScriptsDirectory();
	#endregion

	#region Methods

	/// <summary>
	/// Rebuilds the picker from the manager's definitions matching the search, keeping the order they arrive in.
	/// </summary>
	public void RefreshIndicatorChoices()
	{
		List<IndicatorChoiceItem> items = [];

		items.AddRange(_indicatorManager.GetDefinitions()
			.Where(x => SettingsSearchHelpers.Matches(IndicatorSearch, x.Name, x.ShortName, x.FilePath is null ? null : Path.GetFileName(x.FilePath)))
			.Select(x => new IndicatorChoiceItem(x)));

		IndicatorChoices = [.. items];
	}

	/// <summary>
	/// Rebuilds the added list from the instance list, keeping instance order.
	/// </summary>
	public void RefreshChartIndicators()
	{
		List<ChartIndicatorItem> items = [];

		items.AddRange(_indicators.Select(x =>
		{
			IndicatorDefinitionDto definition = _indicatorManager.GetDefinition(x.DefinitionId);

			return new ChartIndicatorItem(
				x.Id,
				definition is not null ? IndicatorHelpers.GetLabel(definition, x.Inputs) : IndicatorHelpers.GetMissingLabel(x.DefinitionId),
				x.IsVisible);
		}));

		ChartIndicators = [.. items];
		// CanAddIndicator is computed from _indicators and has no change notification of its own,
		// so it is raised here after every rebuild.
		OnPropertyChanged(nameof(CanAddIndicator));
	}

	/// <summary>
	/// Adds a new instance of a definition to a fresh instance list.
	/// </summary>
	/// <param name="definitionId">Which definition to instantiate.</param>
	public void AddIndicator(string definitionId)
	{
		if (!CanAddIndicator)
		{
			return;
		}

		try
		{
			// The cap is checked above, so at most 16 instances; a rejected definition leaves the
			// list untouched.
			_indicators = [.. _indicators, _indicatorManager.CreateInstance(definitionId)];
		}
		catch (DrabeTiaBadRequestException ex)
		{
			LogHelpers.LogCaught(Logger, ex, LogLevel.Information, nameof(AddIndicator));

			// Show why nothing was added.
			ErrorMessage = ex.Message;

			return;
		}

		OnIndicatorsEdited();
	}

	/// <summary>
	/// Toggles an instance's visibility.
	/// </summary>
	/// <param name="instanceId">The instance.</param>
	public void ToggleIndicator(string instanceId)
	{
		IndicatorInstanceDto instance = _indicators.FirstOrDefault(x => x.Id == instanceId);

		if (instance is null)
		{
			return;
		}

		IndicatorInstanceDto toggled = new()
		{
			Id = instance.Id,
			DefinitionId = instance.DefinitionId,
			Inputs = instance.Inputs,
			IsVisible = !instance.IsVisible,
			PlotColors = instance.PlotColors
		};

		// Builds a new list rather than editing in place, so the reference check in
		// OnIndicatorsComputed discards a compute that started before this toggle.
		_indicators = _indicators.Select(x => x.Id == instanceId ? toggled : x).ToList();

		// Hide the lines now instead of waiting on the next compute for the chart to follow the setting.
		foreach (IndicatorResultDto result in IndicatorResults.Where(x => x.InstanceId == instanceId))
		{
			result.IsVisible = toggled.IsVisible;
		}

		// Re-assigned as a new array, because the results were mutated in place and the same
		// reference would raise no change.
		IndicatorResults = [.. IndicatorResults];
		OnIndicatorsEdited();
	}

	/// <summary>
	/// Removes an instance.
	/// </summary>
	/// <param name="instanceId">The instance.</param>
	public void RemoveIndicator(string instanceId)
	{
		// An unknown id leaves the list contents unchanged but still builds a new list, which
		// invalidates any compute in flight.
		_indicators = _indicators.Where(x => x.Id != instanceId).ToList();
		List<IndicatorResultDto> results = [];
		results.AddRange(IndicatorResults.Where(x => x.InstanceId != instanceId));
		IndicatorResults = [.. results];
		OnIndicatorsEdited();
	}

	/// <summary>
	/// Looks up an instance and its definition, for the settings dialog.
	/// </summary>
	/// <param name="instanceId">The instance.</param>
	public (IndicatorDefinitionDto Definition, IndicatorInstanceDto Instance) GetIndicator(string instanceId)
	{
		IndicatorInstanceDto instance = _indicators.FirstOrDefault(x => x.Id == instanceId);

		// Definition is null when the instance is missing; UpdateIndicatorInputs treats either
		// null as nothing to do.
		return (instance is null ? null : _indicatorManager.GetDefinition(instance.DefinitionId), instance);
	}

	/// <summary>
	/// Writes new inputs back over an instance, from the settings dialog.
	/// </summary>
	/// <param name="instanceId">The instance.</param>
	/// <param name="inputs">The new inputs.</param>
	public void UpdateIndicatorInputs(string instanceId, Dictionary<string, double> inputs)
	{
		(IndicatorDefinitionDto definition, IndicatorInstanceDto instance) = GetIndicator(instanceId);

		if (definition is null || instance is null)
		{
			return;
		}

		IndicatorInstanceDto updated = _indicatorManager.UpdateInputs(new UpdateIndicatorInputsRequest
		{
			Definition = definition,
			Instance = instance,
			Inputs = inputs
		});

		_indicators = _indicators.Select(x => x.Id == instanceId ? updated : x).ToList();
		OnIndicatorsEdited();
	}

	/// <summary>
	/// After any edit to the instance list: refresh the display and recompute.
	/// </summary>
	private void OnIndicatorsEdited()
	{
		RefreshChartIndicators();
		ScheduleIndicators();
		OnTemplateSettingsEdited();
	}

	/// <summary>
	/// A script picked up a new or changed indicator: refresh the picker, and recompute if one of our instances runs it.
	/// </summary>
	/// <param name="definitionIds">The changed definitions.</param>
	private void OnIndicatorDefinitionsChanged(IReadOnlyCollection<string> definitionIds)
	{
		// Definition changes can arrive off the UI thread, so the work is posted there and skipped
		// if the chart was disposed meanwhile.
		Dispatcher.UIThread.Post(() =>
		{
			if (_disposed)
			{
				return;
			}

			RefreshIndicatorChoices();

			if (_indicators.Any(x => definitionIds.Contains(x.DefinitionId)))
			{
				RefreshChartIndicators();
				ScheduleIndicators();
			}
		});
	}

	/// <summary>
	/// Starts the compute timer unless it's already running; with no indicators, stops it and clears the results.
	/// </summary>
	private void ScheduleIndicators()
	{
		if (_disposed)
		{
			return;
		}

		// With no instances the timer stops and the results clear at once, since a compute over an
		// empty list would not run.
		if (_indicators.Count == 0)
		{
			_computeTimer.Stop();
			IndicatorResults = [];
			return;
		}

		if (!_computeTimer.IsEnabled)
		{
			// Anchored at the first signal rather than restarted by each one: the ticks the chart injects between bar boundaries must not hold the compute off while they're flowing.
			_computeTimer.Start();
		}
	}

	/// <summary>
	/// Computes every instance off the UI thread against the bars the chart is showing; while a compute is in flight, marks another as pending instead.
	/// </summary>
	private void ComputeIndicators()
	{
		// Stopped first, so a timer that fires once per schedule runs only one compute;
		// ScheduleIndicators starts it again.
		_computeTimer.Stop();

		if (_disposed)
		{
			return;
		}

		// The second compute is not queued here; OnIndicatorsComputed sees the flag and
		// reschedules.
		if (_computing)
		{
			// Bars arrived while the engine was busy; recompute the moment it's done so the overlay can't lag a burst of bars by the rest of the pause.
			_computePending = true;
			return;
		}

		ComputeIndicatorsRequest request = new()
		{
			Bars = ShownBars,
			Indicators = _indicators,
			IsIntraday = IsIntraday
		};

		_computing = true;

		// The continuation runs on the thread pool, and UiTelemetry.Post hands the result back to
		// be applied. Faults arrive as a faulted task rather than an exception here.
		Task.Run(() => _indicatorManager.Compute(request))
			.ContinueWith(task => UiTelemetry.Post("ui.chart.indicators", () => OnIndicatorsComputed(request, task)), TaskScheduler.Default);
	}

	/// <summary>
	/// Applies a finished computation if it still fits, and re-schedules when something pending or newer would supersede it.
	/// </summary>
	/// <param name="request">What the computation was run with.</param>
	/// <param name="task">The result.</param>
	private void OnIndicatorsComputed(ComputeIndicatorsRequest request, Task<IReadOnlyList<IndicatorResultDto>> task)
	{
		// Cleared before the disposed check so the flag never stays set; a set flag would turn
		// every later compute into a pending mark that never runs.
		_computing = false;

		if (_disposed)
		{
			return;
		}

		// Reference equality on purpose: add, toggle, remove and input updates all replace
		// _indicators with a new list, so identity tells whether an edit landed while computing.
		bool instancesMatch = request.Indicators == _indicators;

		if (task.IsCompletedSuccessfully)
		{
			// Applies only if the instance list is the very same list object and the shown bars
			// still start at the same first bar and are at least as many. Every edit assigns a new
			// list, so any edit since the request makes this false.
			if (instancesMatch && IsContinuation(request.Bars, ShownBars))
			{
				IndicatorResults = task.Result;
			}
		}
		else
		{
			// A cancelled task has no exception, so it is dropped without a message.
			Exception ex = task.Exception?.GetBaseException();

			if (ex is not null)
			{
				_messageLogManager.Add(MessageSeverity.Error, "Indicators", $"{Title}: indicators failed ({ErrorMessageHelpers.ToUserMessage(ex)})");
			}
		}

		// Reschedules when a compute was requested mid-flight, when the instance list was swapped,
		// or when the chart now shows a different bar list object. A reference check rather than
		// IsContinuation, so even a continuation that was applied gets recomputed over the newer
		// bars.
		if (_computePending || !instancesMatch || !ReferenceEquals(request.Bars, ShownBars))
		{
			_computePending = false;
			ScheduleIndicators();
		}
	}

	/// <summary>
	/// Whether <paramref name="next"/> holds everything <paramref name="previous"/> was computed over: the same first bar, so there's no gap in between.
	/// </summary>
	/// <param name="previous">What the result just computed.</param>
	/// <param name="next">What the chart is showing now.</param>
	/// <returns>True when the snapshot stayed continuous with the shown series.</returns>
	private static bool IsContinuation(IReadOnlyList<Contracts.Dtos.Charts.BarDto> previous, IReadOnlyList<Contracts.Dtos.Charts.BarDto> next)
	{
		// An empty snapshot only continues an empty series. Otherwise the shown series must be at
		// least as long and start at the same bar time; for example 500 bars from time T against
		// 520 from T passes, and 520 from a later start fails.
		return previous.Count == 0 ? next.Count == 0 : next.Count >= previous.Count && previous[0].Time == next[0].Time;
	}

	#endregion
}
