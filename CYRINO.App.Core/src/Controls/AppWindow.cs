using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CYRINO.App.Helpers;

namespace CYRINO.App.Controls;

/// <summary>
/// The app's window base: it offers content slots for a custom title bar, marks the
/// maximized and full-screen states with pseudo-classes, and lets its size follow the app's
/// UI scale. Its look comes from the app's theme.
/// </summary>
public class AppWindow : Window
{
    /// <summary>Left part of the custom title bar (next to the window controls).</summary>
    public static readonly StyledProperty<object?> TitleBarLeftContentProperty =
        AvaloniaProperty.Register<AppWindow, object?>(nameof(TitleBarLeftContent));

    /// <summary>Right part of the custom title bar (before the window controls).</summary>
    public static readonly StyledProperty<object?> TitleBarRightContentProperty =
        AvaloniaProperty.Register<AppWindow, object?>(nameof(TitleBarRightContent));

    /// <summary>
    /// Whether the window adapts to the app's UI scale: its size limits and any explicitly set
    /// size grow proportionally, and changing the scale at runtime resizes it.
    /// </summary>
    public static readonly StyledProperty<bool> ScalesSizeWithUiProperty =
        AvaloniaProperty.Register<AppWindow, bool>(nameof(ScalesSizeWithUi), defaultValue: true);

    /// <inheritdoc cref="TitleBarLeftContentProperty"/>
    public object? TitleBarLeftContent
    {
        get => GetValue(TitleBarLeftContentProperty);
        set => SetValue(TitleBarLeftContentProperty, value);
    }

    /// <inheritdoc cref="TitleBarRightContentProperty"/>
    public object? TitleBarRightContent
    {
        get => GetValue(TitleBarRightContentProperty);
        set => SetValue(TitleBarRightContentProperty, value);
    }

    /// <inheritdoc cref="ScalesSizeWithUiProperty"/>
    public bool ScalesSizeWithUi
    {
        get => GetValue(ScalesSizeWithUiProperty);
        set => SetValue(ScalesSizeWithUiProperty, value);
    }

    // The scale the current size limits were adjusted for — 1 while the limits are the ones
    // the window was declared with.
    private double _sizeScale = 1.0;

    // Declared min/max limits, noted when the window opens.
    private Size _baseMin;
    private Size _baseMax;

    /// <inheritdoc />
    public AppWindow()
    {
        AddHandler(WindowOpenedEvent, OnShowing, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // Sets the pseudo-classes once up front, since the property-changed handler only runs when
        // the window state changes after construction.
        UpdateStatePseudoClasses();
    }

    /// <inheritdoc />
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == WindowStateProperty)
            UpdateStatePseudoClasses();
    }

    private void UpdateStatePseudoClasses()
    {
        PseudoClasses.Set(":maximized", WindowState == WindowState.Maximized);
        PseudoClasses.Set(":fullscreen", WindowState == WindowState.FullScreen);
    }

    // The declared minimum and maximum size, noted before any adjustment so repeated scale
    // changes always apply to the same base.
    private void OnShowing(object? sender, RoutedEventArgs e)
    {
        // The limits are captured before the first ScaleSize call alters them; taking them later
        // would compound the factor on every rescale.
        _baseMin = new Size(MinWidth, MinHeight);
        _baseMax = new Size(MaxWidth, MaxHeight);
        ScaleSize();
    }

    /// <inheritdoc />
    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Subscribed only while open and removed on close, so a closed window is never resized.
        UiScale.Changed += ScaleSize;
    }

    /// <inheritdoc />
    protected override void OnClosed(EventArgs e)
    {
        UiScale.Changed -= ScaleSize;
        base.OnClosed(e);
    }

    // Grows (or shrinks) the size limits and any explicitly set size by the factor the UI
    // scale changed by, keeping the minimum and the explicit size within the working area.
    private void ScaleSize()
    {
        double factor = UiScale.Factor;
        // Equal factors mean the limits already match the scale. At the default of 1 nothing
        // changes, which keeps the declared sizes untouched.
        if (!ScalesSizeWithUi || factor.Equals(_sizeScale)) return;

        // The limits scale from the noted base, but Width and Height only exist as current values,
        // so they scale by the ratio to the last applied scale. Example: moving from 1.25 to 1.5
        // multiplies the width by 1.2.
        double changeFactor = factor / _sizeScale;
        _sizeScale = factor;

        // Cap sizes at the full working area (the window's screen once opened, else the
        // primary screen).
        var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        // With no screen to measure, the cap is infinite and the scaled values pass through
        // unchanged.
        var workSize = screen is null
            ? new Size(double.PositiveInfinity, double.PositiveInfinity)
            : screen.WorkingArea.Size.ToSize(screen.Scaling);

        MinWidth = Math.Min(_baseMin.Width * factor, workSize.Width);
        MinHeight = Math.Min(_baseMin.Height * factor, workSize.Height);
        // The maximum is not capped, so a maximum smaller than the capped minimum can't arise from
        // a cap here.
        MaxWidth = _baseMax.Width * factor;
        MaxHeight = _baseMax.Height * factor;

        // NaN means no explicit width, and a size-to-content axis is measured from the content, so
        // neither gets scaled.
        if (!double.IsNaN(Width) && !SizeToContent.HasFlag(SizeToContent.Width))
            Width = Math.Min(Width * changeFactor, workSize.Width);
        if (!double.IsNaN(Height) && !SizeToContent.HasFlag(SizeToContent.Height))
            Height = Math.Min(Height * changeFactor, workSize.Height);
    }

    /// <inheritdoc />
    protected override Type StyleKeyOverride => typeof(AppWindow);
}
