/*
 * Builds a code-only dialog that edits the numeric inputs of one indicator. The constructor stacks
 * the following rows: a script file link or a notice, the compile errors, one editor per input, an
 * error line and the buttons. Each editor is stored in _editors by input name, so ResetToDefaults
 * and Apply can later rewrite or read it. Apply turns the editor states into a name-to-double map
 * and passes it to the caller's callback, then closes the window if the callback accepts it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using DrabeTia.Exceptions;
using CYRINO.App.Controls;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CYRINO.App.Widgets.Chart;

/// <summary>Zero-XAML window that edits one indicator instance's inputs.</summary>
public sealed class IndicatorSettingsWindow : AppWindow {
	private readonly IndicatorDefinitionDto _definition;
	private readonly Action<Dictionary<string, double>> _apply;
	/// <summary>
	/// Keyed by input name; if two inputs share a name, only the last editor is kept, so Apply
	/// sends one value per name.
	/// </summary>
	private readonly Dictionary<string, Control> _editors = new();
	private readonly TextBlock _error;

	public IndicatorSettingsWindow(IndicatorDefinitionDto definition, IndicatorInstanceDto? instance, Action<Dictionary<string, double>> apply) {
		_definition = definition;
		_apply = apply;
		Title = $"{definition.Name} settings";
		Width = 440;
		SizeToContent = SizeToContent.Height;
		MinHeight = 180;
		WindowStartupLocation = WindowStartupLocation.CenterOwner;
		// Enter works like OK. Escape closes the window without calling the callback.
		KeyDown += (_, e) => {
			if (e.Key == Key.Escape) Close();
			else if (e.Key == Key.Enter) Apply();
		};

		_error = new TextBlock {
			Classes = { "negative" },
			IsVisible = false,
			Margin = new Thickness(0, 0, 0, 8),
			TextWrapping = TextWrapping.Wrap,
		};

		var root = new StackPanel { Margin = new Thickness(16), Spacing = 8 };
		if (!string.IsNullOrEmpty(definition.FilePath)) root.Children.Add(BuildFileRow(definition.FilePath));
		else root.Children.Add(new TextBlock {
			Text = "No editable script file is associated with this indicator.",
			Classes = { "secondary" },
			TextWrapping = TextWrapping.Wrap,
		});
		if (definition.Diagnostics.Count > 0 || !string.IsNullOrEmpty(definition.Error)) root.Children.Add(BuildErrors(definition));
		// Without a saved instance, a new one for this definition is passed in, so each value
		// comes from that instance's Inputs or else from the input's default.
		if (definition.Inputs.Count > 0) root.Children.Add(BuildInputs(definition, instance ?? new IndicatorInstanceDto { DefinitionId = definition.Id }));
		root.Children.Add(_error);
		root.Children.Add(BuildButtons());
		// The 560 cap lets the window grow with SizeToContent until the list starts to scroll.
		// Horizontal scrolling is off, so long text wraps instead.
		Content = new ScrollViewer { Content = root, MaxHeight = 560, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
	}

	private Control BuildFileRow(string path) {
		var openButton = new Button { Content = "Edit script", Padding = new Thickness(10, 3) };
		openButton.Click += async (_, _) => {
			// If no Launcher is available the click does nothing; otherwise the file opens with
			// the system's default handler.
			if (Launcher is { } launcher) await launcher.LaunchFileInfoAsync(new System.IO.FileInfo(path));
		};
		var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
		grid.Children.Add(new TextBlock {
			Text = path,
			Classes = { "secondary" },
			FontSize = 12,
			TextTrimming = TextTrimming.PrefixCharacterEllipsis,
			VerticalAlignment = VerticalAlignment.Center,
		});
		Grid.SetColumn(openButton, 1);
		grid.Children.Add(openButton);
		ToolTip.SetTip(grid, path);
		return grid;
	}

	private static Control BuildErrors(IndicatorDefinitionDto definition) {
		var diagnostics = definition.Diagnostics.Where(x => x.IsError).Select(x => x.ToString()).ToList();
		// Only error-level diagnostics are listed. When none exist, for example when there are
		// only warnings, the text falls back to definition.Error, which may be empty.
		var text = diagnostics.Count > 0 ? string.Join("\n", diagnostics) : definition.Error;
		return new ScrollViewer {
			MaxHeight = 160,
			Content = new SelectableTextBlock {
				Text = text,
				Classes = { "negative" },
				FontSize = 12,
				FontFamily = new FontFamily("Cascadia Mono, Consolas, DejaVu Sans Mono, monospace"),
				TextWrapping = TextWrapping.Wrap,
			},
		};
	}

	private Control BuildInputs(IndicatorDefinitionDto definition, IndicatorInstanceDto instance) {
		var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,160"), ColumnSpacing = 12, RowSpacing = 6 };
		for (var i = 0; i < definition.Inputs.Count; i++) {
			var input = definition.Inputs[i];
			grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
			// A stored value takes priority over the input's default.
			var value = instance.Inputs.TryGetValue(input.Name, out var stored) ? stored : input.DefaultValue;

			var label = new TextBlock { Text = input.Name, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
			Grid.SetRow(label, i);
			grid.Children.Add(label);

			var editor = CreateEditor(input, value);
			Grid.SetRow(editor, i);
			Grid.SetColumn(editor, 1);
			grid.Children.Add(editor);
			_editors[input.Name] = editor;
		}
		return grid;
	}

	private static Control CreateEditor(IndicatorInputDto input, double value) {
		if (input.Type == IndicatorInputType.Bool) {
			// Any nonzero value, such as 0.5 or -1, shows as checked.
			return new CheckBox { IsChecked = value != 0 };
		}
		var integer = input.Type == IndicatorInputType.Int;
		// Int inputs step by 1. Other inputs use Step or else GetStep, so a default of 14 steps by
		// 1 and a default of 0.5 steps by 0.1.
		var editor = new NumericUpDown {
			Value = ToDecimal(value),
			Increment = integer ? 1 : ToDecimal(input.Step ?? GetStep(input.DefaultValue)),
			FormatString = integer ? "0" : "0.####",
			ParsingNumberStyle = NumberStyles.Float,
			HorizontalAlignment = HorizontalAlignment.Stretch,
		};
		// Bounds at or beyond 1e15 in magnitude are skipped, so a value like double.MaxValue is
		// never cast to decimal, where it would overflow.
		if (input.Min is { } min && Math.Abs(min) < 1e15) editor.Minimum = (decimal)min;
		if (input.Max is { } max && Math.Abs(max) < 1e15) editor.Maximum = (decimal)max;
		return editor;
	}

	private Control BuildButtons() {
		var defaults = new Button { Content = "Defaults" };
		defaults.Click += (_, _) => ResetToDefaults();
		var cancel = new Button { Content = "Cancel" };
		cancel.Click += (_, _) => Close();
		var ok = new Button { Content = "OK", Classes = { "accent" }, MinWidth = 72 };
		ok.Click += (_, _) => Apply();
		var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 16, 0, 0) };
		// Defaults and OK appear only when there are inputs; Cancel is always shown.
		if (_definition.Inputs.Count > 0) panel.Children.Add(defaults);
		panel.Children.Add(cancel);
		if (_definition.Inputs.Count > 0) panel.Children.Add(ok);
		return panel;
	}

	private void ResetToDefaults() {
		foreach (var input in _definition.Inputs) {
			var editor = _editors.GetValueOrDefault(input.Name);
			if (editor is CheckBox check) check.IsChecked = input.DefaultValue != 0;
			else if (editor is NumericUpDown numeric) numeric.Value = ToDecimal(input.DefaultValue);
		}
	}

	private void Apply() {
		if (_definition.Inputs.Count == 0) { Close(); return; }
		var values = new Dictionary<string, double>();
		foreach (var (name, editor) in _editors) {
			// A NumericUpDown left empty has a null Value and sends NaN, leaving the callback to
			// accept or reject it.
			values[name] = editor switch {
				CheckBox check => check.IsChecked == true ? 1d : 0d,
				NumericUpDown numeric when numeric.Value is { } value => (double)value,
				_ => double.NaN,
			};
		}
		// The window stays open only when the callback throws DrabeTiaBadRequestException, whose
		// message is shown; any other exception propagates and the window stays as it was.
		try {
			_apply(values);
			Close();
		} catch (DrabeTiaBadRequestException exception) {
			_error.Text = exception.Message;
			_error.IsVisible = true;
		}
	}

	/// <summary>
	/// Picks a step from the size of the default, for example -25 gives 1 and 3 gives 0.1.
	/// </summary>
	private static double GetStep(double value) => Math.Abs(value) >= 10 ? 1 : 0.1;

	/// <summary>
	/// NaN, infinities and magnitudes of 1e15 or more become 0, so 1e20 is shown as 0 and a decimal
	/// overflow is avoided.
	/// </summary>
	private static decimal ToDecimal(double value) => double.IsFinite(value) && Math.Abs(value) < 1e15 ? (decimal)value : 0;
}
