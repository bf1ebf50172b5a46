/*
 * Turns a series of time bars into point-and-figure columns. Each close is mapped to a whole box
 * level; the first column opens once a close moves at least one box from the first bar's level,
 * and later closes either extend the current column or, after moving `reversal` boxes against it,
 * start a new column in the other direction. Volume builds up per bar and is added to whichever
 * column is current when that bar is processed. Each column is a BarDto whose Open and Close
 * encode its direction, and the list passes through ChartBarStyleHelpers.KeepLatest before it is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

public static class PointAndFigureHelpers
{
	public static IReadOnlyList<BarDto> Build(IReadOnlyList<BarDto> bars, double box, int reversal)
	{
		var result = new List<BarDto>();
		
		// Writing `!(box > 0.0)` rejects zero, negative and NaN boxes alike, so bad input yields
		// an empty list.
		if (bars.Count == 0 || !(box > 0.0) || !double.IsFinite(box))
			return result;
		
		reversal = Math.Max(1, reversal);
		
		// The epsilon lifts quotients that float error leaves just below a whole number: 0.3 / 0.1
		// gives 2.9999999999999996, which floors to 2 without it and to 3 with it.
		const double epsilon = 1e-9;
		var startLevel = (long)Math.Floor(bars[0].Close / box + epsilon);
		var isUp = false;
		long columnBottom = 0, columnTop = 0;
		DateTimeOffset? stamp = null;
		var columnVolume = 0m;
		
		foreach (var bar in bars)
		{
			// Volume is added before any branch, so bars skipped before the first column carry
			// their volume into that column.
			columnVolume += bar.Volume;
			
			var level = (long)Math.Floor(bar.Close / box + epsilon);
			bool stampTime;
			
			if (result.Count == 0)
			{
				// The first up column starts one box above the start level. With box 1, a first
				// close of 10.4 gives start 10, and a later close of 12.2 gives level 12, so the
				// column spans 11..12 (low 11, high 13).
				if (level >= startLevel + 1)
				{
					columnBottom = startLevel + 1;
					columnTop = level;
					isUp = true;
				}
				else
				{
					// Only a close at the start level itself is skipped here; its volume stays
					// pending.
					if (level > startLevel - 1)
						continue;
					
					columnBottom = level;
					columnTop = startLevel - 1;
					isUp = false;
				}
				
				stampTime = true;
			}
			else if (isUp && level > columnTop)
			{
				columnTop = level;
				stampTime = false;
			}
			else if (!isUp && level < columnBottom)
			{
				columnBottom = level;
				stampTime = false;
			}
			else if (isUp && level <= columnTop - reversal)
			{
				// On a reversal down, the new column runs from the new level to one box below the
				// old top. With top 12 and reversal 3, level 9 satisfies 9 <= 9, giving column
				// 9..11.
				columnBottom = level;
				columnTop -= 1;
				isUp = false;
				stampTime = true;
			}
			else if (!isUp && level >= columnBottom + reversal)
			{
				columnBottom += 1;
				columnTop = level;
				isUp = true;
				stampTime = true;
			}
			else
			{
				// This branch is reached only once a column exists, so result[^1] is always
				// present.
				result[^1].Volume += columnVolume;
				columnVolume = 0m;
				
				continue;
			}
			
			if (stampTime)
				result.Add(new () { Time = ChartBarStyleHelpers.NextTime(bar.Time, ref stamp) });
			
			var target = result[^1];
			target.Volume += columnVolume;
			columnVolume = 0m;
			
			// Level n covers n*box up to (n+1)*box, so the top box adds one to the high. Up
			// columns open at the low and close at the high; down columns do the reverse.
			var high = (columnTop + 1) * box;
			var low = columnBottom * box;
			target.Open = isUp ? low : high;
			target.Close = isUp ? high : low;
			target.High = high;
			target.Low = low;
		}
		
		return ChartBarStyleHelpers.KeepLatest(result);
	}
	
	public static bool IsUp(BarDto column)
	{
		// Relies on the Open/Close direction encoding written by Build.
		return column.Close > column.Open;
	}
	
	public static int GetBoxCount(BarDto column, double box)
	{
		// Derives the box count from the column span, never less than 1. For example, high 13, low
		// 11 and box 1 give 2. A non-positive or NaN box returns 1.
		return !(box > 0.0) ? 1 : Math.Max(1, (int)Math.Round((column.High - column.Low) / box));
	}
}
