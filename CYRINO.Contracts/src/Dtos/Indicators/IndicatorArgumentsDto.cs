using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Indicators;

/// <summary>One input an indicator offers to be set, as the definition of it declares it.</summary>
public class IndicatorInputDto
{
	/// <summary>The name of the input.</summary>
	/// <remarks>The key the value is handed over under.</remarks>
	/// <example>"fastPeriod" or "source".</example>
	public string Name { get; set; } = string.Empty;

	/// <summary>The type of the input.</summary>
	public IndicatorInputType Type { get; set; }

	/// <summary>The value a new instance of the indicator starts off with.</summary>
	public double DefaultValue { get; set; }

	/// <summary>The lowest value allowed.</summary>
	public double? Min { get; set; }

	/// <summary>The highest value allowed.</summary>
	public double? Max { get; set; }

	/// <summary>How much one change moves the value by.</summary>
	public double? Step { get; set; }
}

/// <summary>One indicator, as the engine describes it.</summary>
public class IndicatorDefinitionDto
{
	/// <summary>The id of the indicator.</summary>
	public string Id { get; set; } = string.Empty;

	/// <summary>Where the indicator comes from.</summary>
	public IndicatorSource Source { get; set; }

	/// <summary>The name The Chart's own UI shows.</summary>
	public string Name { get; set; } = string.Empty;

	/// <summary>The name a place with little room calls it by.</summary>
	public string ShortName { get; set; } = string.Empty;

	/// <summary>The inputs it offers.</summary>
	public List<IndicatorInputDto> Inputs { get; set; } = new List<IndicatorInputDto>();

	/// <summary>Where it is drawn.</summary>
	public IndicatorPane Pane { get; set; }

	/// <summary>The file it is loaded from, where there is one.</summary>
	public string? FilePath { get; set; }

	/// <summary>Whether it is being compiled.</summary>
	public bool IsCompiling { get; set; }

	/// <summary>Why this version will not run, empty when it compiled.</summary>
	public string? Error { get; set; }

	/// <summary>What the compiler reported.</summary>
	public List<IndicatorDiagnosticDto> Diagnostics { get; set; } = new List<IndicatorDiagnosticDto>();

	/// <summary>The revision the engine built.</summary>
	public int Revision { get; set; }
}

/// <summary>One message the compiler had to say about a file, on the line it was found on.</summary>
public class IndicatorDiagnosticDto
{
	/// <summary>What the compiler said.</summary>
	public string Message { get; set; } = string.Empty;

	/// <summary>The row the diagnostic was reported at, 1 based, 0 when it is of the file altogether.</summary>
	public int Line { get; set; }

	/// <summary>The column the diagnostic was reported at, 1 based.</summary>
	public int Column { get; set; }

	/// <summary>Whether the diagnostic is an error.</summary>
	public bool IsError { get; set; } = true;

	/// <summary>"line 3: the message", or only the message when it has no line.</summary>
	public override string ToString()
	{
		// Line is 1 based, so 0 (a diagnostic of the whole file) or any value below it gets no
		// prefix. A diagnostic with Line 3 and Message "missing ;" reads "line 3: missing ;",
		// while one with Line 0 reads "missing ;" alone. Column is never shown here, even when it
		// is set.
		return Line > 0 ? $"line {Line}: {Message}" : Message;
	}
}
