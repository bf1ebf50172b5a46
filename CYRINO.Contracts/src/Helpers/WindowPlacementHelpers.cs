/*
 * Turns a saved window placement into one that fits the displays attached now. Resolve picks the
 * target display (the remembered one through FindScreen, else the one overlapping the saved
 * rectangle most, else the primary), multiplies the stored size by that display's scaling, clamps
 * the result into its working area, then divides the size back and records the display through
 * ToSaved. The Get and Set pairs copy placements between layout or workspace-window records and
 * WindowPlacementDto. They keep the IsMaximized flag in step with State.
 */
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Where an app window was left and how to restore it onto the displays attached now: the position is kept in
/// screen coordinates, the size in units scaled by the display's scaling, and the window is kept inside the
/// working area of the display it lands on.
/// </summary>
public static class WindowPlacementHelpers
{
    /// <summary>
    /// Tries name plus exact bounds, then a name held by exactly one display, then bounds held by
    /// exactly one display; anything ambiguous or unmatched gives null.
    /// </summary>
    public static ScreenDto? FindScreen(WindowScreenDto? saved, IReadOnlyList<ScreenDto> screens)
    {
        if (saved is null)
        {
            return null;
        }

        bool hasName = !string.IsNullOrEmpty(saved.Name);

        if (hasName)
        {
            ScreenDto? byBoth = screens.FirstOrDefault(x => HasName(x, saved) && HasBounds(x, saved));

            if (byBoth is not null)
            {
                return byBoth;
            }
        }

        // The list pattern matches only a single hit, so two displays sharing a name fall through
        // to the bounds check.
        if (hasName && screens.Where(x => HasName(x, saved)).ToList() is [ScreenDto byName])
        {
            return byName;
        }

        // A display that still sits exactly where it was, even under a generic name.
        return screens.Where(x => HasBounds(x, saved)).ToList() is [ScreenDto byBounds] ? byBounds : null;
    }

    /// <summary>
    /// Falls back to the first display; null only when the list is empty.
    /// </summary>
    public static ScreenDto? GetPrimary(IReadOnlyList<ScreenDto> screens) =>
        screens.FirstOrDefault(x => x.IsPrimary) ?? screens.FirstOrDefault();

    public static WindowScreenDto ToSaved(ScreenDto screen) => new()
    {
        Name = screen.Name,
        X = screen.Bounds.X,
        Y = screen.Bounds.Y,
        Width = screen.Bounds.Width,
        Height = screen.Bounds.Height
    };

    /// <summary>
    /// Size is shrunk to the area first so each clamp's upper bound never drops below its lower
    /// bound. Example: area X 0, Right 1920, rect X 1800, width 1000 gives X = Clamp(1800, 0, 920)
    /// = 920.
    /// </summary>
    public static ScreenRectDto ClampToArea(ScreenRectDto rect, ScreenRectDto area)
    {
        double width = Math.Min(rect.Width, area.Width);
        double height = Math.Min(rect.Height, area.Height);

        return new()
        {
            X = Math.Clamp(rect.X, area.X, area.Right - width),
            Y = Math.Clamp(rect.Y, area.Y, area.Bottom - height),
            Width = width,
            Height = height
        };
    }

    /// <summary>
    /// Each side is floored at zero so disjoint rectangles give 0, not a product of two negatives.
    /// </summary>
    public static double GetOverlap(ScreenRectDto a, ScreenRectDto b) =>
        Math.Max(0, Math.Min(a.Right, b.Right) - Math.Max(a.X, b.X)) *
        Math.Max(0, Math.Min(a.Bottom, b.Bottom) - Math.Max(a.Y, b.Y));

