using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using CYRINO.Contracts.Helpers;
using System;

namespace CYRINO.App.Workspace;

/// <summary>
/// The press-threshold-capture-drag the workstation's drag sources share, which keeps capture on the handle for the whole
/// drag.
///
/// <c>Started</c>, <c>Moved</c> and <c>Dropped</c> carry the pointer's screen position, and <c>GrabOffset</c> is where
/// within the handle the drag began.
/// </summary>
public sealed class DragGesture
{
	private readonly Control _handle;
	private readonly Func<bool>? _canStart;
	private Point? _pressPoint;
	private bool _isDragging;

	/// <param name="handle">The control whose pressed/moved/released/capture-lost events this interprets.</param>
	/// <param name="pressRouting">
	/// How the press gets there. A handle with its own buttons inside - a window's title bar - may ask for <c>Tunnel</c>.
	/// </param>
	/// <param name="canStart">
	/// Whether a pressed pointer may begin a drag, re-checked on every press rather than only at construction.
	/// </param>
	public DragGesture(Control handle, RoutingStrategies pressRouting = RoutingStrategies.Bubble, Func<bool>? canStart = null)
	{
		_handle = handle;
		_canStart = canStart;
		handle.AddHandler(InputElement.PointerPressedEvent, OnPressed, pressRouting);
		// Move and release are heard even when already handled, since a child control may mark
		// them handled while capture stays on the handle.
		handle.AddHandler(InputElement.PointerMovedEvent, OnMoved, RoutingStrategies.Direct | RoutingStrategies.Bubble, handledEventsToo: true);
		handle.AddHandler(InputElement.PointerReleasedEvent, OnReleased, RoutingStrategies.Direct | RoutingStrategies.Bubble, handledEventsToo: true);
		handle.PointerCaptureLost += OnCaptureLost;
	}

	/// <summary>
	/// Where within the handle the drag began, so whatever it is dragging can keep that point under the pointer.
	/// </summary>
	public Point GrabOffset { get; private set; }

	/// <summary>
	/// Raised once the pointer has moved far enough from the press that the gesture is a drag rather than a click, at the
	/// pointer's screen position.
	/// </summary>
	public event Action<PixelPoint>? Started;

	/// <summary>
	/// Raised on every move once the pointer is dragging, at the pointer's screen position.
	/// </summary>
	public event Action<PixelPoint>? Moved;

	/// <summary>
	/// Raised when the button comes up while dragging, at the pointer's screen position.
	/// </summary>
	public event Action<PixelPoint>? Dropped;

	/// <summary>
	/// Raised when the gesture ends without a drop - the capture is lost before the button comes up.
	/// </summary>
	public event Action? Cancelled;

	private void OnPressed(object? sender, PointerPressedEventArgs e)
	{
		if (!e.GetCurrentPoint(_handle).Properties.IsLeftButtonPressed || (_canStart?.Invoke() == false))
		{
			return;
		}

		_pressPoint = e.GetPosition(_handle);
		// Capturing at the press keeps moves and the release coming to the handle once the pointer
		// leaves it.
		e.Pointer.Capture(_handle);
	}

	private void OnMoved(object? sender, PointerEventArgs e)
	{
		if (_pressPoint is not { } start)
		{
			return;
		}

		var current = e.GetPosition(_handle);
		if (!_isDragging)
		{
			var delta = current - start;
			// Below the threshold the press still counts as a click, so nothing is raised and no
			// capture is released.
			if (!WorkspaceHelpers.IsBeyondDragThreshold(delta.X, delta.Y))
			{
				return;
			}

			_isDragging = true;
			// The press point, not the point where the threshold was crossed, so the grabbed spot
			// stays under the pointer.
			GrabOffset = start;
			_handle.Cursor = new Cursor(StandardCursorType.DragMove);
			Started?.Invoke(_handle.PointToScreen(current));
		}

		Moved?.Invoke(_handle.PointToScreen(current));
	}

	private void OnReleased(object? sender, PointerReleasedEventArgs e)
	{
		if (_pressPoint is null)
		{
			return;
		}

		var wasDragging = _isDragging;
		var screenPoint = _handle.PointToScreen(e.GetPosition(_handle));
		// Reset before raising Dropped, so a handler that starts a new press or drag sees clean
		// state.
		Reset();
		// A plain click returns here, leaving the event unhandled so the handle's click behaviour
		// still runs.
		if (!wasDragging)
		{
			return;
		}

		e.Handled = true;
		// Releasing capture fires capture-lost, which finds the state already reset and so raises
		// no Cancelled after the drop.
		e.Pointer.Capture(null);
		Dropped?.Invoke(screenPoint);
	}

	private void OnCaptureLost(object? sender, PointerCaptureLostEventArgs e)
	{
		var wasDragging = _isDragging;
		Reset();
		if (wasDragging)
		{
			Cancelled?.Invoke();
		}
	}

	private void Reset()
	{
		_pressPoint = null;
		_isDragging = false;
		_handle.Cursor = null;
	}
}
