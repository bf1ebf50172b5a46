/*
 * Hosts a native web view for a BrowserViewModel. The web view is created lazily on the UI thread
 * once the view model is activated and this control is attached, and it is torn down when the data
 * context changes or the view model is disposed. A static weak table records which control owns
 * each view model: a control builds a web view only if no other control is recorded, and a newly
 * attached control releases the previous owner's view. While detached, the web view is parked
 * through BeginReparenting and unparked after reattachment. A dispatcher timer polls page status
 * by script and lets the view model decide whether a focus selector is applied or cleared, while
 * the view model's request events are forwarded to the web view.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Browser;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Browser
{
	public partial class BrowserView : UserControl
	{
		/// <summary>
		/// Keys are held weakly, so recording an owner does not keep a view model, or the control
		/// stored for it, alive.
		/// </summary>
		private static readonly ConditionalWeakTable<BrowserViewModel, BrowserView> Owners = new();

		private readonly DispatcherTimer _locationTimer;
		private BrowserViewModel? _viewModel;
		private NativeWebView? _webView;
		/// <summary>
		/// A non-null value means the web view is parked by BeginReparenting; disposing the token
		/// ends the parking.
		/// </summary>
		private IDisposable? _parking;
		private bool _isAttached;
		/// <summary>
		/// Set while a CreateWebView post is pending, so repeated Update calls queue only one
		/// creation.
		/// </summary>
		private bool _isCreating;
		private bool _isAdapterReady;
		/// <summary>
		/// Together with _isStatusDue, this keeps script reads from overlapping: a request that
		/// arrives mid-read only sets the due flag, and the running loop then reads once more.
		/// </summary>
		private bool _isReadingStatus;
		private bool _isStatusDue;
		/// <summary>
		/// URL held until the adapter is ready, then navigated once and cleared.
		/// </summary>
		private string? _firstPage;

		public BrowserView()
		{
			InitializeComponent();
			_locationTimer = new DispatcherTimer
			{
				Interval = BrowserConstants.LocationPollInterval,
			};
			_locationTimer.Tick += (_, _) => ReadStatus();
			AddressBox.GotFocus += (_, _) => SetEditingAddress(true);
			AddressBox.LostFocus += (_, _) => SetEditingAddress(false);
		}

		protected override void OnDataContextChanged(EventArgs e)
		{
			base.OnDataContextChanged(e);
			// Reassigning the same view model must not tear down its web view.
			if (ReferenceEquals(DataContext, _viewModel))
				return;

			if (_viewModel is not null)
			{
				Unsubscribe(_viewModel);
				ReleaseWebView();
				// Drop the ownership entry only if it still names this control, since another
				// control may already have taken the view model over.
				if (Owners.TryGetValue(_viewModel, out BrowserView? owner) && ReferenceEquals(owner, this))
					Owners.Remove(_viewModel);
			}

			_viewModel = DataContext as BrowserViewModel;
			if (_viewModel is not null)
				Subscribe(_viewModel);
			Update();
		}

		protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnAttachedToVisualTree(e);
			_isAttached = true;
			if (_viewModel is not null)
			{
				// Attaching takes ownership, so an older control still holding a web view for this
				// view model releases it first.
				if (Owners.TryGetValue(_viewModel, out BrowserView? owner) && !ReferenceEquals(owner, this))
					owner.ReleaseWebView();
				Owners.AddOrUpdate(_viewModel, this);
			}

			if (_parking is not null)
			{
				// EndParking rechecks _isAttached because the control may detach again before the
				// background post runs.
				Dispatcher.UIThread.Post(EndParking, DispatcherPriority.Background);
			}
			Update();
		}

		protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
		{
			base.OnDetachedFromVisualTree(e);
			_isAttached = false;
			// Parks only once, and never for a disposed view model, whose web view is released
			// instead.
			if (_webView is not null && _parking is null)
			{
				BrowserViewModel? viewModel = _viewModel;
				if (viewModel is not null && !viewModel.IsDisposed)
				{
					_parking = _webView.BeginReparenting(false);
				}
			}
			Update();
		}

		protected override void OnSizeChanged(SizeChangedEventArgs e)
		{
			base.OnSizeChanged(e);
			Update();
		}

		private void Subscribe(BrowserViewModel viewModel)
		{
			viewModel.PropertyChanged += OnViewModelPropertyChanged;
			viewModel.NavigateRequested += OnNavigateRequested;
			viewModel.GoBackRequested += OnGoBackRequested;
			viewModel.GoForwardRequested += OnGoForwardRequested;
			viewModel.ReloadRequested += OnReloadRequested;
			viewModel.PickRequested += OnPickRequested;
			viewModel.CancelPickRequested += OnCancelPickRequested;
			viewModel.FocusChanged += ReadStatus;
			viewModel.Disposed += OnViewModelDisposed;
		}

		private void Unsubscribe(BrowserViewModel viewModel)
		{
			viewModel.PropertyChanged -= OnViewModelPropertyChanged;
			viewModel.NavigateRequested -= OnNavigateRequested;
			viewModel.GoBackRequested -= OnGoBackRequested;
			viewModel.GoForwardRequested -= OnGoForwardRequested;
			viewModel.ReloadRequested -= OnReloadRequested;
			viewModel.PickRequested -= OnPickRequested;
			viewModel.CancelPickRequested -= OnCancelPickRequested;
			viewModel.FocusChanged -= ReadStatus;
			viewModel.Disposed -= OnViewModelDisposed;
		}

		private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName is nameof(BrowserViewModel.IsActivated)
				or nameof(BrowserViewModel.IsShown)
				or nameof(BrowserViewModel.IsPicking)
				or nameof(BrowserViewModel.FocusState))
			{
				Update();
			}
		}

		private void Update()
		{
			BrowserViewModel? viewModel = _viewModel;
			if (viewModel is null)
				return;

			// On-screen needs a nonzero size, so an attached control laid out at 0 by 300 still
			// counts as off-screen.
			viewModel.SetOnScreen(_isAttached && Bounds.Width > 0 && Bounds.Height > 0);
			// The owner check stops a second control from building a web view while another
			// control is recorded as owner.
			if (viewModel.IsActivated && !viewModel.IsDisposed && _isAttached && _webView is null && !_isCreating
				&& (!Owners.TryGetValue(viewModel, out BrowserView? owner) || ReferenceEquals(owner, this)))
			{
				_isCreating = true;
				Dispatcher.UIThread.Post(CreateWebView, DispatcherPriority.Background);
			}

			// Polls at the focus interval while picking or while a focus is applied, and at the
			// location interval otherwise.
			_locationTimer.Interval = viewModel.IsPicking || viewModel.FocusState == BrowserFocusState.Applied
				? BrowserConstants.FocusPollInterval
				: BrowserConstants.LocationPollInterval;
			// The timer runs only while attached, adapter-ready and shown; in every other case it
			// is stopped.
			if (_isAttached && _isAdapterReady && viewModel.IsShown)
			{
				_locationTimer.Start();
				return;
			}
			_locationTimer.Stop();
		}

		private void CreateWebView()
		{
			_isCreating = false;
			BrowserViewModel? viewModel = _viewModel;
			// All conditions are rechecked because state can change between the post and this
			// call; a view model without a Profile gets no web view.
			if (viewModel is null || !viewModel.IsActivated || viewModel.IsDisposed || viewModel.Profile is not int profile || _webView is not null || !_isAttached
				|| (Owners.TryGetValue(viewModel, out BrowserView? owner) && !ReferenceEquals(owner, this)))
				return;

			BrowserWebEnvironment.Prepare();
			NativeWebView webView = new()
			{
				AdapterPreference = BrowserWebEnvironment.AdapterPreference,
			};
			webView.EnvironmentRequested += (_, e) =>
			{
				BrowserWebEnvironment.Configure(e, profile);
				// The adapter name is the event-args type name with the suffix removed, so a type
				// named FooEnvironmentRequestedEventArgs reports Foo.
				viewModel.OnWebViewCreated(e.GetType().Name.Replace("EnvironmentRequestedEventArgs", ""));
			};
			webView.PropertyChanged += OnWebViewPropertyChanged;
			webView.AdapterCreated += OnAdapterCreated;
			webView.AdapterDestroyed += OnAdapterDestroyed;
			webView.NavigationStarted += OnNavigationStarted;
			webView.NavigationCompleted += OnNavigationCompleted;
			webView.NewWindowRequested += OnNewWindowRequested;
			// The first navigation waits for OnAdapterCreated, because the adapter does not exist
			// yet.
			_firstPage = viewModel.Url;
			_webView = webView;
			PageHost.Child = webView;
		}

		private void ReleaseWebView()
		{
			_locationTimer.Stop();
			// Cleared before the null check, so ReadStatus stops even when no web view exists.
			_isAdapterReady = false;
			NativeWebView? webView = _webView;
			if (webView is null)
				return;

			_webView = null;
			webView.PropertyChanged -= OnWebViewPropertyChanged;
			webView.AdapterCreated -= OnAdapterCreated;
			webView.AdapterDestroyed -= OnAdapterDestroyed;
			webView.NavigationStarted -= OnNavigationStarted;
			webView.NavigationCompleted -= OnNavigationCompleted;
			webView.NewWindowRequested -= OnNewWindowRequested;
			// The parking token is disposed before PageHost.Child is cleared, so the view is not
			// left parked.
			IDisposable? parking = _parking;
			_parking = null;
			parking?.Dispose();
			PageHost.Child = null;
		}

		private void EndParking()
		{
			if (!_isAttached || _parking is not { } parking)
				return;
			_parking = null;
			parking.Dispose();
		}

		private void OnViewModelDisposed()
		{
			ReleaseWebView();
			if (_viewModel is not null)
				Owners.Remove(_viewModel);
		}

		private void OnWebViewPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{
			if (e.Property == NativeWebView.AdapterInfoProperty
				&& e.NewValue is DetailedWebViewAdapterInfo { IsSupported: false } info)
			{
				_viewModel?.OnUnavailable(info.UnavailableReason);
			}
		}

		private async void OnAdapterCreated(object? sender, WebViewAdapterEventArgs e)
		{
			// Ignores adapters of a web view that has already been released or replaced.
			if (!ReferenceEquals(sender, _webView) || _webView is not { } webView)
				return;

			try
			{
				if (OperatingSystem.IsLinux() && e.TryGetPlatformHandle() is IGtkWebViewPlatformHandle gtk && _viewModel?.Profile is int profile)
				{
					// On Linux the GTK web view gets a per-profile cookie file; a failure is
					// reported, and setup still goes on.
					await GtkCookieStorage.EnableAsync(gtk.WebKitWebView, BrowserWebEnvironment.GetCookieFile(profile));
				}
			}
			catch (Exception ex)
			{
				_viewModel?.OnWebViewError(ex);
			}

			// Checked again after the await, since the web view may have been released while
			// cookie storage was set up.
			if (!ReferenceEquals(webView, _webView))
				return;

			_isAdapterReady = true;
			string? firstPage = _firstPage;
			if (firstPage is not null)
			{
				_firstPage = null;
				webView.Navigate(new Uri(firstPage));
			}
			Update();
		}

		private void OnAdapterDestroyed(object? sender, WebViewAdapterEventArgs e)
		{
			if (!ReferenceEquals(sender, _webView))
				return;
			// Stops the timer through Update, since the timer runs only while the adapter is
			// ready.
			_isAdapterReady = false;
			Update();
		}

		private void OnNavigationStarted(object? sender, WebViewNavigationStartingEventArgs e)
		{
			_viewModel?.OnNavigationStarted();
		}

		private void OnNavigationCompleted(object? sender, WebViewNavigationCompletedEventArgs e)
		{
			NativeWebView? webView = _webView;
			if (webView is null)
				return;
			// Prefers the request URI and falls back to the current Source when the event has
			// none.
			_viewModel?.OnNavigationCompleted(
				(e.Request ?? webView.Source)?.AbsoluteUri,
				webView.CanGoBack,
				webView.CanGoForward);
			ReadStatus();
		}

		private void OnNewWindowRequested(object? sender, WebViewNewWindowRequestedEventArgs e)
		{
			// On Windows the event is left alone; elsewhere a URL that ToRememberedUrl accepts
			// opens in this same view instead of a new window.
			if (OperatingSystem.IsWindows() || e.Request is not { } request || _webView is not { } webView)
				return;
			if (BrowserHelpers.ToRememberedUrl(request.AbsoluteUri) is null)
				return;

			e.Handled = true;
			webView.Navigate(request);
		}

		private async void ReadStatus()
		{
			NativeWebView? webView = _webView;
			BrowserViewModel? viewModel = _viewModel;
			if (webView is null || viewModel is null || !_isAdapterReady)
				return;
			// Coalesces calls that arrive during a read into one more pass of the loop below.
			if (_isReadingStatus)
			{
				_isStatusDue = true;
				return;
			}
			_isReadingStatus = true;
			try
			{
				do
				{
					_isStatusDue = false;
					// The script returns the page focus helper's status, or only href with
					// installed set to false when the helper is absent.
					string? json = BrowserHelpers.ParseScriptString(await webView.InvokeScript("(function(){var f=window.__ltFocus;return JSON.stringify(f?f.status():{href:location.href,installed:false});})()"));
					// Stops when the web view was swapped during the await or when the status
					// cannot be parsed.
					if (!ReferenceEquals(webView, _webView) || BrowserFocusHelpers.ParseStatus(json) is not { } status)
						return;

					switch (viewModel.OnPageStatus(status))
					{
						// Apply runs only if the view model has a selector; otherwise nothing is
						// sent.
						case BrowserFocusAction.Apply when viewModel.DesiredFocusSelector is string selector:
							await webView.InvokeScript(BrowserFocusScript.Apply(selector));
							break;
						case BrowserFocusAction.Clear:
							await webView.InvokeScript(BrowserFocusScript.Clear);
							break;
					}
				}
				while (_isStatusDue && ReferenceEquals(webView, _webView));
			}
			catch (Exception)
			{
			}
			finally
			{
				// Reset in finally, so a failed or abandoned read does not block later reads.
				_isReadingStatus = false;
			}
		}

		private async void OnPickRequested()
		{
			NativeWebView? webView = _webView;
			BrowserViewModel? viewModel = _viewModel;
			if (webView is null || viewModel is null)
				return;

			try
			{
				await webView.InvokeScript(BrowserFocusScript.Pick);
				// Picking is reported as started only after the pick script succeeds, then
				// keyboard focus moves into the page.
				viewModel.OnPickStarted();
				webView.Focus();
			}
			catch (Exception e)
			{
				viewModel.OnPickFailed(e);
			}
		}

		private async void OnCancelPickRequested()
		{
			try
			{
				// Failures while cancelling are ignored, and with no web view there is nothing to
				// cancel.
				if (_webView is { } webView)
					await webView.InvokeScript(BrowserFocusScript.CancelPick);
			}
			catch (Exception)
			{
			}
		}

		private void OnNavigateRequested(Uri url)
		{
			_webView?.Navigate(url);
		}

		private void OnGoBackRequested()
		{
			_webView?.GoBack();
		}

		private void OnGoForwardRequested()
		{
			_webView?.GoForward();
		}

		private void OnReloadRequested()
		{
			_webView?.Refresh();
		}

		private void SetEditingAddress(bool isEditing)
		{
			// Address editing state is tracked only while a view model is bound.
			if (_viewModel is not null)
				_viewModel.IsEditingAddress = isEditing;
		}
	}
}
