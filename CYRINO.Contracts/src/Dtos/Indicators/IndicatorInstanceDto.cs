namespace CYRINO.Contracts.Dtos.Indicators;

/// <summary>
/// One indicator placed on a chart.
/// </summary>
public class IndicatorInstanceDto
{
	/// <summary>Unique id of the instance.</summary>
	public string Id { get; set; } = Guid.NewGuid().ToString("N");

	///<summary>The id of the indicator's definition.</summary>
	public string DefinitionId { get; set; } = string.Empty;

	/// <summary>The value chosen for each input, by <see cref="IndicatorInputDto.Name"/>.</summary>
	public Dictionary<string, double> Inputs { get; set; } = new Dictionary<string, double>();

	/// <summary>Whether it is drawn at all.</summary>
	public bool IsVisible { get; set; } = true;

	/// <summary>
	/// The color of each plotted line, as ARGB.
	/// </summary>
	public Dictionary<string,uint> PlotColors {get;set;}
}
