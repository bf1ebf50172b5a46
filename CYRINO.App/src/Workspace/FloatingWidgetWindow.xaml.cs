using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CYRINO.App.Controls;
using CYRINO.App.Shell;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Workspace;

public partial class FloatingWidgetWindow : AppWindow
{
	public FloatingWidgetWindow()
	{
		InitializeComponent();
		AddHandler(InputElement.KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel);
		Placement = new WindowPlacementTracker(this);
	}

	/// <summary>
	/// Tracks this window's placement on screen.
	/// </summary>
	public WindowPlacementTracker Placement { get; }

	/// <summary>
	/// Handles the workstation's shortcuts for the widget this window hosts: Ctrl/Cmd+Alt with a focus key focuses that tool
	/// in the widget's workspace, and Ctrl/Cmd+Shift+F toggles the widget's fullscreen.
	///
	/// Listens on the tunnel, so the hosted widget's controls cannot claim the key first.
	/// </summary>
	private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
	{
		// Meta counts as Ctrl so the same shortcuts work with Cmd on macOS.
		var ctrl = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
		if (ctrl && e.KeyModifiers.HasFlag(KeyModifiers.Alt))
		{
			// A key that maps to no tool, or a window not hosting a widget with a workspace, falls
			// through to the fullscreen check.
			if (WidgetCatalog.FromFocusKey(e.Key) is WorkspaceTool focusTool && (Content as WidgetFrame)?.Widget?.Workspace is WorkspaceViewModel focusedWorkspace)
			{
				focusedWorkspace.Focus(focusTool);
				e.Handled = true;
				return;
			}
		}

		// Ctrl+Alt+Shift+F also reaches this check if F is not a focus key.
		if (e.Key is not Key.F || !ctrl || !e.KeyModifiers.HasFlag(KeyModifiers.Shift))
		{
			return;
		}

		if ((Content as WidgetFrame)?.Widget is not { } widget)
		{
			return;
		}

		widget.ToggleFullscreenCommand.Execute(null);
		e.Handled = true;
	}
}
