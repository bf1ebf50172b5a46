/*
 * Recognizes the chart shortcut keys T, A and D when they are pressed with Shift together with
 * Control or Meta.
 */
using Avalonia.Input;

namespace CYRINO.App.Widgets.Chart;

public static class ChartShortcuts
{
	public static bool IsToggleToolbox(Key key, KeyModifiers modifiers) => IsCtrlShift(Key.T, key, modifiers);

	public static bool IsToggleAlertTool(Key key, KeyModifiers modifiers) => IsCtrlShift(Key.A, key, modifiers);

	public static bool IsToggleDrawingMode(Key key, KeyModifiers modifiers) => IsCtrlShift(Key.D, key, modifiers);

	/// <summary>
	/// Either Control or Meta counts as the main modifier. Alt rules a match out, while other
	/// modifier flags are not checked.
	/// </summary>
	private static bool IsCtrlShift(Key expected, Key key, KeyModifiers modifiers) => key == expected && modifiers.HasFlag(KeyModifiers.Shift) && (modifiers.HasFlag(KeyModifiers.Control) || modifiers.HasFlag(KeyModifiers.Meta)) && !modifiers.HasFlag(KeyModifiers.Alt);
}