    public static WindowPlacementDto Resolve(WindowPlacementDto saved, IReadOnlyList<ScreenDto> screens)
    {
        ScreenDto? primary = GetPrimary(screens);

        // With no displays there is nothing to fit against, so the saved values come back
        // unchanged.
        if (primary is null)
        {
            return new()
            {
                X = saved.X, Y = saved.Y, Width = saved.Width, Height = saved.Height, State = saved.State, Screen = saved.Screen
            };
        }

        // Needs both coordinates; a placement missing either keeps them and only has its size
        // capped.
        if (saved is { X: double savedX, Y: double savedY })
        {
            ScreenDto? target;
            ScreenRectDto desired;

            if (saved.Screen is { } remembered)
            {
                target = FindScreen(remembered, screens) ?? primary;
                // Keeps the offset from the remembered display's origin: remembered X 1920, saved
                // X 2020, target at X 0 gives X 100.
                desired = new()
                {
                    X = target.Bounds.X + (savedX - remembered.X), Y = target.Bounds.Y + (savedY - remembered.Y), Width = saved.Width * target.Scaling, Height = saved.Height * target.Scaling
                };
            }
            else
            {
                (ScreenDto Screen, double Overlap) match = screens.Select(s => (Screen: s, Overlap: GetOverlap(new() { X = savedX, Y = savedY, Width = saved.Width * s.Scaling, Height = saved.Height * s.Scaling }, s.WorkingArea)))
                    .MaxBy(s => s.Overlap);

                // Screens is non-empty here because a primary exists, so MaxBy has a result; zero
                // overlap means the saved spot is off every working area.
                if (match.Overlap > 0)
                {
                    target = match.Screen;
                    desired = new()
                    {
                        X = savedX, Y = savedY, Width = saved.Width * target.Scaling, Height = saved.Height * target.Scaling
                    };
                }
                else
                {
                    // The window is centred on the primary working area.
                    target = primary;

                    double width = saved.Width * target.Scaling;
                    double height = saved.Height * target.Scaling;

                    desired = new()
                    {
                        X = target.WorkingArea.X + ((target.WorkingArea.Width - width) / 2),
                        Y = target.WorkingArea.Y + ((target.WorkingArea.Height - height) / 2),
                        Width = width,
                        Height = height
                    };
                }
            }

            // The window is clamped in pixels, then the size is divided back by scaling so it is
            // stored in the same units it was read in.
            ScreenRectDto clamped = ClampToArea(desired, target.WorkingArea);

            return new()
            {
                X = Math.Round(clamped.X),
                Y = Math.Round(clamped.Y),
                Width = clamped.Width / target.Scaling,
                Height = clamped.Height / target.Scaling,
                State = saved.State,
                Screen = ToSaved(target)
            };
        }

        // With no position, only the size is capped to the primary working area, converted to
        // units, and no display is remembered.
        return new()
        {
            X = saved.X,
            Y = saved.Y,
            Width = Math.Min(saved.Width, primary.WorkingArea.Width / primary.Scaling),
            Height = Math.Min(saved.Height, primary.WorkingArea.Height / primary.Scaling),
            State = saved.State,
            Screen = null
        };
    }

    /// <summary>
    /// An explicit state wins; otherwise it comes from the IsMaximized flag.
    /// </summary>
    private static WindowPlacementState GetState(WindowPlacementState? state, bool isMaximized) => state ?? (isMaximized ? WindowPlacementState.Maximized : WindowPlacementState.Normal);

    public static WindowPlacementDto GetMain(LayoutDto layout) => new()
    {
        X = layout.WindowX, Y = layout.WindowY, Width = layout.WindowWidth, Height = layout.WindowHeight, State = GetState(layout.WindowState, layout.IsMaximized), Screen = layout.WindowScreen
    };

    public static void SetMain(LayoutDto layout, WindowPlacementDto placement)
    {
        layout.WindowX = placement.X;
        layout.WindowY = placement.Y;
        layout.WindowWidth = placement.Width;
        layout.WindowHeight = placement.Height;
        layout.WindowState = placement.State;
        // Keeps the flag matching State so readers that rely on the flag still see maximized
        // windows.
        layout.IsMaximized = placement.State == WindowPlacementState.Maximized;
        layout.WindowScreen = placement.Screen;
    }

    public static WindowPlacementDto GetWindow(WorkspaceWindowDto window) => new()
    {
        X = window.X, Y = window.Y, Width = window.Width, Height = window.Height, State = GetState(window.State, window.IsMaximized), Screen = window.Screen
    };

    public static void SetWindow(WorkspaceWindowDto window, WindowPlacementDto placement)
    {
        window.X = placement.X;
        window.Y = placement.Y;
        window.Width = placement.Width;
        window.Height = placement.Height;
        window.State = placement.State;
        window.IsMaximized = placement.State == WindowPlacementState.Maximized;
        window.Screen = placement.Screen;
    }

    /// <summary>
    /// Names are compared exactly and case-sensitively.
    /// </summary>
    private static bool HasName(ScreenDto screen, WindowScreenDto saved) => string.Equals(screen.Name, saved.Name, StringComparison.Ordinal);

    /// <summary>
    /// Bounds must be exactly equal; any shift in size or position makes this false.
    /// </summary>
    private static bool HasBounds(ScreenDto screen, WindowScreenDto saved) =>
        screen.Bounds.X == saved.X && screen.Bounds.Y == saved.Y && screen.Bounds.Width == saved.Width && screen.Bounds.Height == saved.Height;
}
