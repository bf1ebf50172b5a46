using System.Globalization;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Identity and input handling for chart indicators. The ids are human readable,
/// e.g. <c>builtin:volume</c> or <c>script:ema-cross.cs</c>.
/// </summary>
public static class IndicatorHelpers
{
   /// <summary>The id <see cref="IndicatorDefinitionDto.Id"/> gets for a built-in by its key.</summary>
   public static string GetBuiltInId(string key) => "builtin:" + key;

   /// <summary>The id <see cref="IndicatorDefinitionDto.Id"/> gets for an indicator compiled from the script on disk.</summary>
   public static string GetScriptId(string fileName) => "script:" + fileName;

   /// <summary>
   /// Ordinal, so the prefix match never depends on the current culture.
   /// </summary>
   public static bool IsScriptId(string definitionId) => definitionId.StartsWith("script:", StringComparison.Ordinal);

   /// <summary>The file name a <c>script:</c> id points at, else <c>null</c>.</summary>
   public static string? GetScriptFileName(string definitionId)
      => IsScriptId(definitionId) ? definitionId["script:".Length..] : null;

   /// <summary>What a chart holds when it has never been given indicators: the volume bars.</summary>
   public static List<IndicatorInstanceDto> GetNewChartIndicators()
   {
      var volume = new IndicatorInstanceDto {DefinitionId = "builtin:volume"};
      return new List<IndicatorInstanceDto> {volume};
   }

   /// <summary>
   /// The indicators with the volume bars put first, unless they are there already.
   /// Does nothing when the list already holds as many indicators as a chart may have.
   /// </summary>
   public static List<IndicatorInstanceDto> AddVolume(this IEnumerable<IndicatorInstanceDto> indicators)
   {
      var result = indicators.ToList();
      // 16 is the cap a chart may hold; at the cap volume is not added, so the list never grows
      // past it.
      if (result.Count >= 16 || result.Any(x => x.DefinitionId == "builtin:volume"))
         return result;

      // Volume goes in front of what the chart already had.
      return [.. GetNewChartIndicators(), .. result];
   }

   /// <summary>A number an input will accept (0 or 1 for on / off, else within the input's range and whole for a whole-number input).</summary>
   public static bool IsValidInputValue(IndicatorInputDto input, double value)
      => double.IsFinite(value) && (input.Type == IndicatorInputType.Bool
         ? value == 0.0 || value == 1.0
         : input.Type == IndicatorInputType.Int
            ? value == Math.Round(value) && IsInRange(input, value)
            : IsInRange(input, value));

   /// <summary>
   /// A NaN value fails a set Min because the test is written as not at least min; with neither
   /// bound any value passes.
   /// </summary>
   public static bool IsInRange(IndicatorInputDto input, double value)
      => input.Min is { } min && !(value >= min)
         ? false
         : input.Max is not { } max || value <= max;

   /// <summary>Every input of a definition at its declared default, keyed by name.</summary>
   public static Dictionary<string, double> GetDefaultInputs(IndicatorDefinitionDto definition)
      => definition.Inputs.ToDictionary(x => x.Name, x => x.DefaultValue);

   /// <summary>Every input of a definition, keyed by name, with the values the instance has (a default where the instance has not, or has an invalid one).</summary>
   public static Dictionary<string, double> ResolveInputs(IndicatorDefinitionDto definition, IndicatorInstanceDto instance)
      => definition.Inputs.ToDictionary(x => x.Name, x => instance.Inputs.TryGetValue(x.Name, out var v) && IsValidInputValue(x, v) ? v : x.DefaultValue);

   /// <summary>The indicator's name plus its value inputs, as the host draws it on a chart and in lists.</summary>
   public static string GetLabel(IndicatorDefinitionDto definition, IReadOnlyDictionary<string, double> inputs)
   {
      // On / off inputs stay out of the label; numbers print invariant with up to four decimals,
      // so 14 gives "RSI 14" and 2.5 gives "2.5".
      var values = definition.Inputs.Where(x => x.Type != IndicatorInputType.Bool)
         .Select(x => (inputs.TryGetValue(x.Name, out var v) ? v : x.DefaultValue).ToString("0.####", CultureInfo.InvariantCulture))
         .ToList();
      var name = string.IsNullOrWhiteSpace(definition.ShortName) ? definition.Name : definition.ShortName;
      return values.Count > 0 ? $"{name} {string.Join(' ', values)}" : name;
   }

   /// <summary>A chart's label for an id that matches nothing: a script's name without the extension, else the id itself.</summary>
   public static string GetMissingLabel(string definitionId)
   {
      var script = GetScriptFileName(definitionId);
      // For script:ema-cross.cs this gives ema-cross.
      return script is null ? definitionId : Path.GetFileNameWithoutExtension(script);
   }

   /// <summary>The first error from a compile, for logging.</summary>
   public static string DescribeErrors(IReadOnlyList<IndicatorDiagnosticDto> diagnostics)
   {
      // An empty list or one with only warnings still reports a failed compile.
      var errors = diagnostics.Where(x => x.IsError).ToList();
      if (errors.Count == 0)
         return "Compile failed.";

      var first = errors[0].ToString();
      // Three errors give the first followed by "(+2 more)".
      return errors.Count == 1 ? first : $"{first} (+{errors.Count - 1} more)";
   }

   /// <summary>A definition that stands for an indicator whose script has not finished compiling yet.</summary>
   public static IndicatorDefinitionDto GetCompiling(IndicatorDefinitionDto? current, string definitionId)
   {
      var label = GetMissingLabel(definitionId);
      // With no definition yet, Revision 0 is what IsFirstCompile keys on; otherwise the last
      // known inputs, error and revision are kept while it recompiles.
      return current is null
         ? new() {Id = definitionId, Name = label, ShortName = label, Source = IndicatorSource.Script, IsCompiling = true, Revision = 0}
         : new()
         {
            Id = current.Id,
            Name = current.Name,
            ShortName = current.ShortName,
            Source = current.Source,
            Pane = current.Pane,
            Inputs = current.Inputs,
            FilePath = current.FilePath,
            IsCompiling = true,
            Error = current.Error,
            Diagnostics = current.Diagnostics,
            Revision = current.Revision
         };
   }

   /// <summary>Whether a definition is a script still being compiled for the first time.</summary>
   public static bool IsFirstCompile(IndicatorDefinitionDto? definition)
      => definition is {IsCompiling: true, Revision: 0, Source: IndicatorSource.Script};
}
