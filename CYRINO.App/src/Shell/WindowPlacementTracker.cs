/*
 * Records a window's last Normal-state position and size, plus its maximized or fullscreen state,
 * so the placement can be saved and restored. Window events schedule one coalesced background
 * capture. The capture records bounds only while the window is visible and Normal, so maximized or
 * fullscreen geometry never replaces the remembered normal bounds. Restore resolves a saved
 * placement against the current screens and sets the normal size and position first. It then
 * applies the saved state immediately, or at Opened if the window is not yet visible. Capture
 * returns the recorded values with the screen the window is on.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Threading;

using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Shell
{
    public sealed class WindowPlacementTracker
    {
        private readonly Window _window;
        /// <summary>
        /// Null until a restore or capture provides a position.
        /// </summary>
        private double? _x;
        private double? _y;
        private double _width;
        private double _height;
        private WindowPlacementState _state;
        /// <summary>
        /// True while a capture is queued, so bursts of events post a single capture.
        /// </summary>
        private bool _capturePending;
        /// <summary>
        /// Set when Restore runs before the window is shown.
        /// </summary>
        private bool _applyStateOnOpen;

        public WindowPlacementTracker(Window window)
        {
            _window = window;
            // Seeds the size from the window so Capture has values before the first capture.
            _width = window.Width;
            _height = window.Height;

            window.PositionChanged += (_, _) => ScheduleCapture();
            window.PropertyChanged += OnWindowPropertyChanged;
            window.Opened += (_, _) => {
                if (!_applyStateOnOpen)
                    return;

                _applyStateOnOpen = false;
                ApplyState();
            };
        }

        public void Restore(WindowPlacementDto saved, PixelPoint? defaultPosition = null)
        {
            // The default position applies only when no X was saved. Its Y replaces the saved Y as
            // well.
            if (saved.X == null && defaultPosition is { } position)
            {
                saved = new WindowPlacementDto
                {
                    X = position.X,
                    Y = position.Y,
                    Width = saved.Width,
                    Height = saved.Height,
                    State = saved.State
                };
            }

            var resolved = WindowPlacementHelpers.Resolve(saved, GetScreens(_window));
            // Normal is set before the size so Width and Height act on the normal bounds rather
            // than a maximized window.
            _window.WindowState = WindowState.Normal;
            // The window minimum wins, for example MinWidth 800 and a resolved width of 600 give
            // 800.
            _window.Width = Math.Max(_window.MinWidth, resolved.Width);
            _window.Height = Math.Max(_window.MinHeight, resolved.Height);

            // A position is applied only when both X and Y resolved. Otherwise the startup
            // location is left unchanged.
            if (resolved is { X: { } x, Y: { } y })
            {
                _window.WindowStartupLocation = WindowStartupLocation.Manual;
                _window.Position = new PixelPoint((int)x, (int)y);
            }

            _x = resolved.X;
            _y = resolved.Y;
            // The size is read back from the window so the recorded values include the minimum
            // clamp.
            _width = _window.Width;
            _height = _window.Height;
            _state = resolved.State;

            // Maximizing is deferred when the window is hidden, so the normal bounds set above
            // stay in place until it opens.
            if (_window.IsVisible)
                ApplyState();
            else
                _applyStateOnOpen = true;
        }

        public WindowPlacementDto Capture()
        {
            // Refreshes the bounds when the window is Normal and visible. Otherwise the last
            // recorded normal bounds are returned.
            CaptureNormalBounds();

            var dto = new WindowPlacementDto
            {
                X = _x,
                Y = _y,
                Width = _width,
                Height = _height,
                State = _state
            };
            var screen = GetCurrentScreen();
            dto.Screen = screen != null
                ? WindowPlacementHelpers.ToSaved(ToDto(screen))
                : null;

            return dto;
        }

        public static IReadOnlyList<ScreenDto> GetScreens(Window window)
            => window.Screens.All.Select(ToDto).ToList();

        private void ApplyState()
        {
            // Records the normal bounds before leaving Normal, because later captures ignore
            // non-Normal windows.
            CaptureNormalBounds();
            _window.WindowState = _state switch
            {
                WindowPlacementState.Maximized => WindowState.Maximized,
                WindowPlacementState.Fullscreen => WindowState.FullScreen,
                _ => WindowState.Normal
            };
        }

        private void OnWindowPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == Window.WindowStateProperty)
            {
                // Other states such as Minimized keep the previous value, so a minimized window is
                // saved with its prior state.
                _state = _window.WindowState switch
                {
                    WindowState.Maximized => WindowPlacementState.Maximized,
                    WindowState.FullScreen => WindowPlacementState.Fullscreen,
                    WindowState.Normal => WindowPlacementState.Normal,
                    _ => _state
                };
                ScheduleCapture();
            }
            else if (e.Property == TopLevel.ClientSizeProperty)
            {
                ScheduleCapture();
            }
        }

        private void ScheduleCapture()
        {
            if (_capturePending)
                return;

            _capturePending = true;
            Dispatcher.UIThread.Post(() =>
            {
                _capturePending = false;
                CaptureNormalBounds();
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// ClientSize is stored as the size, and the window's Position as the location.
        /// </summary>
        private void CaptureNormalBounds()
        {
            if (!_window.IsVisible || _window.WindowState != WindowState.Normal)
                return;

            _x = _window.Position.X;
            _y = _window.Position.Y;
            _width = _window.ClientSize.Width;
            _height = _window.ClientSize.Height;
        }

        private Screen? GetCurrentScreen()
        {
            // When the window matches no screen, the lookup falls back to the screen containing
            // the last recorded top-left point. It returns null if no position has been recorded.
            var screen = _window.Screens.ScreenFromWindow(_window);
            if (screen != null)
                return screen;

            if (_x is not { } x || _y is not { } y)
                return null;

            // The cast truncates any fractional coordinate.
            return _window.Screens.ScreenFromPoint(new PixelPoint((int)x, (int)y));
        }

        private static ScreenDto ToDto(Screen screen)
        {
            return new ScreenDto
            {
                Name = screen.DisplayName,
                Bounds = ToDto(screen.Bounds),
                WorkingArea = ToDto(screen.WorkingArea),
                Scaling = screen.Scaling,
                IsPrimary = screen.IsPrimary
            };
        }

        private static ScreenRectDto ToDto(PixelRect rect)
        {
            return new ScreenRectDto
            {
                X = rect.X,
                Y = rect.Y,
                Width = rect.Width,
                Height = rect.Height
            };
        }
    }
}
