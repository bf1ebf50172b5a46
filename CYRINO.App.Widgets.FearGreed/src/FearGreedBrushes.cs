/*
 * Maps fear/greed bands to shared immutable colour brushes, with a grey fallback for no band. Get
 * returns None for a null band and otherwise indexes the dictionary, so a band without an entry
 * would throw KeyNotFoundException.
 */
using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.FearGreed
{
	public static class FearGreedBrushes
	{
		/// <summary>
		/// Built once at type initialisation and shared by every caller.
		/// </summary>
		private static readonly IReadOnlyDictionary<FearGreedBand, IImmutableSolidColorBrush> Brushes
			= new Dictionary<FearGreedBand, IImmutableSolidColorBrush>
			{
				[FearGreedBand.ExtremeFear] = new ImmutableSolidColorBrush(Color.Parse("#E5484D")),
				[FearGreedBand.Fear]        = new ImmutableSolidColorBrush(Color.Parse("#F08C3A")),
				[FearGreedBand.Neutral]     = new ImmutableSolidColorBrush(Color.Parse("#A3A8B3")),
				[FearGreedBand.Greed]       = new ImmutableSolidColorBrush(Color.Parse("#8BC34A")),
				[FearGreedBand.ExtremeGreed]= new ImmutableSolidColorBrush(Color.Parse("#2EB872")),
			};

		/// <summary>
		/// Used for rows that have no score yet.
		/// </summary>
		public static IImmutableSolidColorBrush None { get; } = new ImmutableSolidColorBrush(Color.Parse("#5A606B"));

		public static IImmutableSolidColorBrush Get(FearGreedBand? band)
			=> band is { } b ? Brushes[b] : None;
	}
}
