/*
 * Shows a dialog for editing chart bar-style settings: how the box size is chosen (ATR, fixed
 * value or percent of price), the ATR length, the box size values, the reversal and the line break
 * count. The constructor builds a two-column grid of labelled editors and fills them from the
 * given settings. Only the box-size row that matches the selected mode is visible. OK or Enter
 * builds a new settings object from the editors, hands it to the apply callback and closes the
 * window. Cancel or Escape closes the window without calling the callback.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using CYRINO.App.Controls;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Chart;

public sealed class ChartBarStyleSettingsWindow : AppWindow
{
	private readonly Action<ChartBarStyleSettingsDto> _apply;
	private readonly ComboBox _mode;
	private readonly NumericUpDown _atrLength;
	private readonly NumericUpDown _boxSize;
	private readonly NumericUpDown _boxPercent;
	private readonly NumericUpDown _reversal;
	private readonly NumericUpDown _lineBreak;
	private readonly Control[] _atrRow;
	private readonly Control[] _fixedRow;
	private readonly Control[] _percentRow;

	public ChartBarStyleSettingsWindow(ChartBarStyleSettingsDto settings, Action<ChartBarStyleSettingsDto> apply)
	{
		_apply = apply;
		Title = "Box size & reversal";
		Width = 380;
		SizeToContent = SizeToContent.Height;
		WindowStartupLocation = WindowStartupLocation.CenterOwner;
		KeyDown += OnKeyDown;

		// The item order is cast to and from ChartBoxSizeMode through SelectedIndex, so it must
		// follow the order of the enum's integer values.
		_mode = new ComboBox { ItemsSource = new[] { "ATR", "Fixed value", "Percent of price" }, HorizontalAlignment = HorizontalAlignment.Stretch };
		// This handler is attached before ShowSettings runs, so setting SelectedIndex there also
		// refreshes which rows are visible.
		_mode.SelectionChanged += OnModeChanged;
		_atrLength = Whole(1, 500);
		// The minimum of 0.00000001 matches the eight optional decimal places in the format, so
		// the smallest allowed value still displays.
		_boxSize = Decimal(0.00000001, 1_000_000, "0.########");
		_boxPercent = Decimal(0.001, 100, "0.###");
		_reversal = Whole(1, 20);
		_lineBreak = Whole(1, 20);

		var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,160"), ColumnSpacing = 12, RowSpacing = 6 };
		AddRow(grid, "Box size from", _mode);
		// The label and editor are kept together so that ShowModeRows can hide or show both at
		// once.
		_atrRow = AddRow(grid, "ATR length", _atrLength);
		_fixedRow = AddRow(grid, "Box size", _boxSize);
		_percentRow = AddRow(grid, "Box size (%)", _boxPercent);
		AddRow(grid, "Reversal (boxes)", _reversal);
		AddRow(grid, "Line break count", _lineBreak);
		Content = new StackPanel { Margin = new Thickness(16), Children = { grid, BuildButtons() } };
		// This call must come after every row exists, because ShowModeRows reads the stored row
		// arrays.
		ShowSettings(settings);
	}

	private static NumericUpDown Whole(int min, int max) =>
		new()
		{
			Minimum = min,
			Maximum = max,
			Increment = 1,
			FormatString = "0",
			HorizontalAlignment = HorizontalAlignment.Stretch,
		};

	/// <summary>
	/// Increment stays at 1 even for fractional ranges. NumberStyles.Float accepts a decimal point,
	/// a leading sign and exponents such as 1e-5.
	/// </summary>
	private static NumericUpDown Decimal(double min, double max, string format) =>
		new()
		{
			Minimum = (decimal)min,
			Maximum = (decimal)max,
			Increment = 1,
			FormatString = format,
			ParsingNumberStyle = NumberStyles.Float,
			HorizontalAlignment = HorizontalAlignment.Stretch,
		};

	/// <summary>
	/// Each call appends an Auto-height row at the current row count, so rows stack in call order.
	/// The label sits in column 0 and the editor in the fixed 160-wide column 1.
	/// </summary>
	private static Control[] AddRow(Grid grid, string text, Control editor)
	{
		var row = grid.RowDefinitions.Count;
		grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
		var label = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
		Grid.SetRow(label, row);
		Grid.SetRow(editor, row);
		Grid.SetColumn(editor, 1);
		grid.Children.Add(label);
		grid.Children.Add(editor);
		return [label, editor];
	}

	private void ShowSettings(ChartBarStyleSettingsDto settings)
	{
		_mode.SelectedIndex = (int)settings.BoxSizeMode;
		_atrLength.Value = settings.AtrLength;
		// Each double is cast to decimal here; a value outside the decimal range throws
		// OverflowException.
		_boxSize.Value = (decimal)settings.BoxSize;
		_boxPercent.Value = (decimal)settings.BoxPercent;
		_reversal.Value = settings.Reversal;
		_lineBreak.Value = settings.LineBreakCount;
		ShowModeRows();
	}

	private void ShowModeRows()
	{
		// Math.Max turns a SelectedIndex of -1 (no selection) into the enum value 0.
		var mode = (ChartBoxSizeMode)Math.Max(0, _mode.SelectedIndex);
		foreach (var row in _atrRow)
			row.IsVisible = mode == ChartBoxSizeMode.Atr;

		foreach (var row in _fixedRow)
			row.IsVisible = mode == ChartBoxSizeMode.Fixed;

		foreach (var row in _percentRow)
			row.IsVisible = mode == ChartBoxSizeMode.Percent;
	}

	private Control BuildButtons()
	{
		var defaults = new Button { Content = "Defaults" };
		// Defaults only reloads the editors from a new settings object; nothing is passed to the
		// callback until OK.
		defaults.Click += (_, _) => ShowSettings(new ChartBarStyleSettingsDto());

		var cancel = new Button { Content = "Cancel" };
		cancel.Click += (_, _) => Close();

		var ok = new Button { Content = "OK", Classes = { "accent" }, MinWidth = 72 };
		ok.Click += (_, _) => Apply();

		return new StackPanel
		{
			Orientation = Orientation.Horizontal,
			Spacing = 8,
			HorizontalAlignment = HorizontalAlignment.Right,
			Margin = new Thickness(0, 16, 0, 0),
			Children = { defaults, cancel, ok },
		};
	}

	private void Apply()
	{
		// These defaults fill in only the editors whose Value is null, for example when the user
		// has cleared the text.
		var defaults = new ChartBarStyleSettingsDto();
		_apply(new ChartBarStyleSettingsDto
		{
			BoxSizeMode = (ChartBoxSizeMode)Math.Max(0, _mode.SelectedIndex),
			AtrLength = (int)(_atrLength.Value ?? defaults.AtrLength),
			BoxSize = (double)(_boxSize.Value ?? (decimal)defaults.BoxSize),
			BoxPercent = (double)(_boxPercent.Value ?? (decimal)defaults.BoxPercent),
			Reversal = (int)(_reversal.Value ?? defaults.Reversal),
			LineBreakCount = (int)(_lineBreak.Value ?? defaults.LineBreakCount),
		});
		Close();
	}

	private void OnModeChanged(object? sender, SelectionChangedEventArgs e) => ShowModeRows();

	private void OnKeyDown(object? sender, KeyEventArgs e)
	{
		// Enter applies from anywhere in the window, including while the user is typing in an
		// editor.
		if (e.Key == Key.Escape)
			Close();
		else if (e.Key == Key.Enter)
			Apply();
	}
}
