/*
 * Describes the files the host puts into the indicator workspace folder. These are a copy of the
 * SDK assembly and the XML file beside it, an editor project, a readme and an example script.
 * GetFiles builds the list of entries, and each entry either names a file to copy from or carries
 * the text to write, plus a flag where one applies. GetProject produces the project text from the
 * runtime's major version and IndicatorConstants.ScriptUsings. The folder name ".sdk/" appears in
 * GetFiles, in GetProject's HintPath and Compile Remove, and in the readme, so all of them must
 * change together.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Constants;

namespace CYRINO.Contracts.Helpers;

public static class IndicatorWorkspaceHelpers
{
   /// <summary>A script someone can open, read and change: an EMA cross, with inputs and two kinds of marker drawn.</summary>
   public const string ExampleScript = """
      // EMA cross: a fast and a slow EMA, and a marker where the fast one crosses the slow one.
      // Limitless Workstation compiles this file again whenever you save it and redraws the charts
      // that show it; compile errors show in the chart legend. See README.md for what you can use.

      Name = "EMA cross";
      ShortName = "EMA cross";

      var fastLength = Input("Fast", 9, 1, 500);
      var slowLength = Input("Slow", 21, 1, 500);

      var fast = Ta.Ema(Close, fastLength);
      var slow = Ta.Ema(Close, slowLength);

      Plot("Fast", fast, Colors.Teal);
      Plot("Slow", slow, Colors.Orange);
      Markers("Up", Ta.CrossOver(fast, slow), MarkerShape.TriangleUp, Colors.Green, MarkerPosition.BelowBar);
      Markers("Down", Ta.CrossUnder(fast, slow), MarkerShape.TriangleDown, Colors.Red, MarkerPosition.AboveBar);

      """;

   /// <summary>
   /// Written as README.md by GetFiles. Its paths and its statement that the SDK copy is refreshed
   /// describe the entries GetFiles returns.
   /// </summary>
   public const string Readme = """
      # Limitless Workstation indicators

      Every `*.cs` file in this folder is one chart indicator. Edit them in any editor;
      Limitless Workstation compiles a file again as soon as it is saved and redraws every chart that
      shows it. Add one to a chart from its right-click menu: Manage indicators….

      Open this folder in Rider, Visual Studio or VS Code (C# Dev Kit) for IntelliSense:
      `indicators.csproj` references a copy of the SDK in `.sdk/` (refreshed on every start).

      ## A script

      Top-level statements, run once over all bars (series-based, not once per bar):

      ```csharp
      Pane = PaneKind.Separate;            // Overlay (default), Separate or Volume
      var length = Input("Length", 14, 1, 500);
      var rsi = Ta.Rsi(Close, length);
      Plot("RSI", rsi, Colors.Purple);
      Level("Overbought", 70);
      Level("Oversold", 30);
      ```

      A file that is a single expression, e.g. `Ta.Sma(Close, 50)`, is drawn as one line.
      A file may instead declare a class deriving from `Indicator` and override `Compute()`.

      - Bars: `Open`, `High`, `Low`, `Close`, `Volume`, `Hl2`, `Hlc3`, `Ohlc4` (series), `Time`,
        `BarCount`, `IsIntraday`, `NewSession` (1 on the first bar of each New York day).
      - `Series`: one value per bar, oldest first, NaN = no value. `+ - * /` and `> < >= <=`
        with series or numbers (conditions are 1 / 0), `& | !`, `Shift(n)` = n bars back,
        `s[i]`, `Last`, `Length`, `Select`, `Zip`.
      - `Ta`: `Sma Ema Rma Wma Stdev Sum Highest Lowest Change Roc CrossOver CrossUnder
        TrueRange Atr Rsi Vwap Macd BollingerBands Stoch Max Min Abs Nz Iff`.
      - Inputs: `Input(name, default[, min, max])` for whole numbers, decimals (add a step) and
        on / off; they show in the indicator's settings on the chart.
      - Drawing: `Plot`, `Histogram`, `ColoredHistogram` (a colour per bar), `Band`, `Markers`,
        `Level`; colours from `Colors` or `Color.FromHex("#RRGGBB")`.
      - Meta: `Name`, `ShortName`, `Pane`, `ScaleMin` / `ScaleMax`, `Decimals`.

      ## What a script can't do

      Scripts compile against the SDK and a minimal part of .NET. Files, network, processes,
      reflection, threads, environment, native code and `unsafe` are rejected when compiling,
      and a run is stopped after 2 seconds. That is a guard against mistakes, not a sandbox:
      scripts run inside Limitless Workstation with your rights, so running someone else's script
      is running their code. Read it first.

      """;

   /// <summary>
   /// Returns the entries in the order assembly, XML file, project, readme, example script.
   /// runtimeMajorVersion is passed on only to GetProject.
   /// </summary>
   public static IReadOnlyList<IndicatorWorkspaceFileEntity> GetFiles(string sdkAssemblyPath, int runtimeMajorVersion)
   {
      // The trailing slash lets file names be appended directly, giving
      // ".sdk/CYRINO.Indicators.Sdk.dll", the same path as the HintPath in GetProject.
      const string sdkDirectory = ".sdk/";
      // Only the two SDK files have CopyFrom. The project is marked KeepExisting, and the readme
      // and example are marked FirstRunOnly.
      var files = new List<IndicatorWorkspaceFileEntity>
      {
         new() {RelativePath = sdkDirectory + "CYRINO.Indicators.Sdk.dll", CopyFrom = sdkAssemblyPath},
         new() {RelativePath = "indicators.csproj", Content = GetProject(runtimeMajorVersion), KeepExisting = true},
         new() {RelativePath = "README.md", Content = Readme, FirstRunOnly = true},
         new() {RelativePath = "ema-cross.cs", Content = ExampleScript, FirstRunOnly = true}
      };

      // The XML file is taken to sit beside the assembly with the same base name, so
      // "lib/CYRINO.Indicators.Sdk.dll" gives "lib/CYRINO.Indicators.Sdk.xml". ChangeExtension
      // only edits the string and does not check that the file exists.
      var xml = Path.ChangeExtension(sdkAssemblyPath, ".xml");
      // Inserting at index 1 puts the XML entry right after the assembly, ahead of the project.
      files.Insert(1, new() {RelativePath = sdkDirectory + "CYRINO.Indicators.Sdk.xml", CopyFrom = xml});
      return files;
   }

   /// <summary>The csproj the host writes into the workspace: its usings and SDK reference match what it compiles scripts with.</summary>
   public static string GetProject(int runtimeMajorVersion)
   {
      // Each using becomes its own line indented by two tabs, for example "System" becomes `<Using
      // Include="System" />`. The lines are joined with "\n" so they fit the raw literal's layout.
      var usings = string.Join("\n", IndicatorConstants.ScriptUsings.Select(x => $"\t\t<Using Include=\"{x}\" />"));
      // In a $$ raw literal only {{...}} are holes, and the indentation up to the closing quotes
      // is removed. A runtimeMajorVersion of 8 gives net8.0. The static using brings the Script
      // type's static members into scope, and the Compile Remove entry keeps the SDK copy and
      // build output out of compilation.
      return $$"""
         <Project Sdk="Microsoft.NET.Sdk">
         	<!-- For your editor only (IntelliSense, go to definition). Limitless Workstation doesn't
         	     build this project: it compiles every .cs file in this folder on its own, as one
         	     indicator, whenever the file changes. With several scripts the editor reports
         	     CS8802 (top-level statements in more than one file): that is expected. -->
         	<PropertyGroup>
         		<TargetFramework>net{{runtimeMajorVersion}}.0</TargetFramework>
         		<OutputType>Exe</OutputType>
         		<ImplicitUsings>disable</ImplicitUsings>
         		<Nullable>disable</Nullable>
         	</PropertyGroup>

         	<ItemGroup>
         		<Reference Include="CYRINO.Indicators.Sdk">
         			<HintPath>.sdk/CYRINO.Indicators.Sdk.dll</HintPath>
         		</Reference>
         	</ItemGroup>

         	<!-- The same usings Limitless Workstation compiles scripts with -->
         	<ItemGroup>
         {{usings}}
         		<Using Include="CYRINO.Indicators.Sdk.Script" Static="true" />
         	</ItemGroup>

         	<ItemGroup>
         		<Compile Remove=".sdk/**;bin/**;obj/**" />
         	</ItemGroup>
         </Project>

         """;
   }
}
