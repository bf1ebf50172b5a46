/*
 * Keeps a spotlight rectangle and a callout positioned over the control named by the onboarding
 * view model's current anchor. Place does the work and is called by a 250 ms background timer, by
 * size changes of the overlay or callout, and when the view model's Anchor or StepTitle changes.
 * UpdateTimer runs the timer only while the overlay is visible, attached to a top level and bound
 * to an OnboardingViewModel.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Threading;
using CYRINO.Contracts.Helpers;
using System.ComponentModel;
using Visual = Avalonia.Visual;

namespace CYRINO.App.Widgets.Onboarding;

public partial class TutorialOverlay : UserControl
{
	private readonly DispatcherTimer _timer;
	private OnboardingViewModel? _viewModel;

	public TutorialOverlay()
	{
		InitializeComponent();
		_timer = new DispatcherTimer(
			TimeSpan.FromMilliseconds(250),
			DispatcherPriority.Background,
			(_, _) => Place());

		Callout.SizeChanged += (_, _) => Place();
		SizeChanged += (_, _) => Place();
		AttachedToVisualTree += (_, _) => UpdateTimer();
		DetachedFromVisualTree += (_, _) => _timer.Stop();
	}

	protected override void OnDataContextChanged(EventArgs e)
	{
		base.OnDataContextChanged(e);
		// Unsubscribing the previous view model first stops a replaced model from still triggering
		// placement.
		if (_viewModel is not null)
			_viewModel.PropertyChanged -= OnViewModelChanged;

		_viewModel = DataContext as OnboardingViewModel;
		if (_viewModel is not null)
			_viewModel.PropertyChanged += OnViewModelChanged;
		UpdateTimer();
	}

	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);
		if (change.Property == Visual.IsVisibleProperty)
			UpdateTimer();
	}

	private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName is nameof(OnboardingViewModel.Anchor) or nameof(OnboardingViewModel.StepTitle))
			Place();
	}

	private void UpdateTimer()
	{
		if (IsVisible && TopLevel.GetTopLevel(this) is not null && _viewModel is not null)
		{
			_timer.Start();
			Place();
		}
		else
		{
			_timer.Stop();
		}
	}

	private void Place()
	{
		var viewModel = _viewModel;
		// Skipped until layout has given the overlay a width.
		if (viewModel is null || Bounds.Width <= 0)
			return;

		Rect? target;
		// With no anchor, no control found, or no translatable origin, target stays null.
		if (viewModel.Anchor != CYRINO.Contracts.Enums.TutorialAnchor.None
			&& TutorialAnchors.Find(viewModel.Anchor, this) is { } control
			&& control.TranslatePoint(default, this) is { } point)
		{
			target = new Rect(point, control.Bounds.Size);
		}
		else
		{
			target = null;
		}

		// Comparing first avoids reassigning an identical rectangle on every timer tick.
		if (Spotlight.Target != target)
			Spotlight.Target = target;

		var calloutSize = Callout.Bounds;
		// Without a target, X is passed as null and the other target values as 0.
		var (left, top) = TutorialLayoutHelpers.PlaceCallout(
			target?.X,
			target?.Y ?? 0,
			target?.Width ?? 0,
			target?.Height ?? 0,
			calloutSize.Width,
			calloutSize.Height,
			Bounds.Width,
			Bounds.Height);

		Canvas.SetLeft(Callout, left);
		Canvas.SetTop(Callout, top);
	}
}
