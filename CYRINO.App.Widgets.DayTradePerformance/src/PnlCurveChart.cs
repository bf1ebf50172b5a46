/*
 * Draws a day's P&L samples as a line chart with a value grid on a right-hand axis, a time axis in
 * the chosen zone, a zero line, and the curve plus its area down to zero, each tinted by sign.
 * Property changes and pointer moves both invalidate the control, and each Render recomputes the
 * scale and the readout from scratch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.DayTradePerformance;

public class PnlCurveChart : Control
{
	public static readonly StyledProperty<IReadOnlyList<PnlSampleDto>?> SamplesProperty =
		AvaloniaProperty.Register<PnlCurveChart, IReadOnlyList<PnlSampleDto>?>(nameof(Samples));

	public static readonly StyledProperty<TimeZoneInfo?> TimeZoneProperty =
		AvaloniaProperty.Register<PnlCurveChart, TimeZoneInfo?>(nameof(TimeZone));

	public IReadOnlyList<PnlSampleDto>? Samples
	{
		get => GetValue(SamplesProperty);
		set => SetValue(SamplesProperty, value);
	}

	public TimeZoneInfo? TimeZone
	{
		get => GetValue(TimeZoneProperty);
		set => SetValue(TimeZoneProperty, value);
	}

	/// <summary>
	/// These are reserved strips: value labels on the right, time labels below, and the readout
	/// text on top.
	/// </summary>
	private const double ValueAxisWidth = 72;
	private const double TimeAxisHeight = 22;
	private const double TopPadding = 24;

	private static readonly ImmutableSolidColorBrush Background =
		new(Color.Parse("#15181D"));
	private static readonly ImmutableSolidColorBrush UpBrush =
		new(Color.Parse("#26A69A"));
	private static readonly ImmutableSolidColorBrush DownBrush =
		new(Color.Parse("#EF5350"));
	private static readonly ImmutableSolidColorBrush UpFill =
		new(Color.Parse("#3326A69A"));
	private static readonly ImmutableSolidColorBrush DownFill =
		new(Color.Parse("#33EF5350"));
	private static readonly ImmutableSolidColorBrush TextBrush =
		new(Color.Parse("#8A93A3"));
	private static readonly IPen GridPen = new ImmutablePen(
		new ImmutableSolidColorBrush(Color.Parse("#222731")));
	private static readonly IPen ZeroPen = new ImmutablePen(
		new ImmutableSolidColorBrush(Color.Parse("#6B7385")));
	private static readonly IPen CrosshairPen = new ImmutablePen(
		new ImmutableSolidColorBrush(Color.Parse("#6B7385")),
		dashStyle: new ImmutableDashStyle([3, 3], 0));
	private static readonly IPen UpPen = new ImmutablePen(UpBrush, 1.5);
	private static readonly IPen DownPen = new ImmutablePen(DownBrush, 1.5);

	/// <summary>
	/// Holds the pointer position in control coordinates. It becomes null after the pointer exits,
	/// so the readout then shows the latest sample.
	/// </summary>
	private Point? _pointer;

	static PnlCurveChart()
	{
		// A change to either property redraws the chart, and clipping defaults on so labels near
		// the edges stay inside the control.
		AffectsRender<PnlCurveChart>(SamplesProperty, TimeZoneProperty);
		ClipToBoundsProperty.OverrideDefaultValue<PnlCurveChart>(true);
	}

	public override void Render(DrawingContext context)
	{
		var size = Bounds.Size;
		context.DrawRectangle(Background, null, new Rect(size));

		var samples = Samples;
		// With under 92 pixels of width, the plot minus the 72-pixel axis would be under 20 pixels
		// wide, so small sizes show the empty message instead.
		if (samples == null || samples.Count <= 0 || size.Width < 92 || size.Height < 60)
		{
			var emptyText = Text("No P&L recorded for this day", 13, TextBrush);
			context.DrawText(emptyText,
				new Point((size.Width - emptyText.Width) / 2,
					(size.Height - emptyText.Height) / 2));
			return;
		}

		var plot = new Rect(0, TopPadding, size.Width - ValueAxisWidth,
			size.Height - TopPadding - TimeAxisHeight);

		// Zero always lies in the range, which keeps the zero line inside the plot. For example,
		// values -30..120 give -30..120, then 8% padding (12) gives -42..132.
		var low = Math.Min(0, samples.Min(x => x.Value));
		var high = Math.Max(0, samples.Max(x => x.Value));
		// A near-flat day such as 0..0.6 widens to -0.5..1.1, so Y never divides by zero.
		if (high - low < 1.0)
		{
			high += 0.5;
			low -= 0.5;
		}
		// Light padding around the range so the curve doesn't kiss the edges.
		var padding = (high - low) * 0.08;
		low -= padding;
		high += padding;

		// X counts from the first sample and span ends at the last, so samples are expected in
		// time order.
		var start = samples[0].Time;

		// Time axis span: at least a minute so a single sample still has scale.
		var span = Math.Max(60.0, (samples[^1].Time - start).TotalSeconds);
		double Y(double value) => plot.Bottom - (value - low) / (high - low) * plot.Height;
		double X(DateTimeOffset time) => plot.X + (time - start).TotalSeconds / span * plot.Width;

		// Horizontal grid with value labels on the right axis.
		var valueStep = NiceStep((high - low) / Math.Max(2.0, plot.Height / 40.0));
		for (var value = Math.Ceiling(low / valueStep) * valueStep; value <= high; value += valueStep)
		{
			var y = Math.Round(Y(value)) + 0.5;
			context.DrawLine(GridPen, new Point(plot.X, y), new Point(plot.Right, y));
			var label = Text(Sensitive.Apply(value.ToString("#,0.##",
				CultureInfo.CurrentCulture)), 11, TextBrush);
			context.DrawText(label, new Point(plot.Right + 6, y - label.Height / 2));
		}

		// Time axis in the chart's display zone.
		{
			// Uses one interval per ~110 pixels, with labels at both ends; a width of 550 gives 5
			// intervals and 6 labels. The clamp keeps the end labels inside the plot.
			var ticks = Math.Max(1, (int)(plot.Width / 110));
			for (var i = 0; i <= ticks; i++)
			{
				var time = start.AddSeconds(span * i / ticks);
				var x = Math.Round(X(time)) + 0.5;
				var label = Text(ToShown(time).ToString("HH:mm"), 11, TextBrush);
				var labelX = Math.Clamp(x - label.Width / 2, 0,
					Math.Max(0, plot.Right - label.Width));
				context.DrawText(label, new Point(labelX, plot.Bottom + 4));
			}
		}

		var zeroY = Math.Round(Y(0)) + 0.5;
		context.DrawLine(ZeroPen, new Point(plot.X, zeroY), new Point(plot.Right, zeroY));

		// The curve, plus the area between it and zero.
		var curve = new StreamGeometry();
		using (var geometry = curve.Open())
		{
			geometry.BeginFigure(new Point(X(samples[0].Time), Y(samples[0].Value)), false);
			foreach (var sample in samples.Skip(1))
				geometry.LineTo(new Point(X(sample.Time), Y(sample.Value)), true);
			// A lone sample is drawn flat to the right edge rather than as a zero-length line.
			if (samples.Count == 1)
				geometry.LineTo(new Point(plot.Right, Y(samples[0].Value)), true);
			geometry.EndFigure(false);
		}

		var area = new StreamGeometry();
		// The area runs from zero under the first sample, through every sample, back to zero at
		// the right end, and then closes.
		using (var geometry = area.Open())
		{
			var right = samples.Count == 1 ? plot.Right : X(samples[^1].Time);
			geometry.BeginFigure(new Point(X(samples[0].Time), zeroY), true);
			foreach (var sample in samples)
				geometry.LineTo(new Point(X(sample.Time), Y(sample.Value)), true);
			if (samples.Count == 1)
				geometry.LineTo(new Point(right, Y(samples[0].Value)), true);
			geometry.LineTo(new Point(right, zeroY), true);
			geometry.EndFigure(true);
		}

		// Tint the area and line per side of zero.
		using (context.PushClip(new Rect(plot.X, plot.Y,
			plot.Width, zeroY - plot.Y)))
		{
			// The area and curve are each drawn twice, clipped above and below zeroY with the up
			// and down brushes. This makes the colour flip exactly where the curve crosses zero.
			context.DrawGeometry(UpFill, null, area);
			context.DrawGeometry(null, UpPen, curve);
		}
		using (context.PushClip(new Rect(plot.X, zeroY,
			plot.Width, plot.Bottom - zeroY)))
		{
			context.DrawGeometry(DownFill, null, area);
			context.DrawGeometry(null, DownPen, curve);
		}

		// Crosshair readout: follow the pointer, otherwise the latest sample.
		var current = samples[^1];
		if (_pointer is { } pointer && plot.Contains(pointer))
		{
			// The pointer X is mapped back to a time, and the sample with the smallest time gap is
			// taken. The empty case already returned earlier, so MinBy always finds one.
			var time = start.AddSeconds((pointer.X - plot.X) / plot.Width * span);
			var nearest = samples.MinBy(x => Math.Abs((x.Time - time).TotalSeconds))!;
			current = nearest;
			var crossX = Math.Round(X(nearest.Time)) + 0.5;
			context.DrawLine(CrosshairPen, new Point(crossX, plot.Y), new Point(crossX, plot.Bottom));
		}
		// Non-zero values carry a sign (12.5 → +12.50, -3 → -3.00, 0 → 0.00), and zero gets the up
		// colour.
		var readout = Text($"{ToShown(current.Time):HH:mm:ss}   P&L " +
			Sensitive.Apply(current.Value.ToString("+#,0.00;-#,0.00;0.00",
				CultureInfo.CurrentCulture)), 12,
			current.Value >= 0 ? UpBrush : DownBrush);
		context.DrawText(readout, new Point(6, 4));
	}

	protected override void OnPointerMoved(PointerEventArgs e)
	{
		base.OnPointerMoved(e);
		_pointer = e.GetPosition(this);
		InvalidateVisual();
	}

	protected override void OnPointerExited(PointerEventArgs e)
	{
		base.OnPointerExited(e);
		_pointer = null;
		InvalidateVisual();
	}

	private DateTimeOffset ToShown(DateTimeOffset time) =>
		DisplayTimeHelpers.ToZone(time, TimeZone ?? TimeZoneInfo.Local);

	private static FormattedText Text(string text, double size, IBrush brush) =>
		new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
			Typeface.Default, size, brush);

	// Round value-axis spacing: 1, 2 or 5 times a power of ten.
	private static double NiceStep(double raw)
	{
		if (raw <= 0 || double.IsNaN(raw))
			return 1;
		// Rounds the mantissa up to 1, 2, 5 or 10. For example, raw 0.034 has magnitude 0.01 and
		// mantissa 3.4, giving 0.05. Non-positive or NaN input gives 1.
		var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
		var normalized = raw / magnitude;
		var factor = normalized <= 1 ? 1 : normalized <= 2 ? 2 : normalized <= 5 ? 5 : 10;
		return factor * magnitude;
	}
}
