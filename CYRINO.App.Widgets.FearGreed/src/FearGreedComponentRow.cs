/*
 * Bindable row for one fear/greed component. The constructor fixes the title and description for
 * the component and source, and starts the display at dashes with the grey brush. Show overwrites
 * the five observable properties from a DTO and may be called repeatedly.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.FearGreed;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using Avalonia.Media;

namespace CYRINO.App.Widgets.FearGreed
{
	public partial class FearGreedComponentRow : ObservableObject
	{
		/// <summary>
		/// Source defaults to Broker and changes both the description and the empty-score wording.
		/// </summary>
		public FearGreedComponentRow(FearGreedComponent component, FearGreedSource source = FearGreedSource.Broker)
		{
			Component = component;
			Source = source;
			Title = FearGreedHelpers.GetTitle(component);
			Description = FearGreedHelpers.GetDescription(component, source);
			ValueText = "—";
			ScoreText = "—";
			ScoreBrush = FearGreedBrushes.None;
		}

		public FearGreedComponent Component { get; }
		public FearGreedSource Source { get; }
		public string Title { get; }
		public string Description { get; }

		[ObservableProperty]
		public partial string ValueText { get; private set; }

		[ObservableProperty]
		public partial string ScoreText { get; private set; }

		[ObservableProperty]
		public partial double Score { get; private set; }

		[ObservableProperty]
		public partial IBrush ScoreBrush { get; private set; }

		[ObservableProperty]
		public partial bool HasScore { get; private set; }

		public void Show(FearGreedComponentDto component)
		{
			// Lets the view tell a real score of 0 from the 0 set below when the score is missing.
			HasScore = component.Score.HasValue;
			Score = component.Score ?? 0;
			ScoreText = component.Score.HasValue ? FearGreedHelpers.Round(component.Score.Value).ToString() : "—";
			ScoreBrush = FearGreedBrushes.Get(component.Score.HasValue ? FearGreedHelpers.GetBand(component.Score.Value) : null);
			// Missing symbols win even when a score exists, so ["X","Y"] gives "No data for X, Y".
			// Otherwise a null score reads by source: CNN rows say it was absent from the answer,
			// and other sources say there is too little history.
			ValueText = component.MissingSymbols.Count > 0 ? "No data for " + string.Join(", ", component.MissingSymbols)
					: component.Score is null ? Source == FearGreedSource.Cnn ? "Not in CNN's answer" : "Not enough history"
					: FearGreedHelpers.FormatValue(component, Source);
		}
	}
}
